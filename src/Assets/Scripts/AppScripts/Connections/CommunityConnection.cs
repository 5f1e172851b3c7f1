/*
 * Looks up the list of communities with a GET request, optionally filtered by a keyword, and maps
 * each element of the "communities" array to a Community record. The record holds the title and
 * author names with their kana readings, an index, the comment count, an update time reformatted
 * for display, an editable flag and an image. The request is sent in the constructor. Parsing runs
 * once, on the first read of res.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using System;

public class CommunityConnection : ApiConnectionBase
{
    public class Response
    {
        public List<Community> Communities;
    }


    public class Community
    {
        public int Id;
        public int TitleId;
        public string Name;
        public string TitleName;
        public string TitleNameKana;
        public string AuthorName;
        public string AuthorNameKana;
        public int Index;
        /// <summary>
        /// Filled from the "comment_number" key.
        /// </summary>
        public int ComentNumber;
        public string Updated;
        public bool IsEditable;
        public string ImageUrl;
    }

    public CommunityConnection( string keyword = null )
    {
        Dictionary<string, string>  post = new Dictionary<string, string>();
        
        // A null keyword sends no keyword parameter at all. An empty string is still sent as
        // keyword.
        if (keyword != null)
        {
            post.Add( "keyword", keyword );
        }
        
        ApiRequest( "community", "GET", post, string.Empty, RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG );
    }
    
    
    CommunityConnection.Response mRes;

    /// <summary>
    /// Any exception on any element, including a bad date string, throws away the whole list, and
    /// res becomes null.
    /// </summary>
    void Convert()
    {
        try
        {
            JsonData json = GetJsonData();
            
            mRes = new CommunityConnection.Response();
            
            JsonData communities = json["communities"];
            
            mRes.Communities = new List<CommunityConnection.Community>();
            
            for ( int i = 0; i < communities.Count; i++ )
            {
                CommunityConnection.Community community = new Community();
                JsonData data = communities[i];
                
                community.Id = JsonDataExtensions.GetInt( data, "id" );
                community.TitleId = JsonDataExtensions.GetInt( data, "title_id" );
                community.Name = JsonDataExtensions.GetString( data, "name" );
                community.TitleName = JsonDataExtensions.GetString( data, "title_name" );
                community.TitleNameKana = JsonDataExtensions.GetString( data, "title_name_kana" );
                community.AuthorName = JsonDataExtensions.GetString( data, "title_author" );
                community.AuthorNameKana = JsonDataExtensions.GetString( data, "title_author_kana" );
                community.Index = JsonDataExtensions.GetInt( data, "index" );
                community.ComentNumber = JsonDataExtensions.GetInt( data, "comment_number" );
                // The update time must match "yyyy-MM-dd HH:mm:ss" exactly, with a 24-hour clock
                // and zero-padded fields. Any other format throws FormatException, which the catch
                // below turns into a null result. The null provider makes ParseExact use the
                // current culture.
                DateTime date = DateTime.ParseExact( JsonDataExtensions.GetString( data, "updated" ), "yyyy-MM-dd HH:mm:ss", null );
                // Re-emits the time as "yyyy.M.d H:mm". The leading zeros of month, day and hour
                // are dropped, and the seconds are discarded, so "MM" value 03 shows as 3.
                community.Updated = date.ToString( "yyyy.M.d H:mm" );
                // Editable only when is_editable is exactly 1.
                community.IsEditable = JsonDataExtensions.GetInt( data, "is_editable" ) == 1;
                community.ImageUrl = JsonDataExtensions.GetString( data, "image_url" );
                
                mRes.Communities.Add( community );
            }
        }
        catch( Exception )
        {
            mRes = null;
        }
        
    }
    
    //============================================================================
    public Response res
    {
        // Converts on the first access and caches the result, null included, for later reads.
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
