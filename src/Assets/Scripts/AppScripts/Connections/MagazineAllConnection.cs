/*
 * Fetches every magazine with its episodes and its event banners in a single GET request, and
 * builds a nested tree from the reply: Response holds magazines, and each magazine holds episodes,
 * each with its title, and events. The constructor sends the request with no post parameters. res
 * converts the reply lazily, once, and any exception anywhere in the tree makes the whole result
 * null. Dispose clears the tree after the base cleanup.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class MagazineAllConnection : ApiConnectionBase
{
    #region public class Response
    // ============================================================================
    // public class Response
    // ============================================================================
    public class Response
    {
        public List< Magazine > magazines;
    }
    #endregion
    #region public class Magazine
    // ============================================================================
    // public class Magazine
    // ============================================================================
    public class Magazine
    {
        public int id;
        public int type;
        public int index;
        public int year;
        public string issue;
        public string releaseDate;
        public bool isAvailable;
        /// <summary>
        /// Filled from the magazine's "episodes" array, in server order.
        /// </summary>
        public List< Episode> episodes;
	/// <summary>
	/// Filled from the magazine's "events" array, in server order.
	/// </summary>
	public List< EventDat> events;
        public bool showsSeparator;
    }
    #endregion
    #region public class Episode
    // ============================================================================
    // public class Episode
    // ============================================================================
    public class Episode
    {
        public int id;
        public int index;
        public int magazineIndex;
        public string name;
        public bool isNew;
        /// <summary>
        /// Nullable, so an episode can be left without a start date.
        /// </summary>
        public System.Nullable< System.DateTime> startTime;
        public Title title;
        public bool isAvailable;
        public int point;
    }
    #endregion
    #region public class EventDat
    /// <summary>
    /// One event banner with its display index, an image URL and a target URL.
    /// </summary>
    public class EventDat
    {
        public int id;
        public int index;
        public string imageUrl;
        public string url;
    }
    #endregion

    #region public class Title
    // ============================================================================
    // public class Title
    // ============================================================================
    public class Title
    {
        public string name;
        public string shortIntroduction;
        public string thumbnailImageUrl;
        public string grayscaleThumbnailImageUrl;
    }
    #endregion

    #region public   MagazineAllConnection
    // ============================================================================
    // public   MagazineAllConnection
    // ============================================================================
    public MagazineAllConnection()
    {
        // Unlike the other connections, this passes null as the post data, a non-empty fourth
        // argument and RETRY_MODE.NO_RETRY_AND_THRU.
        ApiRequest( "magazine/all", "GET", null, "magazine/all", RETRY_MODE.NO_RETRY_AND_THRU );
    }
    #endregion

    Response mRes;
    
    #region void Convert
    // ============================================================================
    // void Convert
    // ============================================================================
    void Convert()
    {
        try
        {
            //======================================
            JsonData json = GetJsonData();

            mRes = new Response();

            //---------------------------------------
            JsonData magazines = json[ "magazines" ];

            mRes.magazines = new List< Magazine>();
        
            //======================================
            for ( int n = magazines.Count, i = 0; i < n; i++ )
            {
                //---------------------------------------
                Magazine magazine = new Magazine();
                JsonData data = magazines[ i ];

                magazine.id = JsonDataExtensions.GetInt( data, "id" );
                magazine.type = JsonDataExtensions.GetInt( data, "type" );
                magazine.index = JsonDataExtensions.GetInt( data, "index" );
                magazine.year = JsonDataExtensions.GetInt( data, "year" );
                magazine.issue = JsonDataExtensions.GetString( data, "issue" );
                magazine.releaseDate = JsonDataExtensions.GetString( data, "release_date" );
                magazine.isAvailable = JsonDataExtensions.GetBool( data, "is_available" );
                // Read with GetBool, like the other flags in this file, rather than by comparing
                // an int with 1 as the other connections do.
                magazine.showsSeparator = JsonDataExtensions.GetBool( data, "shows_separator" );
                
                //---------------------------------------
                JsonData episodes = data[ "episodes" ];

                magazine.episodes = new List< Episode>();
                
                //---------------------------------------
                for ( int N = episodes.Count, t = 0; t < N; t++ )
                {
                    //---------------------------------------
                    Episode episode = new Episode();
                    JsonData data2 = episodes[ t ];

                    episode.id = JsonDataExtensions.GetInt( data2, "id" );
                    episode.index = JsonDataExtensions.GetInt( data2, "index" );
                    episode.magazineIndex = JsonDataExtensions.GetInt( data2, "magazine_index" );
                    episode.name = JsonDataExtensions.GetString( data2, "name" );
                    episode.isNew = JsonDataExtensions.GetBool( data2, "is_new" );
                    // Only the "yyyy-MM-dd" part is used as the format, so any time of day is not
                    // represented. The helper's result goes straight into the nullable startTime.
                    episode.startTime = Util.dateFromString( JsonDataExtensions.GetString( data2, "start_time" ), "yyyy-MM-dd" );
                    episode.isAvailable = JsonDataExtensions.GetBool( data2, "is_available" );
                    episode.point = JsonDataExtensions.GetInt( data2, "point" );
                    
                    //---------------------------------------
                    JsonData title = data2[ "title" ];

                    // Each episode gets its own new Title object, even when several episodes share
                    // a title.
                    episode.title = new Title();
                    episode.title.name = JsonDataExtensions.GetString( title, "name" );
                    episode.title.shortIntroduction = JsonDataExtensions.GetString( title, "short_introduction" );
                    // The thumbnails are read from the v2 keys, "v2_thumbnail_image_url" and
                    // "v2_greyscale_thumbnail_image_url". The JSON key spells grey with an e.
                    episode.title.thumbnailImageUrl = JsonDataExtensions.GetString( title, "v2_thumbnail_image_url" );
                    episode.title.grayscaleThumbnailImageUrl = JsonDataExtensions.GetString( title, "v2_greyscale_thumbnail_image_url" );

                    magazine.episodes.Add( episode );
                }
                
                //---------------------------------------
                JsonData events = data[ "events" ];

                // Events are parsed after the episodes of the same magazine. A missing "events"
                // key throws and, through the catch, nulls the whole response.
                magazine.events = new List< EventDat>();
                
                //---------------------------------------
                for ( int N = events.Count, t = 0; t < N; t++ )
                {
                    //---------------------------------------
                    EventDat p = new EventDat();
                    JsonData data2 = events[ t ];

                    p.id = JsonDataExtensions.GetInt( data2, "id" );
                    p.index = JsonDataExtensions.GetInt( data2, "index" );
                    p.imageUrl = JsonDataExtensions.GetString( data2, "image_url" );
                    p.url = JsonDataExtensions.GetString( data2, "url" );

                    //---------------------------------------
                    magazine.events.Add( p );
                }


                //---------------------------------------
                mRes.magazines.Add( magazine );
            }
        }
        catch ( System.Exception )
        {
            // cache is still set after this, so later reads of res keep returning null without a
            // new conversion.
            mRes = null;
        }
    }
    #endregion
    
    #region public res
    // ============================================================================
    // public res
    // ============================================================================
    public Response res
    {
        // The first read runs Convert and marks cache. Later reads return the stored tree, or the
        // stored null.
        get
        {
            if ( !cache )
            {
                Convert();
                cache = true;
            }
            return mRes;
        }
    }
    #endregion
    
    #region public void Dispose
    // ============================================================================
    // public override void Dispose
    // ============================================================================
    public override void Dispose()
    {
        base.Dispose();
        mRes = null;
    }
    #endregion
}
