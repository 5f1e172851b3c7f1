/*
 * Fetches the titles on the user's bookshelf with a GET request and maps each element of the
 * "titles" JSON array to a Title record. The record carries the three separate ordering indexes,
 * the list of magazine types, the image URLs and the episode counts. The request goes out in the
 * constructor. Convert runs lazily the first time res is read, and Dispose releases the parsed
 * data.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class BookShelfTitleConnection : ApiConnectionBase
{
    public class Response
    {
        public List<Title> Titles;
    }


    /// <summary>
    /// One bookshelf title. Index, IndexKana and IndexRecommended are three separate sort keys
    /// given by the server, so a screen can sort the same list in different ways without asking
    /// again.
    /// </summary>
    public class Title
    {
        public int Id;
        public int Index;
        public int IndexKana;
        public int IndexRecommended;
        /// <summary>
        /// Filled from a JSON array through GetIntArray, so a title can belong to several magazine
        /// types.
        /// </summary>
        public List<int> MagazineTypes;
        public string Name;
        /// <summary>
        /// Declared but never assigned in Convert, so it stays at 0 for every parsed title.
        /// </summary>
        public int UnreadEpisodeNumber;
        public string ImageUrl;
        public string V2ImageUrl;
        public string MagazineName;
        public string Author;
        public int RegistedEpisodeNumber;
        public int FreeEpisodeNumber;
    }

    public BookShelfTitleConnection()
    {
        Dictionary<string, string>  post = new Dictionary<string, string>();
        
        ApiRequest( "bookshelf/title", "GET", post, string.Empty, RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG );
    }


    BookShelfTitleConnection.Response mRes;

    /// <summary>
    /// Builds a new list in server order. No exception is caught, so a malformed element aborts the
    /// whole conversion and res throws instead of returning a partial list.
    /// </summary>
    void Convert()
    {
        JsonData json = GetJsonData();
        
        mRes = new BookShelfTitleConnection.Response();
        
        JsonData titles = json["titles"];
        
        mRes.Titles = new List<Title>();
        
        for ( int i = 0; i < titles.Count; i++ )
        {
            BookShelfTitleConnection.Title title = new Title();
            JsonData data = titles[i];

            title.Id = JsonDataExtensions.GetInt( data, "id" );
            title.Index = JsonDataExtensions.GetInt( data, "index" );
            title.IndexKana = JsonDataExtensions.GetInt( data, "index_kana" );
            title.IndexRecommended = JsonDataExtensions.GetInt( data, "index_recommended" );
            // The only field read as an array. Each other field is a single int or string lookup
            // on the same element.
            title.MagazineTypes = JsonDataExtensions.GetIntArray( data, "magazine_types" );
            title.Name = JsonDataExtensions.GetString( data, "name" );
            title.ImageUrl = JsonDataExtensions.GetString( data, "image_url" );
            // ImageUrl and V2ImageUrl are read from separate keys and kept side by side, so
            // callers choose which image to use.
            title.V2ImageUrl = JsonDataExtensions.GetString( data, "v2_image_url" );
            title.MagazineName = JsonDataExtensions.GetString( data, "magazine_name" );
            title.Author = JsonDataExtensions.GetString( data, "author" );
            title.RegistedEpisodeNumber = JsonDataExtensions.GetInt( data, "registed_episode_number" );
            title.FreeEpisodeNumber = JsonDataExtensions.GetInt( data, "free_episode_number" );

            mRes.Titles.Add( title );

        }
    }
    
    //============================================================================
    public Response res
    {
        // Converts on the first read only and then serves the cached mRes.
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
