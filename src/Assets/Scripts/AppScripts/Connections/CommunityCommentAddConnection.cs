/*
 * Posts a new comment to a community and reads back the stored comment, with its id, text,
 * creation time and the author's nickname. The request is sent from the constructor. The res
 * getter parses the reply on first access, and any exception during parsing leaves res as null.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using System;

public class CommunityCommentAddConnection : ApiConnectionBase
{
    public class Response
    {
        public Comment Comment;
    }


    /// <summary>
    /// The stored comment as returned by the server. Created is kept as the raw string and is not
    /// parsed into a date.
    /// </summary>
    public class Comment
    {
        public int Id;
        public string Text;
        public string Created;
        public Account Account;
    }
    public class Account
    {
        public string NickName;
    }

    public CommunityCommentAddConnection( int communityId, string text )
    {
        Dictionary<string, string>  post = new Dictionary<string, string>();
        
        post.Add( "community_id", communityId.ToString() );
        // The text is sent as the user typed it. Callers are responsible for any length or empty
        // checks, since none are done here.
        post.Add( "comment", text );
        
        ApiRequest( "community/comment/add", "POST", post, string.Empty, RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG );
    }
    
    
    CommunityCommentAddConnection.Response mRes;

    /// <summary>
    /// A missing "comment" or "account" object, or any other exception, is caught and turns the
    /// whole result into null. There is no partial Comment.
    /// </summary>
    void Convert()
    {
        try
        {
            JsonData json = GetJsonData();
            
            mRes = new CommunityCommentAddConnection.Response();
            
            JsonData data = json["comment"];
            
            CommunityCommentAddConnection.Comment comment = new Comment();
            comment.Id = JsonDataExtensions.GetInt(data, "id");
            comment.Text = JsonDataExtensions.GetString(data, "comment");
            comment.Created = JsonDataExtensions.GetString(data, "created");
            
            JsonData accountData = data["account"];
            
            CommunityCommentAddConnection.Account account = new Account();
            account.NickName = JsonDataExtensions.GetString( accountData, "nickname" );
            comment.Account = account;
            
            mRes.Comment = comment;
        }
        catch( Exception )
        {
            // cache is still set to true by the getter after this, so every later read of res
            // returns null and parsing is not tried again.
            mRes = null;
        }
        
    }
    
    //============================================================================
    public Response res
    {
        // Callers must check for null, because a failed parse and a successful parse both end with
        // cache set.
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
