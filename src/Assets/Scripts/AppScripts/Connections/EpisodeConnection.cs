/*
 * Gives the shared response model and the lazy res and Dispose logic for connections that return a
 * title's episodes. Derived classes send their own request and override Convert to fill the public
 * mRes. The res getter calls that override once and then serves the cached mRes.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class EpisodeConnectionBase : ApiConnectionBase
{
    /// <summary>
    /// Filled by derived classes. BookShelfEpisodeConnection fills Episodes and Title but never
    /// ImageUrl, so that field stays null there.
    /// </summary>
    public class Response
    {
        public List<Episode> Episodes;
        public Title Title;
        public string ImageUrl;
    }

    public class Title
    {
        public int Id;
        public string Name;
        public string BannerImageUrl;
        public string Comment;
        public string Introduction;
        public string Author;
        public string AuthorImageUrl;
    }

    public class Episode
    {
        public int Id;
        public int TitleId;
        public string Name;
        public string SubTitle;
        public int Index;
        public bool IsViewed;
        public string ImageUrl;
        public int Badge;
        public int Point;
        public string FeaturedText;
        public int PaymentPoint;
        /// <summary>
        /// Set to true only for the trial entry that BookShelfEpisodeConnection adds to the top of
        /// the list.
        /// </summary>
        public bool IsFirstEpisode;
	public bool IsPrivilegeEpisode;
	public bool isFeatured;
        public Magazine Magazine;
    }

    public class Magazine
    {
        public int Id;
        public int Year;
        /// <summary>
        /// Starts as an empty string, so a Magazine that is never filled from JSON still has a
        /// non-null Issue.
        /// </summary>
        public string Issue = string.Empty;
        public int Type;
    }

    /// <summary>
    /// Sends no request. Each derived class must call ApiRequest itself.
    /// </summary>
    public EpisodeConnectionBase()
    {
    }

    /// <summary>
    /// Public so that overrides of Convert can assign it.
    /// </summary>
    public Response mRes;

    /// <summary>
    /// Does nothing here. Without an override, res returns null after the first read, because mRes
    /// is never assigned.
    /// </summary>
    public virtual void Convert()
    {
    }
    
    //============================================================================
    public Response res
    {
        // Calls the virtual Convert, so the derived class's parsing runs on the first read.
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
