/*
 * Posts an episode id to payment/point/episode. On the first read of res, it exposes the point and
 * paid_point values from the reply.
 */
using System;
using System.Collections.Generic;

public class PaymentPointEpisodeConnection : ApiConnectionBase
{
    private Response mRes;

    public PaymentPointEpisodeConnection(int episodeId)
    {
        var args = new Dictionary<string, string>();
        args.Add("episode_id", episodeId.ToString());

        ApiRequest("payment/point/episode", "POST", args);
    }

    private void Convert()
    {
        var data = this.GetJsonData();

        this.mRes = new Response();

        // Both values come from the top level of the reply. There is no try block, so a parse
        // error escapes from res and cache stays false.
        this.mRes.Point = data.GetInt("point");
        this.mRes.PaidPoint = data.GetInt("paid_point");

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
        public int Point;
        public int PaidPoint;
    }
}
