/*
 * Fetches the account's point balances with a GET to "account/point" (no parameters) and parses
 * point, paid_point and free_point from the JSON into a Response. Parsing happens lazily on the
 * first read of res, so res should be read only after the request has finished.
 */
using UnityEngine;
using System.Collections.Generic;

public class AccountPointConnection : ApiConnectionBase{
 
    public AccountPointConnection(string _DebugString = "")
    {
        Dictionary<string, string> Params = new Dictionary<string, string>();

        ApiRequest("account/point", "GET", Params, _DebugString);
    }

    public class Response
    {
        public int point;
        public int paidPoint; 
        public int freePoint;
    }

    private void Convert()
    {
        var jsonData = GetJsonData();
        mRes = new Response();
        mRes.point = jsonData.GetInt("point");
        mRes.paidPoint = jsonData.GetInt("paid_point");
        mRes.freePoint = jsonData.GetInt("free_point");
    }

    private Response mRes;
    public Response res {
        get {
            // cache comes from the base class and makes Convert run only once. Dispose clears mRes
            // but leaves cache true, so reading res after Dispose returns null.
            if (!cache)
            {
                Convert();
                cache = true;
            }
            return mRes;
        }
    }
    public override void Dispose()
    {
        base.Dispose();
        mRes = null;
    }

}
