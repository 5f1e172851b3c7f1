/*
 * Fetches the details of a single community by id: its title, name, introduction, image and
 * editable flag. The details are read directly from the top level of the JSON reply into a flat
 * Response. The request is sent from the constructor. Conversion runs once, on the first read of
 * res, and any exception turns the result into null.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using System;

public class CommunityViewConnection : ApiConnectionBase
{
    /// <summary>
    /// A flat record with no nested lists. Each field comes from a key at the JSON root.
    /// </summary>
    public class Response
    {
        public int TitleId;
        public string TitleName;
        public string Name;
        public string Introduction;
        public string ImageUrl;
        public bool IsEditable;
    }
    
    public CommunityViewConnection( int communityId )
    {
        Dictionary<string, string>  post = new Dictionary<string, string>();
        
        post.Add( "community_id", communityId.ToString() );
        
        ApiRequest( "community/view", "GET", post, string.Empty, RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG );
    }
    
    
    CommunityViewConnection.Response mRes;
    
    /// <summary>
    /// All fields are read from the root object, so a reply wrapped in another object would fail
    /// the lookups and give null.
    /// </summary>
    void Convert()
    {
        try
        {
            JsonData json = GetJsonData();
            
            mRes = new CommunityViewConnection.Response();
            mRes.TitleId = JsonDataExtensions.GetInt( json, "title_id" );
            mRes.TitleName = JsonDataExtensions.GetString(json, "title_name");
            mRes.Name = JsonDataExtensions.GetString(json, "name");
            mRes.Introduction = JsonDataExtensions.GetString(json, "introduction");
            mRes.ImageUrl = JsonDataExtensions.GetString( json, "image_url" );
            // True only when is_editable equals 1.
            mRes.IsEditable = JsonDataExtensions.GetInt( json, "is_editable" ) == 1;
        }
        catch( Exception )
        {
            // The getter still marks cache as true, so this null is returned on every later read.
            mRes = null;
        }
        
    }
    
    //============================================================================
    public Response res
    {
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
