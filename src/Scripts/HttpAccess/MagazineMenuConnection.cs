/*
 * Fetches the magazine menu from magazine/menu with no arguments and the NO_RETRY_AND_THRU retry
 * mode, then parses it on the first read of res. Convert turns the magazines array into Magazine
 * objects in server order and adds a Trailer only when the trailer object carries an issue. It
 * also reads the manga-list button value and the ranking name from the top level. Every step sits
 * in one try block, so any parse failure discards the whole Response.
 */
using System;
using System.Collections.Generic;

public class MagazineMenuConnection : ApiConnectionBase
{
    private Response mRes;

    public MagazineMenuConnection()
    {
        ApiRequest("magazine/menu", "GET", null, "magazine/menu", RETRY_MODE.NO_RETRY_AND_THRU);
    }

    private void Convert()
    {
        try {
            var data = this.GetJsonData();

            this.mRes = new Response();

            // magazines
            var magazines_data = data["magazines"];
            mRes.magazines = new List<Magazine>();
            for (int i = 0, max = magazines_data.Count; i < max; i++)
            {

                var magazine = new Magazine();

                // magazines
                var payment_data = magazines_data[i];
                magazine.id = payment_data.GetInt("id");
                magazine.index = payment_data.GetInt("index");
                magazine.year = payment_data.GetInt("year");
                magazine.issue = payment_data.GetString("issue");
                magazine.unreadEpisodeNumber = payment_data.GetInt("unread_episode_number");
                magazine.badge = payment_data.GetInt("badge");
                magazine.dateText = payment_data.GetString("date_text");
                magazine.belt = payment_data.GetInt("belt");
                magazine.paymentPoint = payment_data.GetInt("payment_point");
                // type falls back to 1 and thumbnail to null; the other fields pass no fallback
                // argument.
                magazine.type = payment_data.GetInt("type", 1);
                magazine.thumbnail = payment_data.GetString("thumbnail_image_url", null);
                magazine.is_new = payment_data.GetInt("is_new");
                
                mRes.magazines.Add(magazine);
            }

            // trailer
            var trailer_data = data["trailer"];
            // Without an issue key, trailer stays null, so readers must null-check it.
            if (trailer_data.Contains("issue"))
            {
                mRes.trailer = new Trailer();
                mRes.trailer.issue = trailer_data.GetString("issue");
                mRes.trailer.remainingDays = trailer_data.GetInt("remaining_days");
            }

            mRes.buttonMagaList = data.GetInt("button_manga_list");

            // A fixed default label is used when ranking_name is not sent.
            mRes.rankingName = data.GetString("ranking_name", "オススメ");
        } catch(Exception) {
            // This also throws away any magazines already parsed. Because the exception is
            // swallowed, res still sets cache to true and keeps returning null on later reads.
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
        public List<Magazine> magazines;
        public Trailer trailer;
		public int buttonMagaList;
        public string rankingName;
    }

    public class Magazine
    {
        public int id;
        public int index;
        public int year;
        public string issue;
        public int unreadEpisodeNumber;
        public int badge;
        public string dateText;
        public int belt;
        public int paymentPoint;
        public int type;
        public string thumbnail;
        public int is_new;
    }

    public class Trailer
    {
        public string issue;
        public int remainingDays;
    }

}
