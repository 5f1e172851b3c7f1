/*
 * Requests the magazine/information endpoint with no arguments as soon as it is constructed, and
 * turns the JSON into a Response only when res is first read. Convert builds one Information
 * object. Its text fields and its Image are filled only when the id is not -1, so an id of -1
 * yields an Information with Id -1 and null Title, Description, ApproveButton, UrlScheme and
 * Image.
 */
using System;
using System.Collections.Generic;

public class MagazineInformationConnection : ApiConnectionBase
{
    private Response mRes;

    public MagazineInformationConnection()
    {
        var args = new Dictionary<string, string>();

        ApiRequest("magazine/information", "GET", args);
    }

    private void Convert()
    {
        var data = this.GetJsonData();

        this.mRes = new Response();

        // information
        var information_data = data["information"];
        Information information = new Information();
        // -1 is passed as the second argument and doubles as the marker for no information. Any
        // other id, including 0, takes the populate branch below.
        information.Id = information_data.GetInt("id", -1);
        if (information.Id != -1)
        {
            information.Title = information_data.GetString("title");
            information.Description = information_data.GetString("description");
            information.ApproveButton = information_data.GetString("approve_button");
            information.UrlScheme = information_data.GetString("url_scheme");

            // information.image
            var image_data = information_data["image"];
            Image image = new Image();
            image.Url = image_data.GetString("url");
            image.Width = image_data.GetInt("width");
            image.Height = image_data.GetInt("height");
            information.Image = image;
        }
        this.mRes.Information = information;

    }

    public Response res
    {
        get
        {
            // The inherited cache flag is set only after Convert returns, so an exception thrown
            // while parsing leaves it false and the next read parses again.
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
        public Information Information;
    }

    public class Information
    {
        public int Id;
        public string Title;
        public string Description;
        public string ApproveButton;
        public string UrlScheme;
        public Image Image;
    }

    public class Image
    {
        public string Url;
        public int Width;
        public int Height;
    }
}
