/*
 * Asks the server for the episode list of one title on the bookshelf and turns the JSON reply into
 * an EpisodeConnectionBase.Response. The constructor sends the GET request at once. Parsing is put
 * off until the inherited res getter first calls the Convert override below. The result holds an
 * optional trial "first episode" entry at the head of the list, followed by the title's regular
 * episodes and the title details.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class BookShelfEpisodeConnection : EpisodeConnectionBase
{
    /// <summary>
    /// The title id is the only parameter sent. It goes out as a decimal string under "title_id".
    /// </summary>
    public BookShelfEpisodeConnection( int titleId ) {
        Dictionary<string, string>  post = new Dictionary<string, string>();
        
        post.Add("title_id", titleId.ToString());

        ApiRequest("bookshelf/episode", "GET", post, string.Empty, RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG);
    }

    /// <summary>
    /// Runs at most once per cached result, from the base class res getter. Nothing here catches
    /// exceptions, so a missing key or a wrong JSON shape makes the exception leave res before
    /// cache is set.
    /// </summary>
    public override void Convert()
    {
        JsonData json = GetJsonData();
        
        mRes = new Response();
        JsonData episodes = json["episodes"];

        mRes.Episodes = new List<Episode>();
        
        JsonData firstEpisodeJson = json["first_episode"];
        
        // The trial entry is built only when first_episode has an id above zero. It is added
        // before the loop, so it is always at position 0, with Index 0 and IsFirstEpisode true.
        if( JsonDataExtensions.GetInt( firstEpisodeJson, "id" ) > 0 )
        {
            Episode e = new Episode();
            e.Id = JsonDataExtensions.GetInt( firstEpisodeJson, "id" );
            // The name is a fixed literal label rather than the server's episode name. Unlike the
            // regular entries, the magazine is an empty Magazine, so its Issue keeps the default
            // empty string.
            e.Name = "1話目を試し読みする";
            e.Index = 0;
            e.IsViewed = false;
            e.ImageUrl = JsonDataExtensions.GetString( firstEpisodeJson, "image_url" );
            e.Badge = JsonDataExtensions.GetInt( firstEpisodeJson, "badge" );
            e.Point = JsonDataExtensions.GetInt( firstEpisodeJson, "point" );
            e.FeaturedText = string.Empty;
            e.PaymentPoint = 0;
            e.IsFirstEpisode = true;
            e.Magazine = new Magazine();

            mRes.Episodes.Add( e );
        }
        
        // The regular episodes keep the server's order and are appended after the optional trial
        // entry. With a trial entry and 5 server episodes, the list has 6 items.
        for (int i = 0; i < episodes.Count; i++)
        {
            Episode e = new Episode();
            JsonData episode = episodes[i];
            
            e.Id = JsonDataExtensions.GetInt( episode, "id" );
            e.Name = JsonDataExtensions.GetString( episode, "name" );
            e.Index = JsonDataExtensions.GetInt( episode, "index" );
            // is_read counts as viewed only when it equals 1 exactly. Any other number gives
            // false.
            e.IsViewed = JsonDataExtensions.GetInt( episode, "is_read" ) == 1;
            e.ImageUrl = JsonDataExtensions.GetString( episode, "image_url" );
            // Badge is fixed at 3 for every regular episode and is not read from the JSON, whereas
            // the trial entry takes its badge from first_episode.
            e.Badge = 3;
            e.Point = JsonDataExtensions.GetInt( episode, "point" );
            e.FeaturedText = JsonDataExtensions.GetString( episode, "featured_text" );
            e.PaymentPoint = JsonDataExtensions.GetInt( episode, "payment_point" );
            JsonData magazine = episode["magazine"];
            Magazine m = new Magazine();
            m.Id = JsonDataExtensions.GetInt( magazine, "id" );
            m.Year = JsonDataExtensions.GetInt( magazine, "year" );
            m.Issue = JsonDataExtensions.GetString( magazine, "issue" );
            m.Type = JsonDataExtensions.GetInt( magazine, "type" );
            e.Magazine = m;
            
            mRes.Episodes.Add( e );
        }
        
        // The title block is parsed after both episode passes and is always assigned, even when
        // the episode list is empty.
        JsonData title = json["title"];
        Title t = new Title();
        t.Id = JsonDataExtensions.GetInt( title, "id" );
        t.Name = JsonDataExtensions.GetString( title, "name" );
        t.BannerImageUrl = JsonDataExtensions.GetString( title, "banner_image_url" );
        t.Comment = JsonDataExtensions.GetString( title, "comment" );
        t.Introduction = JsonDataExtensions.GetString( title, "introduction" );
        t.Author = JsonDataExtensions.GetString( title, "author" );
        t.AuthorImageUrl = JsonDataExtensions.GetString( title, "author_image_url" );
        
        mRes.Title = t;
    }

    
}
