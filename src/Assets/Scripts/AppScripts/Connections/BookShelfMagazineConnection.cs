/*
 * Fetches the user's bookshelf magazines with a GET request and turns the "magazines" JSON array
 * into a list of flat Magazine records. The constructor sends the request. The res getter parses
 * the reply lazily, once, and hands back the same Response object on later reads until Dispose
 * clears it.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class BookShelfMagazineConnection  : ApiConnectionBase
{
    public class Response
    {
        public List<Magazine> Magazines;
    }


    /// <summary>
    /// A nested type that holds one bookshelf magazine entry. It is separate from the Magazine type
    /// of the episode connections.
    /// </summary>
    public class Magazine
    {
        public int Id;
        public int Type;
        public int Index;
        public int Year;
        public string Issue;
        public int UnreadEpisodeNumber;
        public string ImageUrl;
    }

    public BookShelfMagazineConnection()
    {
        Dictionary<string, string>  post = new Dictionary<string, string>();
        
        // The post dictionary is empty, so no parameters go with this request.
        ApiRequest( "bookshelf/magazine", "GET", post, string.Empty, RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG );
    }


    BookShelfMagazineConnection.Response mRes;

    /// <summary>
    /// Private, and reached only through res. Entries keep the JSON order. An empty array gives an
    /// empty list rather than null. There is no try/catch, so a parse exception propagates out of
    /// res and leaves cache unset.
    /// </summary>
    void Convert()
    {
        JsonData json = GetJsonData();
        
        mRes = new BookShelfMagazineConnection.Response();

        JsonData magazines = json["magazines"];

        mRes.Magazines = new List<BookShelfMagazineConnection.Magazine>();

        for ( int i = 0; i < magazines.Count; i++ )
        {
            BookShelfMagazineConnection.Magazine magazine = new Magazine();
            JsonData data = magazines[i];

            magazine.Id = JsonDataExtensions.GetInt( data, "id" );
            magazine.Type = JsonDataExtensions.GetInt( data, "type" );
            magazine.Index = JsonDataExtensions.GetInt( data, "index" );
            magazine.Year = JsonDataExtensions.GetInt( data, "year" );
            magazine.Issue = JsonDataExtensions.GetString( data, "issue" );
            magazine.UnreadEpisodeNumber = JsonDataExtensions.GetInt( data, "unread_episode_number" );
            magazine.ImageUrl = JsonDataExtensions.GetString( data, "image_url" );

            mRes.Magazines.Add( magazine );
        }
    }

    //============================================================================
    public Response res
    {
        // The first read runs Convert and then sets cache, so later reads return the stored mRes
        // without parsing again.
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
