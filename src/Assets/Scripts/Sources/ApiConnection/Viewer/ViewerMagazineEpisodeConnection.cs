using System.Collections.Generic;
using System.Text;
using LitJson;

/// <summary>
/// Viewer.Magazine(Episode)Connection.
/// </summary>
public class ViewerMagazineEpisodeConnection : ApiConnectionBase
{

	private ViewerMagazineEpisodeConnection.Response mRes;


	/// <summary>
	/// Initializes a new instance of the <see cref="ViewerMagazineEpisodeConnection"/> class.
	/// </summary>
	/// <param name="episodeId">The episode id.</param>
	public ViewerMagazineEpisodeConnection(int episodeId)
	{
		Dictionary<string, string> post = new Dictionary<string, string>();
		// The episode id is sent as its decimal string under "episode_id".
		post.Add("episode_id", episodeId.ToString());
		this.ApiRequest("viewer/magazine/episode", "GET", post, string.Empty);
	}

	/// <summary>
	/// Convert this instance.
	/// </summary>
	private void Convert()
	{
		JsonData data = this.GetJsonData();
		mRes = new Response();
		mRes.id = data.GetInt("id");
		mRes.name = data.GetString("name");
		mRes.isAvailable = data.GetBool("is_available");

		// The nested "magazine" object goes into its own Magazine, so the episode and its magazine
		// each keep separate id and is_available values.
		JsonData magData = data["magazine"];
		Magazine magObj = new Magazine();
		magObj.id = magData.GetInt("id");
		magObj.coverImageUrl = magData.GetString("cover_image_url");
		magObj.year = magData.GetInt("year");
		magObj.issue = magData.GetString("issue");
		magObj.isAvailable = magData.GetBool("is_available");
		mRes.magazine = magObj;
	}

	/// <summary>
	/// Gets the res.
	/// </summary>
	/// <value>The res.</value>
	public ViewerMagazineEpisodeConnection.Response res
	{
		get
		{
			// Parses the JSON only on first access. Later reads return the same Response without
			// parsing again, so changes to the underlying data after that are not seen.
			if (!this.cache)
			{
				this.Convert();
				this.cache = true;
			}
			return this.mRes;
		}
	}

	/// <summary>
	/// Dispose this instance.
	/// </summary>
	public override void Dispose()
	{
		base.Dispose();
		this.mRes = null;
	}

	/// <summary>
	/// レスポンス.
	/// </summary>
	public class Response
	{
		public int id;
		public string name;
		public bool isAvailable;
		public Magazine magazine;
	}


	public class Magazine
	{
		public int id;
		public string coverImageUrl;
		public int year;
		public string issue;
		public bool isAvailable;
	}
}
