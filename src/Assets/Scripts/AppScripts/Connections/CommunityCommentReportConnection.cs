/*
 * Posts a report against one comment by id. The request goes out in the constructor, and res hands
 * back an empty Response without reading the reply. The res getter and Dispose follow the same
 * lazy, once-only pattern as the other connections.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using System;

public class CommunityCommentReportConnection : ApiConnectionBase
{
    public class Response
    {
    }
    
    public CommunityCommentReportConnection( int commentId )
    {
        Dictionary<string, string>  post = new Dictionary<string, string>();
        
        post.Add( "comment_id", commentId.ToString() );
        
        // Only the comment id is sent. The reporting user is not part of this post dictionary.
        ApiRequest( "community/comment/report", "POST", post, string.Empty, RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG );
    }
    
    
    CommunityCommentReportConnection.Response mRes;
    
    /// <summary>
    /// Creates the empty response without touching the JSON, so no exception can come from here.
    /// </summary>
    void Convert()
    {
        mRes = new CommunityCommentReportConnection.Response();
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
