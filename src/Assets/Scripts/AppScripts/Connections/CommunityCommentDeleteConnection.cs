/*
 * Posts a request to delete one comment by id and exposes an empty Response once res is read. The
 * reply body is never parsed, so the response object only shows that res was read.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class CommunityCommentDeleteConnection : ApiConnectionBase
{
    /// <summary>
    /// Has no members. Its presence in res is the only result this connection gives.
    /// </summary>
    public class Response
    {
    }
    
    public CommunityCommentDeleteConnection( int commentId )
    {
        Dictionary<string, string>  post = new Dictionary<string, string>();
        
        post.Add( "comment_id", commentId.ToString() );
        
        ApiRequest( "community/comment/delete", "POST", post, string.Empty, RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG );
    }
    
    
    CommunityCommentDeleteConnection.Response mRes;
    
    /// <summary>
    /// Always succeeds, because GetJsonData is never called and the reply content is ignored.
    /// </summary>
    void Convert()
    {
        mRes = new CommunityCommentDeleteConnection.Response();
    }
    
    //============================================================================
    public Response res
    {
        // Returns the same empty object on each read after the first, until Dispose clears it.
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
