/*
 * Fetches store/episode for one title and fills the inherited episode Response. It adds an
 * optional trial first episode, then the regular episodes in server order, then the title details.
 * There is no try block, so a missing object or a parse error escapes from res with cache still
 * false.
 */
using System;
using System.Collections.Generic;
using LitJson;

public class StoreEpisodeConnection : EpisodeConnectionBase
{
    public StoreEpisodeConnection(int titleId)
    {
        var args = new Dictionary<string, string>();
        args.Add("title_id", titleId.ToString());

        ApiRequest("store/episode", "GET", args);
    }

    public override void Convert()
    {
        var data = this.GetJsonData();

        this.mRes = new Response();

        var episodes_data = data["episodes"];
        mRes.Episodes = new List<Episode>();

        // 試し読み1話
        var firstEpisodeData = data["first_episode"];
        // A trial entry is added only for an id above 0, and it is always placed first. With
        // first_episode id 12 and three regular episodes, the list holds four items, with the
        // trial at position 0.
        if (firstEpisodeData.GetInt("id") > 0) {
            var firstEpisode = new Episode();
            firstEpisode.Id = firstEpisodeData.GetInt("id");
            // Name, Index 0, FeaturedText, PaymentPoint 0 and IsFirstEpisode are set here rather
            // than read. Magazine is an empty object, so Episode.Magazine is non-null for this
            // entry too, with its fields at their defaults.
            firstEpisode.Name = "1話目を試し読みする";
            firstEpisode.Index = 0;
            firstEpisode.IsViewed = false;
            firstEpisode.ImageUrl = firstEpisodeData.GetString("image_url");
            firstEpisode.Badge = firstEpisodeData.GetInt("badge");
            firstEpisode.Point = firstEpisodeData.GetInt("point");
            firstEpisode.FeaturedText = "";
            firstEpisode.PaymentPoint = 0;
            firstEpisode.IsFirstEpisode = true;
            firstEpisode.Magazine = new Magazine();

            mRes.Episodes.Add(firstEpisode);
        }

        // 通常のepisodes
        for (int i = 0; i < episodes_data.Count; i++)
        {
            var episode = new Episode();
            var episode_data = episodes_data[i];

            episode.Id = episode_data.GetInt("id");
            episode.Name = episode_data.GetString("name");
            episode.Index = episode_data.GetInt("index");
            // An episode counts as viewed only for an exact is_viewed of 1.
            episode.IsViewed = episode_data.GetInt("is_viewed") == 1;
            episode.ImageUrl = episode_data.GetString("image_url");
            episode.Badge = episode_data.GetInt("badge");
            episode.Point = episode_data.GetInt("point");
            episode.FeaturedText = episode_data.GetString("featured_text");
            episode.PaymentPoint = episode_data.GetInt("payment_point");

            var magazine_data = episode_data["magazine"];
            var magazine = new Magazine();
            magazine.Id = magazine_data.GetInt("id");
            magazine.Year = magazine_data.GetInt("year");
            magazine.Issue = magazine_data.GetString("issue");
            magazine.Type = magazine_data.GetInt("type");

            episode.Magazine = magazine;

            mRes.Episodes.Add(episode);
        }

        // The title object is read last, after every episode has been parsed.
        var title_data = data["title"];
        Title title = new Title();
        title.Id = title_data.GetInt("id");
        title.Name = title_data.GetString("name");
        title.BannerImageUrl = title_data.GetString("banner_image_url");
        title.Comment = title_data.GetString("comment");
        title.Introduction = title_data.GetString("introduction");
        title.Author = title_data.GetString("author");
        title.AuthorImageUrl = title_data.GetString("author_image_url");

        this.mRes.Title = title;
    }
}
