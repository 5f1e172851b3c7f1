/*
 * Fetches privilege_episode and maps it into the episode Response inherited from
 * EpisodeConnectionBase, using the top-level image_url plus each entry of episodes. The field
 * sources differ from other episode lists: Name comes from title_name and SubTitle from
 * short_introduction. Several fields are fixed rather than read, so every entry is unviewed and
 * marked as a privilege episode, with Badge and PaymentPoint set to 0.
 */
using System;
using System.Collections.Generic;
using LitJson;

public class PrivilegeEpisodeConnection : EpisodeConnectionBase
{
    public PrivilegeEpisodeConnection()
    {
        var args = new Dictionary<string, string>();

        ApiRequest("privilege_episode", "GET", args);
    }

    public override void Convert()
    {
        var data = this.GetJsonData();
        this.mRes = new Response();

        this.mRes.ImageUrl = data.GetString("image_url");
		
        var episodes_data = data["episodes"];
        mRes.Episodes = new List<Episode>();
        for (int i = 0; i < episodes_data.Count; i++)
        {
            var episode = new Episode();
            var episode_data = episodes_data[i];

            episode.Id = episode_data.GetInt("id");
            episode.TitleId = episode_data.GetInt("title_id");
            episode.Name = episode_data.GetString("title_name");
            episode.SubTitle = episode_data.GetString("short_introduction");
            episode.Index = episode_data.GetInt("index");
            // Only an exact 1 counts as featured; 0 or 2 give false.
            episode.isFeatured = episode_data.GetInt("is_featured") == 1;
            episode.IsViewed = false;
            episode.ImageUrl = episode_data.GetString("thumbnail_image_url");
            episode.Badge = 0;
            episode.Point = episode_data.GetInt("point");
            // Every entry gets the same fixed featured label instead of a server value.
            episode.FeaturedText = "無料公開中";
            episode.PaymentPoint = 0;
            episode.IsPrivilegeEpisode = true;

            var magazine_data = episode_data["magazine"];
            var magazine = new Magazine();
            magazine.Id = magazine_data.GetInt("id");
            magazine.Year = magazine_data.GetInt("year");
            magazine.Issue = magazine_data.GetString("issue");
            magazine.Type = magazine_data.GetInt("type");

            episode.Magazine = magazine;

            mRes.Episodes.Add(episode);
        }


    }
}
