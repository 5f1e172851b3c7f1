/*
 * Fetches the list of first episodes with a GET request that sends no parameters, and maps the
 * "episodes" array to Episode records. Each record holds ids, a name, a short description, a
 * thumbnail and an availability flag. Parsing is done lazily and once, through res.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class FirstEpisodeConnection : ApiConnectionBase
{
    public class Response
    {
        public List<Episode> Episodes;
    }


    /// <summary>
    /// Name and ImageUrl come from the "title_name" and "thumbnail_image_url" keys, not from
    /// episode-level name or image keys.
    /// </summary>
    public class Episode
    {
        public int Id;
        public int MagazineId;
        public int TitleId;
        public string Name;
        public string ShortDescription;
        public int Index;
        public bool IsAvailable;
        public string ImageUrl;
    }

    public FirstEpisodeConnection()
    {
        Dictionary<string, string>  post = new Dictionary<string, string>();
        
        ApiRequest( "first_episode", "GET", post, string.Empty, RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG );
    }


    FirstEpisodeConnection.Response mRes;

    /// <summary>
    /// Keeps server order. No exception is caught, so a malformed element makes res throw and
    /// leaves cache unset.
    /// </summary>
    void Convert()
    {
        JsonData json = GetJsonData();
        
        mRes = new FirstEpisodeConnection.Response();
        
        JsonData episodes = json["episodes"];
        
        mRes.Episodes = new List<Episode>();
        
        for ( int i = 0; i < episodes.Count; i++ )
        {
            FirstEpisodeConnection.Episode episode = new Episode();
            JsonData data = episodes[i];

            episode.Id = JsonDataExtensions.GetInt( data, "id" );
            episode.MagazineId = JsonDataExtensions.GetInt( data, "magazine_id" );
            episode.TitleId = JsonDataExtensions.GetInt( data, "title_id" );
            episode.Name = JsonDataExtensions.GetString( data, "title_name" );
            episode.ImageUrl = JsonDataExtensions.GetString( data, "thumbnail_image_url" );
            episode.ShortDescription = JsonDataExtensions.GetString( data, "short_introduction" );
            episode.Index = JsonDataExtensions.GetInt( data, "index" );
            // Available only when is_available is exactly 1.
            episode.IsAvailable = JsonDataExtensions.GetInt( data, "is_available" ) == 1;

            mRes.Episodes.Add( episode );
        }
    }

    //============================================================================
    public Response res
    {
        // Converts on the first read and then returns the same cached object.
        get
        {
            if( !cache )
            {
                Convert();
                cache = true;
            }
            return mRes;
        }
    }
    
    //============================================================================
    public override void Dispose()
    {
        base.Dispose();
        mRes = null;
    }
}
