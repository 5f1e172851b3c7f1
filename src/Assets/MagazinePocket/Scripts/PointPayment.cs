/*
 * Runs the point purchase popup. Open blocks screen changes, registers the back key and starts
 * setup. Close slides the panel off the bottom of the canvas and, once the tween ends, hides it
 * and runs the stored close callback. Button taps all lead to PushButton: ids 100, 200 and 300 are
 * fixed actions, and any other id picks a purchase option and asks for confirmation. A confirmed
 * purchase runs in BuyPoint, which rechecks the campaign with the server, waits for the store and
 * then refreshes the shown point total. While work is in progress, m_EnableUpdate and a running
 * tween on the panel both block input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using LitJson;
using CALLEVEL;
using NoahUnity;

public partial class PointPayment : MonoBehaviour {

	private const float m_Stride = 150.0f;
	private const float m_TabletScale = 1.35f;

	/// <summary>
	/// One purchase option. SumPoint is fixed at construction as paid plus free points, so 500 paid
	/// and 50 free gives 550, and SumPoint is the number shown in the confirmation dialog.
	/// </summary>
	public struct PaymentDesc {
		public string ProductId;
		public int    Point;
		public int	  FreePoint;
		public int	  SumPoint;
		public int    TierJpy;
		
		public PaymentDesc(string _ProductId, int _Point, int _TierJpy, int _FreePoint){
			this.ProductId = _ProductId;
			this.Point     = _Point;
			this.TierJpy   = _TierJpy;
			this.FreePoint = _FreePoint;
			this.SumPoint  = _Point + _FreePoint;
		}
	}		

	/// <summary>
	/// PushButton reads this list and IAPManager.instance.pointAsset with the same id, so entry i
	/// must describe the same product as pointAsset[i].
	/// </summary>
	private List<PaymentDesc> m_PaymentDescs = new List<PaymentDesc>();
	private Text            m_PointText;
	private GameObject      m_PointImage;
	private GameObject      m_CountPointText;
	/// <summary>
	/// Cleared while a store purchase is in flight. Open, Close and PushButton return at once while
	/// it is false.
	/// </summary>
	private bool            m_EnableUpdate = true;
	private float  		    m_ChangeDuration = 0.4f;
    private LinkManager.ExecActivityCallback m_CloseCallback = null; 
	/// <summary>
	/// Every button given a listener by AddButtonEvent, so commonClose can strip their listeners in
	/// one pass.
	/// </summary>
	private List<Button>    m_ButtonList = new List<Button>();	

	private string NoahImageUrl = string.Empty;
	/// <summary>
	/// Texture handle for the offer banner. It is reset to 0 after commonClose unloads it.
	/// </summary>
	private ulong  m_PGetImageHandle = 0;
	private float  NoahImagePosY;

	void Awake(){
	}
	
	public void Open(LinkManager.ExecActivityCallback _CloseCallback=null){
		if( !m_EnableUpdate ){return;}

		//POPUPを開いている間は画面遷移できなく
		LinkManager.disableActivityViewer();
		
		RectTransform rtrs = this.GetComponent<RectTransform>();
		if( DOTween.IsTweening(rtrs) ){return;}
		// The back key goes through commonClose(true) only, which releases listeners and the
		// banner texture but does not start the slide-out tween.
		LinkManager.instance.SetPushBackKeyCallback(
			delegate(){
				commonClose(true);
			}
		);

        // Stored so Close can call it after the slide-out finishes.
        m_CloseCallback = _CloseCallback;
		StartCoroutine( Setup() );
	}
	
	public void Close(){
		if( !m_EnableUpdate ){return;}
		RectTransform rtrs = this.GetComponent<RectTransform>();
		if( DOTween.IsTweening(rtrs) ){return;}
		
		// The target is one reference-resolution height plus 100 below the anchor. With a 1920
		// reference height the panel moves to y = -2020, fully below the canvas.
		float ydest = Constant.Static.RtrsCanvas.GetComponent<CanvasScaler>().referenceResolution.y + 100;
		rtrs.DOAnchorPosY(-ydest, m_ChangeDuration).SetEase(Ease.InOutExpo).OnComplete( delegate(){
			this.gameObject.SetActive( false );
            if (m_CloseCallback != null) {
                m_CloseCallback();
            }
            LinkManager.instance.SetActivityEnd( false, false );
		});
		// Runs right away, before the tween completes, so buttons stop responding during the
		// slide-out.
		commonClose(false);
	}

	private void commonClose(bool isBackkey=false) 
    {
		LinkManager.instance.ReloadPoint(true);
		LinkManager.enableActivityViewer();
		AllRemoveButtonEvent();

		TextureManager.Unload( m_PGetImageHandle,true);
		m_PGetImageHandle = 0;
	}

	/// <summary>
	/// Polls every half second until the offer service is connected and reports an offer. It then
	/// adds one banner button under the scroll content at NoahImagePosY, loads NoahImageUrl into
	/// it, wires it to id 100 and stops.
	/// </summary>
	private IEnumerator OnNoah()
	{
		while (true) 
		{
			if ( NoahUnity.Noah.Instance.IsConnecting() && NoahUnity.Noah.Instance.GetOfferFlag() ) 
			{
				Transform  _Content = transform.Find ("Container/ScrollView/Content");
				Transform _ItemTransform = PrefabUtil.Create ("prefab/PointPaymentPointGetButton2", _Content, false); 
        		_ItemTransform.GetComponent<RectTransform>().anchoredPosition = new Vector2 (0, NoahImagePosY);
        		_ItemTransform.name = "Item_PointGet";

        		// Any earlier banner texture is released before the handle is overwritten.
        		TextureManager.Unload( m_PGetImageHandle,true);
        		RawImage _RawImage = _ItemTransform.GetComponent<RawImage>();
        		m_PGetImageHandle = TextureManager.Load(ref _RawImage,NoahImageUrl,-1,-1);

        		AddButtonEvent(_ItemTransform.GetComponent<Button>(),100);
				yield break;
			}
			
			yield return new WaitForSeconds(0.5f);
		}
	}

	private void AddButtonEvent( Button _Button, int _Id ){
		m_ButtonList.Add( _Button );
		_Button.onClick.AddListener(()=>PushButton(_Id));
	}

	private void AllRemoveButtonEvent(){
		int max = m_ButtonList.Count;
		for( int index = 0; index < max; ++index ){
			m_ButtonList[index].onClick.RemoveAllListeners();
		}
	}
	
	public void PushButton( int _Id ){
		if( !m_EnableUpdate ){return;}
		RectTransform rtrs = this.GetComponent<RectTransform>();
		if( DOTween.IsTweening(rtrs) ){return;}

		// Ids 100, 200 and 300 are reserved for the offer wall, the transaction settings page and
		// the rule settings page. Any other id is used as an index into the purchase lists.
		if( _Id == 100 ){
			//Noah
			GAManager.instance.sendEvent("008_pointkonyu_Pget");
			if(NoahManager.instance != null) {
				NoahManager.instance.showOffer();
			}
		}else
		if( _Id == 200 ){
			LinkManager.instance.launchActivity("magazinepocket://setting/transaction",true);
		}else
		if( _Id == 300 ){
			LinkManager.instance.launchActivity("magazinepocket://setting/rule",true);
		}else
		{
			PaymentDesc _PaymentDesc = m_PaymentDescs[_Id];
			SystemDialog.DialogConfirm _Dialog = new SystemDialog.DialogConfirm();
			string freeText = _PaymentDesc.FreePoint > 0? " （内、無料{0}Pを含む）".Formats(_PaymentDesc.FreePoint) : string.Empty;
			string endTime = string.Empty;
			// The campaign end shown is one second before the stored finish time, so a finish at
			// midnight reads as 23:59 of the day before.
			if( GaltaZa.m_IsCampaign == 1 && !GaltaZa.m_CampaignFinishDate.IsNullOrEmpty() ){
				DateTime dt = Util.dateFromString(GaltaZa.m_CampaignFinishDate,"yyyy-MM-dd HH:mm:ss").Value;
				dt = dt.AddSeconds(-1);
				endTime = "\nキャンペーンは {0} まで".Formats(dt.ToString("M/d H:m"));
			}
			_Dialog.Text  = "App 内課金を確認\n{0}P{1}\n¥{2} で購入しますか？{3}".Formats(_PaymentDesc.SumPoint,freeText,_PaymentDesc.TierJpy,endTime);
			_Dialog.ActionYes = ()=>{
				// When Yes is pressed, the asset is looked up by the same id from the store's
				// list, not from the cached description.
				PointConnection.Asset _PointAsset = IAPManager.instance.pointAsset[_Id];;
				GAManager.instance.sendEvent("008_pointkonyu","point",_PointAsset.Point);
				StartCoroutine( BuyPoint(_PointAsset) );
				SystemDialog.Hide();
			};
			_Dialog.ActionNo = ()=>{SystemDialog.Hide();};
			SystemDialog.ShowDialogConfirm( _Dialog );
		}
	}
	
	
	/// <summary>
	/// Checks the campaign state before charging anything. Any API or network error ends the flow
	/// with only the loading sign hidden and no dialog.
	/// </summary>
	private IEnumerator BuyPoint( PointConnection.Asset _PointAsset ){
	
		ModalLoadingSign.Show( false, 102 );

		//有効かどうかチェック
		using(ApiConnectionBase api = new ApiConnectionBase("point/extra","GET",new Dictionary<string,string>(){{"namespace","com.magazinepocket"}},"PointPayment_BuyPoint",ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP))
		{
			while( api.keepWaiting && !NetworkRequest.m_IsNetworkError ){yield return null;}
			if( api.IsError() || NetworkRequest.m_IsNetworkError ){
				ModalLoadingSign.Hide();
				yield break;
			}
			
			JsonData _Data = api.GetJsonData();
			JsonData _Sale = _Data["sale"];
			int _IsCampaign = _Sale.GetInt("campaign",0);
			GaltaZa.SetCampaignDate( _Sale.GetString("start_time"),_Sale.GetString("finish_time"));
			// If the popup was opened during a campaign that the server now reports as off, the
			// purchase is refused and the user is asked to close and reload the page.
			if( GaltaZa.m_IsCampaign == 1 && _IsCampaign == 0 ){
				yield return null;yield return null;
				SystemDialog.ShowDialogOk( new SystemDialog.DialogOk(){Text = "キャンペーンは終了しました。\n購入ページを一度閉じ、\n再度読み込みしてください。",Order = 102} );
				ModalLoadingSign.Hide();
				yield break;
			}
		}
		
		// Blocks Open, Close and PushButton until the store finishes. Every exit after this point
		// sets it back to true.
		m_EnableUpdate = false;
		IAPManager.instance.BuyProductID(_PointAsset.ProductId);
		while (IAPManager.instance.isActive) {
			yield return null;
		}
		// An error flag forces FAILURE whatever buyResult holds. Results other than SUCCESS,
		// FAILURE and INIT_FAILED show no dialog.
		IAPManager.BuyResult result = IAPManager.BuyResult.FAILURE;
		if (!IAPManager.instance.isError) {
			result = IAPManager.instance.buyResult;
		}
		if (result == IAPManager.BuyResult.SUCCESS) {
			// On success the account balance is fetched fresh and pushed to the header label, the
			// shared Point store, this panel's label and the purchase analytics.
			using (AccountPointConnection con = new AccountPointConnection()) {
				yield return con;
				if (con.IsError()) {
					m_EnableUpdate = true;
					ModalLoadingSign.Hide();
					yield break;
				}
				
				int _Point = con.res.point;
				
				#region 表示処理
				// The header label shows the value capped by Point.MaxLimit, while SetPoint shows
				// the raw value.
				transform.Find("PointImage/Text").GetComponent<Text>().text = Point.MaxLimit(_Point).ToString();		
				Point.setPoint(_Point);
				SetPoint(_Point);
				FoxManager.sendPurchaseEvent(_PointAsset.ProductId, _PointAsset.ProductId, _PointAsset.Tier.Jpy);
				FoxManager.purchasePoint(_PointAsset.Tier.Jpy);
				LinkManager.instance.ReloadPoint(false);
				#endregion
			}
		}else if(result == IAPManager.BuyResult.FAILURE) {
			SystemDialog.ShowDialogOk( new SystemDialog.DialogOk(){Text = "購入処理中にエラーが発生しました\nアプリを再起動し再度お試しください",Order = 102} );	
		}else if(result == IAPManager.BuyResult.INIT_FAILED) {
			SystemDialog.ShowDialogOk( new SystemDialog.DialogOk(){Text = "購入処理中にエラーが発生しました\nGoogleアカウントの設定をご確認の上\nアプリを再起動し再度お試しください",Order = 102} );	
		}
		m_EnableUpdate = true;
		ModalLoadingSign.Hide();
	}
	
	/// <summary>
	/// Places the point icon 20 units to the right of the count label's x plus the new text's
	/// preferred width. For example, x 100 and a 60-wide number put the icon at 180.
	/// </summary>
	private void SetPoint( int _Point ){
		m_PointText.text = _Point.ToString();
		float x = m_CountPointText.GetComponent<RectTransform>().anchoredPosition.x + 20 + m_PointText.preferredWidth;
		m_PointImage.GetComponent<RectTransform>().anchoredPosition = new Vector2(x,m_PointImage.GetComponent<RectTransform>().anchoredPosition.y);
	}
}
