using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using LitJson;

public partial class PointPayment : MonoBehaviour {

	private IEnumerator Setup(){
		//パネルを下から出す
		RectTransform rtrs = this.GetComponent<RectTransform>();
		float ydest = Constant.Static.RtrsCanvas.GetComponent<CanvasScaler>().referenceResolution.y + 100;
		rtrs.anchoredPosition = new Vector2(rtrs.anchoredPosition.x,-ydest);
		rtrs.DOAnchorPosY(0.0f, m_ChangeDuration).SetEase(Ease.InOutExpo);

		m_PointText      = transform.Find("PointText").GetComponent<Text>();
		m_PointImage     = transform.Find("PointImage").gameObject;
		m_CountPointText = transform.Find("CountPointText").gameObject;

		//前回の行を消す
		Transform  _Content = transform.Find("Container/ScrollView/Content");
		Transform  _Item    = _Content.Find("Item");
		_Item.gameObject.SetActive(false);
		for( int index = _Content.childCount - 1; index >= 0; --index ){
			Transform _Child = _Content.GetChild(index);
			if( _Child.name.StartsWith("Item_") ){
				Destroy(_Child.gameObject);
			}
		}
		m_ButtonList.Clear();
		m_PaymentDescs.Clear();

		//ボタン
		Button _CloseButton = transform.Find("CloseButton").GetComponent<Button>();
		m_ButtonList.Add(_CloseButton);
		_CloseButton.onClick.AddListener(Close);
		AddButtonEvent(transform.Find("TransactionButton").GetComponent<Button>(),200);
		AddButtonEvent(transform.Find("RuleButton").GetComponent<Button>(),300);

		ModalLoadingSign.Show( false, 102 );

		//課金の初期化待ち
		IAPManager.instance.CheckInitSystem();
		float _Timeout = 0.0f;
		while( IAPManager.instance.initResult != IAPManager.InitResult.END && _Timeout < SplashActivity.TIMEOUT_IAP ){
			_Timeout += Time.deltaTime;
			yield return null;
		}

		//キャンペーン(増量分)と所持ポイント
		Dictionary<string,int> _FreePoints = new Dictionary<string,int>();
		using(ApiConnectionBase api = new ApiConnectionBase("point/extra","GET",new Dictionary<string,string>(){{"namespace","com.magazinepocket"}},"PointPayment_Setup",ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP))
		using(AccountPointConnection con = new AccountPointConnection())
		{
			while( (api.keepWaiting || con.keepWaiting) && !NetworkRequest.m_IsNetworkError ){yield return null;}
			if( api.IsError() || con.IsError() || NetworkRequest.m_IsNetworkError ){
				ModalLoadingSign.Hide();
				yield break;
			}

			JsonData _Data = api.GetJsonData();
			JsonData _Sale = _Data["sale"];
			GaltaZa.m_IsCampaign = _Sale.GetInt("campaign",0);
			GaltaZa.SetCampaignDate( _Sale.GetString("start_time"),_Sale.GetString("finish_time"));
			NoahImageUrl = _Data.GetString("image_url");
			if( _Data.Contains("point_assets") ){
				JsonData _Assets = _Data["point_assets"];
				for( int index = 0; index < _Assets.Count; ++index ){
					_FreePoints[_Assets[index].GetString("product_id")] = _Assets[index].GetInt("extra_point",0);
				}
			}

			int _Point = con.res.point;
			transform.Find("PointImage/Text").GetComponent<Text>().text = Point.MaxLimit(_Point).ToString();
			Point.setPoint(_Point);
			SetPoint(_Point);
		}

		//商品の行
		float _Scale  = Util.isTablet() ? m_TabletScale : 1.0f;
		float _PosY   = 0.0f;
		List<PointConnection.Asset> _Assets2 = IAPManager.instance.pointAsset;
		for( int index = 0; index < _Assets2.Count; ++index ){
			PointConnection.Asset _Asset = _Assets2[index];
			PaymentDesc _PaymentDesc = new PaymentDesc(_Asset.ProductId,_Asset.Point,_Asset.Tier.Jpy,_FreePoints.TryGetValueEx(_Asset.ProductId,0));
			m_PaymentDescs.Add(_PaymentDesc);

			Transform _Row = PrefabUtil.Create(_Item,_Content,false);
			_Row.name = "Item_" + index;
			_Row.gameObject.SetActive(true);
			_Row.localScale = new Vector3(_Scale,_Scale,1.0f);
			_Row.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,_PosY);
			_Row.Find("Point").GetComponent<Text>().text = "{0}P".Formats(_PaymentDesc.SumPoint);
			_Row.Find("Price").GetComponent<Text>().text = "¥{0}".Formats(_PaymentDesc.TierJpy);
			AddButtonEvent(_Row.GetComponent<Button>(),index);
			_PosY -= m_Stride * _Scale;
		}
		NoahImagePosY = _PosY;
		RectTransform _ContentRtrs = _Content.GetComponent<RectTransform>();
		_ContentRtrs.sizeDelta = new Vector2(_ContentRtrs.sizeDelta.x,-_PosY + m_Stride * _Scale);

		ModalLoadingSign.Hide();

		//Noah
		StartCoroutine( OnNoah() );
	}
}
