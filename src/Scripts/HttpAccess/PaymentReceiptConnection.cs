/*
 * Posts a store purchase to payment/receipt and picks the argument names by whether a signature is
 * given. It lowers the shared API timeout to 30 seconds for this request and sets it to 60 seconds
 * in Dispose, so the shorter timeout stays in place until this connection is disposed.
 */
using System;
using System.Collections.Generic;

public class PaymentReceiptConnection : ApiConnectionBase
{
    private Response mRes;

    public PaymentReceiptConnection(string productId, string purchaseData, string signature)
    {
        var args = new Dictionary<string, string>();
        args.Add("product_id", productId);
        // With a signature, purchaseData goes as purchase_data next to signature. Without one, the
        // same string is sent as receipt.
        if (signature != null) {
            args.Add("purchase_data", purchaseData);
            args.Add("signature", signature);
        } else {
            args.Add("receipt", purchaseData);
        }
        NetworkRequest.Api.SetTimeoutSeconds(30.0f);
        ApiRequest("payment/receipt", "POST", args, "PaymentReceiptConnection", RETRY_MODE.NO_RETRY_AND_THRU);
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
		NetworkRequest.Api.SetTimeoutSeconds(60.0f);
        base.Dispose();

        this.mRes = null;
    }

    public class Response
    {
		public bool isDuplicate;
    }
}
