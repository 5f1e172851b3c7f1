/*
 * Requests purchase options for one episode from payment/episode, using NO_RETRY_AND_GOTO_TOP and
 * an empty tag. It fills the shared payment Response on the first read of res. Convert reads, in
 * order, the payments list, the magazine_payments list, the episode details, the magazine details,
 * and the top-level point and subscription image. There is no try block, so any failure escapes
 * from res.
 */
using System;
using System.Collections.Generic;
using LitJson;

public class PaymentEpisodeConnection : PaymentConnectionBase
{
    public PaymentEpisodeConnection(int episodeId)
    {
        var args = new Dictionary<string, string>();
        args.Add("episode_id", episodeId.ToString());

        ApiRequest("payment/episode", "GET", args, string.Empty, RETRY_MODE.NO_RETRY_AND_GOTO_TOP);
    }

    public override void Convert()
    {
        var data = this.GetJsonData();
        this.mRes = new Response();

        // episode_payments
        var episode_payments_data = data["payments"];
        mRes.EpisodePayments = new List<Payment>();
        for (int i = 0; i < episode_payments_data.Count; i++)
        {
            var episode_payment = new Payment();

            // episode_payments
            var payment_data = episode_payments_data[i];
            episode_payment.Type = payment_data.GetInt("type");
            episode_payment.Point = payment_data.GetInt("point");

            mRes.EpisodePayments.Add(episode_payment);
        }

        // magazine_payments
        var magazine_payments_data = data["magazine_payments"];
        mRes.MagazinePayments = new List<Payment>();
        for (int i = 0; i < magazine_payments_data.Count; i++)
        {
            var magazine_payment = new Payment();

            // magazine_payments
            var payment_data = magazine_payments_data[i];
            magazine_payment.Type = payment_data.GetInt("type");
            magazine_payment.Point = payment_data.GetInt("point");

            mRes.MagazinePayments.Add(magazine_payment);
        }

        // episode
        var episode_data = data["episode"];
        mRes.Episode = new Episode();
        mRes.Episode.Id = episode_data.GetInt("id");
        mRes.Episode.TitleName = episode_data.GetString("title_name");
        mRes.Episode.Name = episode_data.GetString("name");
        mRes.Episode.Author = episode_data.GetString("author");
        mRes.Episode.ThumbnailImageUrl = episode_data.GetString("thumbnail_image_url");
        mRes.Episode.ShortIntroduction = episode_data.GetString("short_introduction");
        // titleId is stored on the Response, not on Episode, even though it is read from the
        // episode object.
        mRes.titleId = episode_data.GetInt("title_id");

        // magazine
        var magazine_data = data["magazine"];
        mRes.Magazine = new Magazine();
        mRes.Magazine.Id = magazine_data.GetInt("id");
        mRes.Magazine.Year = magazine_data.GetInt("year");
        mRes.Magazine.Issue = magazine_data.GetString("issue");
        mRes.Magazine.Type = magazine_data.GetInt("type");
        mRes.Magazine.CoverImageUrl = magazine_data.GetString("cover_image_url");
        mRes.Magazine.ShortIntroduction = magazine_data.GetString("short_introduction");

        // These two use LitJson explicit casts with no fallback value, so a missing key or a value
        // of a different JSON type throws instead of defaulting.
        mRes.point = (int)data["point"];
        mRes.subscription_image = (string)data["subscription_image"];
    }


}
