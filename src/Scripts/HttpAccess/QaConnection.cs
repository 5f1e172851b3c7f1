/*
 * Asks the qa endpoint whether QA mode is on and exposes is_qa_mode through res. If parsing
 * throws, mRes becomes null. Because the exception is swallowed, cache is still set, so res keeps
 * returning null instead of retrying.
 */
using System;

public class QaConnection : ApiConnectionBase
{
    private Response mRes;

    public QaConnection()
    {
        ApiRequest("qa", "GET", null, "QaConnection");
    }

    private void Convert()
    {
        try {
            var data = this.GetJsonData();

            this.mRes = new Response();

            mRes.isQaMode = data.GetBool("is_qa_mode");
        } catch(Exception) {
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
        public bool isQaMode;
    }
}
