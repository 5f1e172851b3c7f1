/*
 * Posts a review log entry that records which button was pressed, as an integer. res hands back an
 * empty Response without parsing the reply.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class LogReviewConnection : ApiConnectionBase
{
    public class Response
    {
    }
    
    /// <summary>
    /// The button value is sent as its decimal string. Its meaning is defined by callers and the
    /// server, not here.
    /// </summary>
    public LogReviewConnection( int button )
    {
        Dictionary<string, string>  post = new Dictionary<string, string>();
        
        post.Add( "button", button.ToString() );
        
        ApiRequest( "log/review", "POST", post, string.Empty, RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG );
    }

    LogReviewConnection.Response mRes;
    
    /// <summary>
    /// Reads no JSON, so it cannot fail.
    /// </summary>
    void Convert()
    {
        mRes = new LogReviewConnection.Response();
    }
    
    //============================================================================
    public Response res
    {
        // The first read creates the empty response. Later reads reuse it until Dispose.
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
