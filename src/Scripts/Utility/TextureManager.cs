/*
 * Loads images from URLs into RawImage components on demand, tracking each job by a ulong id in
 * one static sorted dictionary. Load registers a display request and LoadOnlyCache registers a
 * download that only fills the file cache; neither does any work until Update runs. Update
 * compares each request with the screen rect. It starts a network fetch or a two-step file-cache
 * load when an image comes into view, and unloads its texture when it leaves. The network
 * callbacks and LoadFromCache_next finish the loads and set the LOADED state that CheckLoaded
 * reports.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TextureManager
{
	private class Request
	{
		public ulong m_UniqueId;
		public UnityEngine.UI.RawImage m_RawImage;
		public Transform m_Transform;
		public int m_MagazineId;
		public int m_EpisodeId;
		public Texture2D m_Texture2D;
		public Vector2 m_Size;
		public STATE m_State;
		public string m_Url;
		public bool m_UseCache;
		/// <summary>
		/// Visibility from the previous Update. A load starts only on the change from outside to
		/// inside, and an unload only on the change from inside to outside.
		/// </summary>
		public bool m_Inside;
		public bool m_AlwaysVisible;
		public bool m_OnlySaveCache;
		/// <summary>
		/// File bytes read by LoadFromCache, kept until LoadFromCache_next decodes them on a later
		/// Update and then cleared.
		/// </summary>
		public byte[] m_DataBytes;
		public string m_TexGroupName;
	}
	/// <summary>
	/// WAIT and UNLOADED both allow a new load. REQUESTED waits on a network callback.
	/// JOB_LOAD_CACHE means the bytes are read but not yet decoded.
	/// </summary>
	private enum STATE
	{
		WAIT = 0,
		REQUESTED,
		LOADED,
		UNLOADED,
		JOB_LOAD_CACHE
	}

	private const float DEFAULT_SCREEN_SCALE = 1.0f;

	private static ulong m_UniqueId = 1;
	/// <summary>
	/// Splits the id space: Load hands out ids from 1 and LoadOnlyCache from 100000001, and
	/// UniqueIdComparer tells the two ranges apart by this value.
	/// </summary>
	private static ulong m_CacheAddNo = 100000000;
	private static ulong m_CacheUniqueId = 1 + m_CacheAddNo;
	private static ulong m_CacheHit = 0;	//テクスチャ　キャッシュのヒット率(FILEから読み込みますが)
	/// <summary>
	/// With the comparer, Load ids come first in ascending order, then cache-only ids newest first;
	/// keys 1, 2, 100000001, 100000002 enumerate as 1, 2, 100000002, 100000001.
	/// </summary>
	private static SortedDictionary<ulong, Request> m_Requests = new SortedDictionary<ulong, Request>(new UniqueIdComparer());
	/// <summary>
	/// Shared by all requests; each Load call overwrites it with its own scale.
	/// </summary>
	private static float m_ScreenRectScale = DEFAULT_SCREEN_SCALE;
	/// <summary>
	/// Ids collected during Update's loop and removed after it, because the dictionary cannot
	/// change while it is being enumerated.
	/// </summary>
	private static List<ulong> m_RemoveUniqueIds = new List<ulong>();
	private static bool m_DebugError = false;

	/// <summary>
	/// load.
	/// texture cacheで利用 fileの名前を決めるためにMagazine IDとEpisode IDを利用する。
	/// </summary>
	public static ulong Load(
		ref UnityEngine.UI.RawImage _RawImageRef,
		string _Url,
		int _MagazineId=-1, 
		int _EpisodeId=-1,
		bool _UseCache=true,
		Vector2 _Size = default(Vector2),
		float _ScreenRestParam = DEFAULT_SCREEN_SCALE,
		bool _AlwaysVisible=false,
		string _TexGroupName=""
		)
	{
		// Returns 0 as a no-op id, which Unload ignores.
		if(_RawImageRef == null)
		{
			return 0;
		}
		if(string.IsNullOrEmpty(_Url))
		{
			return 0;
		}
		
		m_ScreenRectScale = _ScreenRestParam;

		Request request = new Request ();
		request.m_UniqueId = m_UniqueId;
		request.m_RawImage = _RawImageRef;
		request.m_Transform = _RawImageRef.transform;
		request.m_MagazineId = _MagazineId;
		request.m_EpisodeId = _EpisodeId;
		request.m_Size = _Size;
		request.m_State = STATE.WAIT;
		request.m_Url = _Url;
		request.m_UseCache = _UseCache;
		request.m_Inside = false;
		request.m_AlwaysVisible = _AlwaysVisible;
		request.m_OnlySaveCache = false;
		request.m_DataBytes = null;
		request.m_TexGroupName = _TexGroupName;
		
		m_Requests [m_UniqueId] = request;

		ulong retId = m_UniqueId;
		m_UniqueId++;
		return retId;
	}


	public static ulong LoadOnlyCache(
		string _Url,
		int _MagazineId = -1,
		int _EpisodeId = -1
		, string _TexGroupName = "")
	{

		Request request = new Request();
		// Uses its own counter so it never collides with ids from Load.
		request.m_UniqueId = m_CacheUniqueId;
		request.m_RawImage = null;
		request.m_Transform = null;
		request.m_MagazineId = _MagazineId;
		request.m_EpisodeId = _EpisodeId;
		request.m_Size = default(Vector2);
		request.m_State = STATE.WAIT;
		request.m_Url = _Url;
		request.m_UseCache = false;
		request.m_Inside = false;
		request.m_AlwaysVisible = false;
		request.m_OnlySaveCache = true;
		request.m_DataBytes = null;
		request.m_TexGroupName = _TexGroupName;

		m_Requests[m_CacheUniqueId] = request;

		ulong retId = m_CacheUniqueId;
		m_CacheUniqueId++;
		return retId;
	}

	public static void  Unload(ulong _UniqueId, bool _RemoveKey=true)
	{
		if(_UniqueId == 0)
		{
			return;
		}
		Request request = null;
		if(!IsAlive(ref request, _UniqueId) )
		{
			return;
		}
		// テクスチャの解放
		Object.Destroy( request.m_RawImage.texture );
		request.m_RawImage.texture = null;
		Object.Destroy( request.m_Texture2D );
		request.m_Texture2D = null;
		request.m_DataBytes = null;
		request.m_State = STATE.UNLOADED;
		// Update passes false so the request stays registered and can load again when it comes
		// back into view.
		if( _RemoveKey )
		{
			m_Requests.Remove (_UniqueId);
		}
	}
	public static void ClearLoads()
	{
		// m_Requestsのクリア
		m_Requests = new SortedDictionary<ulong, Request>(new UniqueIdComparer());
	}

	public static void Update(float deltaTime=0.0167777f)
	{
		// The parameter is overwritten, so the time budget is always about 0.0084 s, half of
		// 0.0167777.
		deltaTime = ( 0.0167777f / 2.0f );//実機で多くのテクスチャを読むとスライドインが遅れる。デバッグを厚くして、速くする。


		Rect screenRect = Util.GetScreenRect (m_ScreenRectScale);

		bool wait = false;
		float sTime = Time.realtimeSinceStartup;	//開始時刻
		foreach(KeyValuePair<ulong, Request> itr in m_Requests)
		{
			Request request = itr.Value;
			
			if( request.m_OnlySaveCache )
			{
				// REQUESTED and LOADED cache-only requests are skipped here;
				// RequestSaveCacheCallback removes them once the download is saved.
				if( request.m_State == STATE.WAIT || request.m_State == STATE.UNLOADED)
				{
					if( !FileCacheUtil.IsExist( request.m_Url, request.m_MagazineId, request.m_EpisodeId ) )
					{
						// Waits until both network queues report nothing pending.
						if (NetworkRequest.Api.GetRequestCount() <= 0 && NetworkRequest.Image.GetRequestCount() <= 0) {
							NetworkRequest.Image.Request(NetworkRequest.SCHEME.NONE, NetworkRequest.METHOD.GET, NetworkRequest.RESULT.IMAGE, request.m_Url, null, false, RequestSaveCacheCallback, request, "TexMan2", NetworkRequest.APITYPE.IMAGE, request.m_TexGroupName);
							request.m_State = STATE.REQUESTED;
						}
					}
					else
					{
						// Already on file, so nothing to fetch; removal waits until after the
						// loop.
						m_RemoveUniqueIds.Add( request.m_UniqueId );
					}
				}
				continue;
			}
			
			if( request.m_State == STATE.JOB_LOAD_CACHE )
			{
				LoadFromCache_next(request.m_UniqueId);
				// The continue skips the break check below, so the loop stops at the end of the
				// next request that reaches it.
				wait = true;	// 一時中断
				continue;
			}
			
			// A destroyed Unity object compares equal to null, so requests whose UI is gone are
			// left alone.
			if( request.m_Transform == null	)
			{
				continue;
			}
			
			bool isInside = Util.IsInsideScreenRect(screenRect, request.m_Transform);
			if( request.m_Inside )//表示範囲内
			{
				if( !isInside && request.m_State == STATE.LOADED && !request.m_AlwaysVisible)
				{
					Unload(request.m_UniqueId, false);
				}
			}
			else
			{	//表示範囲外
				    if (isInside || request.m_AlwaysVisible) {
				        if (request.m_State == STATE.WAIT || request.m_State == STATE.UNLOADED) {
				            // Without a file, or with caching off, the image is fetched over the
				            // network instead.
				            if (FileCacheUtil.IsExist(request.m_Url, request.m_MagazineId, request.m_EpisodeId) && request.m_UseCache) {
				                LoadFromCache(request.m_UniqueId);
				                m_CacheHit++;
				                // Each cache read counts against the time budget. Once it is
				                // spent, the loop ends after this request.
				                if (Time.realtimeSinceStartup - sTime > deltaTime)
				                {
				                    wait = true;
				                }
				            } else {
				                NetworkRequest.Image.Request(NetworkRequest.SCHEME.NONE, NetworkRequest.METHOD.GET, NetworkRequest.RESULT.IMAGE, request.m_Url, null, false, RequestCallback, request.m_UniqueId, "TexMan", NetworkRequest.APITYPE.IMAGE, request.m_TexGroupName);
				                request.m_State = STATE.REQUESTED;
				            }
				        }
				    }
			}
			// Remembered so the next Update can detect the edge between outside and inside.
			request.m_Inside = isInside;

			if (wait)
			{
				break;
			}
		}

		if (m_RemoveUniqueIds.Count > 0)
		{
			foreach( ulong no in m_RemoveUniqueIds )
			{
				m_Requests.Remove( no );
			}
			m_RemoveUniqueIds = new List<ulong>();
		}
	}

	private static bool RequestCallback(bool _Success, NetworkRequest.RequestDesc _Desc, string _DebugString)
	{
		if (m_DebugError)
		{
			// Random.Range with int bounds yields 0 to 99, so 20 of every 100 results are turned
			// into failures.
			if ( Random.Range(0, 100) < 20 )
			{
				_Success = false;
			}
		}
		if( !_Success)
		{
			return false;
		}
		
		// The id is looked up again because the request may have been removed or its UI destroyed
		// while the download ran.
		ulong	uniqueId = (ulong)_Desc.m_UserData;
		Request	request = null;
		if( IsAlive(ref request, uniqueId) == false )
		{
			// IsAlive fills the request before testing its transform and image, so a request with
			// a destroyed UI still has its bytes saved.
			if( request != null )
			{
				FileCacheUtil.Save( _Desc.m_Url, _Desc.m_WWW.bytes, request.m_MagazineId, request.m_EpisodeId );
			}
			return true;
		}
		request.m_Texture2D = _Desc.m_WWW.textureNonReadable;
		request.m_RawImage.texture = request.m_Texture2D;
		request.m_RawImage.color = new Color (1.0f, 1.0f, 1.0f, 1.0f);
		// A zero size means use the texture's own pixel size.
		if (request.m_Size == Vector2.zero) {
			request.m_RawImage.SetNativeSize ();
		} else {
			request.m_Transform.GetComponent<RectTransform>().sizeDelta=request.m_Size;
		}
		request.m_State = STATE.LOADED;

		FileCacheUtil.Save( _Desc.m_Url, _Desc.m_WWW.bytes , request.m_MagazineId, request.m_EpisodeId );

		return true;
	}

	private static bool RequestSaveCacheCallback(bool _Success, NetworkRequest.RequestDesc _Desc, string _DebugString)
	{
		if (m_DebugError)
		{
			if ( Random.Range(0, 100) < 20 )
			{
				_Success = false;
			}
		}
		if( !_Success)
		{
			return false;
		}
		
		// This path passes the Request object itself as user data, not its id.
		Request	request = (Request)_Desc.m_UserData;
		request.m_State = STATE.LOADED;

		FileCacheUtil.Save( _Desc.m_Url, _Desc.m_WWW.bytes , request.m_MagazineId, request.m_EpisodeId );

		// Once the file is saved the request is finished and dropped.
		m_Requests.Remove (request.m_UniqueId);

		return true;
	}

	public static void LoadFromCache(ulong _UniqueId)
	{
		Request request = null;
		if( IsAlive(ref request, _UniqueId) == false )
		{
			return;
		}

		FileCacheUtil.Load (request.m_Url, ref request.m_DataBytes , request.m_MagazineId, request.m_EpisodeId);

		// Decoding is left to LoadFromCache_next on a later Update, so the file read and the
		// texture decode fall on different frames.
		request.m_State = STATE.JOB_LOAD_CACHE;
	}
	
	public static void LoadFromCache_next(ulong _UniqueId)
	{
		Request request = null;
		if( IsAlive(ref request, _UniqueId) == false)
		{
			request.m_State = STATE.WAIT;
			return;
		}
		if( request.m_DataBytes == null )
		{
			// No bytes yet, so the file is read again and decoding is tried on a later Update.
			LoadFromCache(_UniqueId);
			return;
		}

		// LoadImage replaces the 0x0 size with the image's own size.
		request.m_Texture2D = new Texture2D(0, 0, TextureFormat.ARGB32, false);
		request.m_Texture2D.LoadImage (request.m_DataBytes);
		request.m_RawImage.GetComponent<UnityEngine.UI.RawImage>().texture = request.m_Texture2D;
		request.m_RawImage.color = new Color (1.0f, 1.0f, 1.0f, 1.0f);
		if (request.m_Size == Vector2.zero) {
			request.m_RawImage.SetNativeSize ();
		} else {
			request.m_Transform.GetComponent<RectTransform>().sizeDelta=request.m_Size;
		}
		request.m_DataBytes = null;
		request.m_State = STATE.LOADED;
	}

	/// <summary>
	/// True only when the id is registered and both its transform and RawImage still exist. The
	/// request is returned even when the answer is false.
	/// </summary>
	private static bool IsAlive( ref Request _Request, ulong _UniqueId)
	{
		if (!m_Requests.ContainsKey(_UniqueId))
		{
			return false;
		}

		_Request = m_Requests[_UniqueId];

		if( _Request.m_Transform == null )
		{
			// 破棄済み異常
			return false;
		}
		if( _Request.m_RawImage == null )
		{
			// 破棄済み異常
			return false;
		}
		return true;
	}
	private static float GetCacheHitRate()
	{

		float f = (float)m_CacheHit;
		// m_UniqueId is the next Load id, so after 5 Load calls and 3 cache hits the rate is 3 / 6
		// = 0.5.
		f /= (float)m_UniqueId;
		
		return f;
	}


	public static bool CheckLoaded(ulong _UniqueId)
	{
		// The dictionary indexer throws KeyNotFoundException for an id that was never registered
		// or has been removed.
		return (m_Requests[_UniqueId].m_State == STATE.LOADED);
	}
	private class UniqueIdComparer : IComparer<ulong>
	{
		public int Compare(ulong x, ulong y)
		{
	
			ulong l = x, r = y;
			// Reversing only when both ids are above the offset orders cache-only ids newest
			// first, so Compare(100000002, 100000001) returns -1 while Compare(2, 1) returns 1.
			if (x > m_CacheAddNo && y > m_CacheAddNo)
			{
				l = y;
				r = x;
			}
			if (l > r)
			{
				return 1;
			}
			if (l < r)
			{
				return -1;
			}
			return 0;

		}
	}

}
