/*
 * Loads the purchasable point packs from the point endpoint, always sending the same namespace
 * argument, and turns them into Asset objects on the first read of res. Each asset carries its
 * product id, its point amount and a Tier holding the jpy value of its nested tier object.
 */
using System;
using System.Collections.Generic;
using LitJson;

public class PointConnection : ApiConnectionBase
{
    private Response mRes;

    public PointConnection()
    {
        var args = new Dictionary<string, string>();
        args.Add("namespace", "com.magazinepocket");
        ApiRequest("point", "GET", args, "PointConnection", RETRY_MODE.NO_RETRY_AND_THRU);
    }

    private void Convert()
    {
        try {
            var data = this.GetJsonData();

            mRes = new Response();

            // point_assets
            var assets_data = data["point_assets"];
            mRes.Assets = new List<Asset>();
            for (int i = 0; i < assets_data.Count; i++)
            {
                var payment = new Asset();

                // point_assets
                var asset_data = assets_data[i];

                // id is the position in the array, not a server value, so the third entry gets id
                // 2 whatever its product id.
                payment.id = i;
                payment.ProductId = asset_data.GetString("product_id");
                payment.Point = asset_data.GetInt("point");

                // tier
                var tier = new Tier();
                var tier_data = asset_data["tier"];
                tier.Jpy = tier_data.GetInt("jpy");

                payment.Tier = tier;

                mRes.Assets.Add(payment);
            }
        } catch(Exception) {
            // Any failure, such as a missing tier object, drops the whole list. The exception is
            // swallowed, so res still marks cache true and returns null on every later read.
            mRes = null;
        }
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
        public List<Asset> Assets;
    }

    public class Asset
    {
        public int id;
        public string ProductId;
        public int Point;
        public Tier Tier;
    }

    public class Tier
    {
        public int Jpy;
    }
}
