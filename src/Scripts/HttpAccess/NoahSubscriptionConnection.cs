/*
 * Posts the given noah id to noah/subscription with NO_RETRY_AND_THRU. The response body is never
 * read, and res only yields an empty Response object.
 */
using System;
using System.Collections.Generic;

public class NoahSubscriptionConnection : ApiConnectionBase
{
    private Response mRes;

    public NoahSubscriptionConnection(string noahId)
    {
        var args = new Dictionary<string, string>();
        // ToString is called on the string itself, so a null noahId throws here before any request
        // is made.
        args.Add("noah_id", noahId.ToString());

        ApiRequest("noah/subscription", "POST", args, "noah/subscription", RETRY_MODE.NO_RETRY_AND_THRU);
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
