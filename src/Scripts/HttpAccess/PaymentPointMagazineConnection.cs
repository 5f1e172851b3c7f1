/*
 * Posts a magazine id to payment/point/magazine, passing only the path, method and arguments. The
 * reply body is ignored and res returns an empty Response.
 */
using System;
using System.Collections.Generic;

public class PaymentPointMagazineConnection : ApiConnectionBase
{
    private Response mRes;

    public PaymentPointMagazineConnection(int magazineId)
    {
        var args = new Dictionary<string, string>();
        // magazineId is sent as its decimal string.
        args.Add("magazine_id", magazineId.ToString());

        ApiRequest("payment/point/magazine", "POST", args);
    }

    private void Convert()
    {
        this.mRes = new Response();

    }

    public Response res
    {
        get
        {
            if (!cache)
            {
                Convert();
                cache = true;
            }

            return this.mRes;
        }
    }

    public override void Dispose()
    {
        base.Dispose();

        this.mRes = null;
    }

    public class Response
    {
    }
}
