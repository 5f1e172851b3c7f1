/*
 * Loads the comments of one community with a GET request and turns the "comments" array into
 * Comment records, each with its author's nickname and an is-myself flag. Two constructors choose
 * the query: by community, optionally from a comment id, or by community and a sequence number
 * taken from a comma-separated string. Parsing is lazy and happens once, through res. Any
 * exception during parsing makes res null.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using System;

public class CommunityCommentConnection : ApiConnectionBase
{
    public class Response
    {
        public List<Comment> Comments;
    }


    /// <summary>
    /// posY and resNo are never set from the JSON. They stay at 0 unless callers assign them later,
    /// which makes them caller-side state carried on the record.
    /// </summary>
    public class Comment
    {
        public int Id;
        public int SeqNo;
        public string Text;
        public string ElapsedTime;
        public Account Account;
		public float posY;
        public int resNo;
    }
    public class Account
    {
        public string NickName;
        public bool IsMySelf;
    }

    /// <summary>
    /// With commentId left at the default of -1, comment_id is left out and only community_id is
    /// sent. Any other value, 0 included, is sent.
    /// </summary>
    public CommunityCommentConnection( int communityId, int commentId = -1 )
    {
        Dictionary<string, string>  post = new Dictionary<string, string>();
        
        post.Add( "community_id", communityId.ToString() );
        
        if (commentId != -1)
        {
            post.Add( "comment_id", commentId.ToString() );
        }
        
        ApiRequest( "community/comment", "GET", post, string.Empty, RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG );
    }
    
    /// <summary>
    /// Only the first comma-separated field is sent as comment_seq_no. For "12,15" the value is
    /// "12", and a string with no comma is sent whole. A null strResNo throws here, before any
    /// request is made.
    /// </summary>
    public CommunityCommentConnection( int communityId, string strResNo ) {
        string wk = strResNo.Split( ',' )[0];
        
        Dictionary<string, string>  post = new Dictionary<string, string>();
        
        post.Add( "community_id", communityId.ToString() );
        post.Add( "comment_seq_no", wk );
        
        ApiRequest( "community/comment", "GET", post, string.Empty, RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG );
    }

    CommunityCommentConnection.Response mRes;
    
    /// <summary>
    /// Fills the list in server order. A failure on any element, such as a missing account object,
    /// discards the whole list and sets mRes to null.
    /// </summary>
    void Convert()
    {
        try
        {
            JsonData json = GetJsonData();

            mRes = new CommunityCommentConnection.Response();

            JsonData communities = json["comments"];

            mRes.Comments = new List<CommunityCommentConnection.Comment>();

            for ( int i = 0; i < communities.Count; i++ )
            {
                CommunityCommentConnection.Comment community = new Comment();
                JsonData data = communities[i];

                community.Id = JsonDataExtensions.GetInt( data, "id" );
                community.SeqNo = JsonDataExtensions.GetInt( data, "seq_no" );
                community.Text = JsonDataExtensions.GetString( data, "comment" );
                community.ElapsedTime = JsonDataExtensions.GetString( data, "elapsed_time" );
                
                JsonData accountData = data["account"];

                CommunityCommentConnection.Account account = new Account();
                account.NickName = JsonDataExtensions.GetString( accountData, "nickname" );
                // The author counts as the current user only when is_myself is exactly 1.
                account.IsMySelf = JsonDataExtensions.GetInt( accountData, "is_myself" ) == 1;
                community.Account = account;

                mRes.Comments.Add( community );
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
        // The first read parses and sets cache, so a null result from a failed parse is also kept
        // for all later reads.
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
