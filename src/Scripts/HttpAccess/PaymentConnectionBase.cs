/*
 * Shared base for the payment lookups: it holds mRes and the cached res getter. Subclasses issue
 * their request in the constructor and override Convert to fill mRes. The base Convert does
 * nothing, so without an override res returns null.
 */
using System;
using System.Collections.Generic;
using LitJson;

public class PaymentConnectionBase : ApiConnectionBase
{
    /// <summary>
    /// Assigned by subclass Convert overrides and cleared by Dispose.
    /// </summary>
    public Response mRes;

    public PaymentConnectionBase()
    {
    }

    public virtual void Convert()
    {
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

    /// <summary>
    /// One shape serves both payment endpoints. Fields a subclass does not set stay null or 0, for
    /// example EpisodePayments and Episode after a magazine lookup.
    /// </summary>
    public class Response
    {
        public List<Payment> EpisodePayments;
        public List<Payment> MagazinePayments;

        public Episode Episode;
        public Magazine Magazine;

        public int titleId;
        public int point;

        public string subscription_image;
    }

    public class Payment
    {
        public int Type;
        public int Point;
    }

    public class Episode
    {
        public int Id;
        public string TitleName;
        public string Name;
        public string Author;
        public string ThumbnailImageUrl;
        public string ShortIntroduction;
    }

    public class Magazine
    {
        public int Id;
        public int Year;
        public string Issue;
        public int Type;
        public string CoverImageUrl;
        public string ShortIntroduction;
    }

}
