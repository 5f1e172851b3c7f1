/*
 * Fetches store/campaign and, on the first read of res, builds one Title per entry of titles, each
 * with a Campaign copied from its nested campaign object. Start and finish times are kept as the
 * raw strings from the reply, not parsed. The whole conversion runs in one try block, so a single
 * bad entry discards every title and res returns null.
 */
using System;
using System.Collections.Generic;
using LitJson;

public class StoreCampaignConnection : ApiConnectionBase
{
    private Response mRes;

    public StoreCampaignConnection()
    {
        var args = new Dictionary<string, string>();

        ApiRequest("store/campaign", "GET", args);
    }

    private void Convert()
    {
        try {
            var data = this.GetJsonData();

            mRes = new Response();

            var titles_data = data["titles"];
            mRes.Titles = new List<Title>();
            for (int i = 0; i < titles_data.Count; i++)
            {
                var title = new Title();
                var title_data = titles_data[i];

                title.Id = title_data.GetInt("id");
                title.Index = title_data.GetInt("index");
                title.Badge = title_data.GetInt("badge");
                title.Name = title_data.GetString("name");
                title.ImageUrl = title_data.GetString("image_url");

                var campaignData = title_data["campaign"];
                title.Campaign = new Campaign();
                title.Campaign.StartTime = campaignData.GetString("start_time");
                title.Campaign.FinishTime = campaignData.GetString("finish_time");
                title.Campaign.Description = campaignData.GetString("description");
                // Each flag is true only for an exact 1, and any other number gives false. The two
                // flags are read independently, so both can be false for one campaign.
                title.Campaign.IsNew = campaignData.GetInt("is_new") == 1;
                title.Campaign.IsOld = campaignData.GetInt("is_old") == 1;

                mRes.Titles.Add(title);
            }
        } catch(Exception) {
            // cache is still set to true after this, so later reads of res return null without
            // parsing again.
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
        public List<Title> Titles;
    }

    public class Title
    {
        public int Id;
        public int Index;
        public int Badge;
        public string Name;
        public string ImageUrl;
        public Campaign Campaign;
    }

    public class Campaign
    {
        public string StartTime;
        public string FinishTime;
        public string Description;
        public bool IsNew;
        public bool IsOld;
    }
}
