/*
 * Requests magazine/notice with an empty argument set and, on the first read of res, copies the
 * notice object's title and number into a Response.
 */
using System;
using System.Collections.Generic;

public class MagazineNoticeConnection : ApiConnectionBase
{
    private Response mRes;

    public MagazineNoticeConnection()
    {
        var args = new Dictionary<string, string>();

        ApiRequest("magazine/notice", "GET", args);
    }

    private void Convert()
    {
        var data = this.GetJsonData();

        this.mRes = new Response();

        // There is no try block here: any exception while reading notice propagates out of res,
        // leaving cache false so the next read tries again.
        var notice_data = data["notice"];
        Notice information = new Notice();
        information.Title = notice_data.GetString("title");
        information.Number = notice_data.GetInt("number");

        this.mRes.Notice = information;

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
        public Notice Notice;
    }

    public class Notice
    {
        public string Title;
        public int Number;
    }

}
