/*
 * Requests purchase options for one magazine from payment/magazine with NO_RETRY_AND_GOTO_TOP. It
 * fills only MagazinePayments and Magazine of the shared Response, so EpisodePayments, Episode,
 * point, titleId and subscription_image keep their default values.
 */
using System;
using System.Collections.Generic;
using LitJson;

public class PaymentMagazineConnection : PaymentConnectionBase
{
    public PaymentMagazineConnection(int magazineId)
    {
        var args = new Dictionary<string, string>();
        args.Add("magazine_id", magazineId.ToString());

        ApiRequest("payment/magazine", "GET", args, string.Empty, RETRY_MODE.NO_RETRY_AND_GOTO_TOP);
    }

    public override void Convert()
    {
        var data = this.GetJsonData();
        this.mRes = new Response();

        // magazine_payments
        var magazine_payments_data = data["payments"];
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

        // magazine
        var magazine_data = data["magazine"];
        // There is no try block: an exception while reading magazine leaves the cache flag false,
        // so the next read of res runs Convert again from scratch.
        mRes.Magazine = new Magazine();
        mRes.Magazine.Id = magazine_data.GetInt("id");
        mRes.Magazine.Year = magazine_data.GetInt("year");
        mRes.Magazine.Issue = magazine_data.GetString("issue");
        mRes.Magazine.Type = magazine_data.GetInt("type");
        mRes.Magazine.CoverImageUrl = magazine_data.GetString("cover_image_url");
        mRes.Magazine.ShortIntroduction = magazine_data.GetString("short_introduction");
    }


}
