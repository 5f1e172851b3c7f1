/*
 * Posts a noah id and an episode id to noah/view_episode with NO_RETRY_AND_THRU. Convert reads
 * nothing from the reply, so res returns an empty Response.
 */
using System;
using System.Collections.Generic;

public class NoahViewEpisodeConnection : ApiConnectionBase
{
    private Response mRes;

    public NoahViewEpisodeConnection(string noahId, int episodeId)
    {
        var args = new Dictionary<string, string>();
        args.Add("noah_id", noahId.ToString());
        // The id is sent as its decimal string, so 42 becomes "42". noahId must be non-null
        // because ToString is called on it.
        args.Add("episode_id", episodeId.ToString());

        ApiRequest("noah/view_episode", "POST", args, "noah/view_episode", RETRY_MODE.NO_RETRY_AND_THRU);
    }

    private void Convert()
    {
        this.mRes = new Response();

    }

    public Response res
    {
        get
        {
            if (!cache)
            {
                Convert();
                cache = true;
            }

            return this.mRes;
        }
    }

    public override void Dispose()
    {
        base.Dispose();

        this.mRes = null;
    }

    public class Response
    {
    }
}
