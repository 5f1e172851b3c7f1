using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;
using LitJson;

//Legitimate purchase confirmation complete: Completion processing including duplicate purchase confirmation/connection reset recovery
public class IAPManager : MonoBehaviour, IStoreListener
{
	//================================================================================
	//Constants
	//================================================================================
#region Constants
#pragma warning disable 0219 // variable assigned but not used.
	private const string TAG = "IAPMan";//Class identification name
	private const string TAGd = "IAPMan - ";
#pragma warning restore 0219 // variable assigned but not used.
#endregion//Constants

	//================================================================================
	//Variables
	//================================================================================
#region Variables
	private IStoreController mStoreController;
	private IExtensionProvider mStoreExtensionProvider;
	
	/// <summary>
	/// Specify purchase method 
	/// </summary>
	private bool isUsePrime31 = false;
	
	//In-game products to grant
	private List<Product> pendingProducts = new List<Product>();

	//In-game formula data cache
	public List<PointConnection.Asset> pointAsset = new List<PointConnection.Asset>();
	public List<SubscriptionConnection.Asset> subscriptionAsset = new List<SubscriptionConnection.Asset>();

	private static IAPManager instance_;
	
	// (not to be visible) initialize result
	[ShowOnlyAttribute]
	public InitResult initResult;

	// (not to be visible) Process running status
	[ShowOnlyAttribute]
	public bool isActive = false;

	// (not to be visible) Error notification
	[ShowOnlyAttribute]
	public bool isError = false;

	[ShowOnlyAttribute]
	public string statErrorMess = string.Empty;

	// (not to be visible) Notification of success or failure of settlement
	[ShowOnlyAttribute]
	public BuyResult buyResult;


	// Settlement notification
	public enum BuyResult{PROCESSING, SUCCESS, FAILURE, CANCEL, INIT_FAILED};

	// Initialization result
	public enum InitResult{READY, PROCESSING, END};

	//Billing possibility flag
	[ShowOnlyAttribute]
	private bool canBuy;

	//Initialization failure type
	private int initFailedType;

	private IapStat iapStat;
	/// <summary>
	/// BUSY is set before each store call, and the store callbacks move it to DONE or ERROR. The
	/// WaitWhile loops only end when one of them fires.
	/// </summary>
	private enum IapStat{BUSY, DONE, ERROR};
#endregion//Variables
	//================================================================================
	//Properties
	//================================================================================
#region Properties
	//Instance acquisition
	public static IAPManager instance{
		get{
			// Resolved lazily from the component on the root object named "System", and null when
			// that object or component is absent. Awake overwrites it with whichever instance
			// wakes last.
			if(instance_ == null){
				//Find from existing objects
				GameObject system = GameObject.Find("/System");
				if(system != null){
					instance_ = system.GetComponent<IAPManager>();
				}
			}
			return instance_;
		}
	}
#endregion//Properties

#region IapStatAbout
    private void initIapStat(){
		iapStat = IapStat.BUSY;
	}
	private bool isIapStatWait(){
		return iapStat == IapStat.BUSY;
	}
	private bool isIapStatDone(){
		return iapStat == IapStat.DONE;
	}
	private bool isIapStatError(){
		return iapStat == IapStat.ERROR;
	}
	private void doneIapStat(){
		iapStat = IapStat.DONE;
		statErrorMess = string.Empty;
	}
	private void errorIapStat(string e=""){
		iapStat = IapStat.ERROR;
		statErrorMess = e;
	}
#endregion


#region SystemControl

	//================================================================================
	//System control
	//================================================================================
	// Processing at the timing when a Monobehaviourd object is activated (before Start)
	void Awake () {
		instance_ = this;

		isUsePrime31 = false;
		
		if(!isUsePrime31) {
			pendingProducts.Clear();
		}
	}

	// Processing at the timing when the Monobehaviourd object is deleted (after OnDisable)
	void OnDestroy () {
		instance_ = null;
	}

	// Processing to be performed when the MonoBehaviorud object becomes enabled
	void OnEnable() {
		jobInit();

		// Only OnInitialized sets canBuy back to true, so after a disable/enable cycle purchases
		// are refused until the store initializes again.
		canBuy = false;
	}

	// Processing at the timing when MonoBehaviorud object becomes disabled (before OnDestroy)
	void OnDisable () {
		canBuy = false;

		jobEnd();
	}

#region JobControl

	void jobInit() {
		isActive = false;
		isError = false;
	}
	
	void jobStart() {
		isActive = true;
		isError = false;
	}
	
	void jobEnd() {
		isActive = false;
		isError = false;
	}
	
	void jobError() {
		isActive = false;
		// isError stays set until the next jobStart, jobEnd or jobInit, so callers can still read
		// it after isActive drops.
		isError = true;//引き続きエラー
	}
#endregion//JobControl
#endregion//SystemControl

#region Initialize
	//================================================================================
	//Initialization
	//================================================================================
	//Not started if already executed

	public void CheckInitSystem() {
		// Only the first call runs. PROCESSING and END both return, so initialization never
		// overlaps or repeats.
		if (instance.initResult != InitResult.READY) {
			return;
		}
		StartCoroutine(InitSystem());
	}

	// Initialization including cache + settlement preparation etc
	IEnumerator InitSystem() {
		instance.initResult = InitResult.PROCESSING;

		Initialize();
		// Initialize has already set isActive, so this waits for store setup but gives up after 60
		// seconds of accumulated frame time. FirstRestore then runs even if setup is still
		// pending.
		float timeout = 0.0f;
		while (instance.isActive) {
			timeout += Time.deltaTime;

			if (timeout > 60.0f) {
				break;
			}

			yield return null;
		}

		instance.FirstRestore();
		// There is no timeout here, so initResult reaches END only after the restore job finishes.
		while (instance.isActive) {
			yield return null;
		}

		instance.initResult = InitResult.END;

		GameObject boot_scene = GameObject.Find("Boot");
		// The boot scene is unloaded only once initialization and the first restore are done.
		if (boot_scene != null) {
			UnityEngine.SceneManagement.SceneManager.UnloadScene("Boot");
			
		}

		yield break;
	}
	
	
	/// <summary>
	/// Start settlement initialization processing
	/// </summary>
	private void Initialize(){
		jobStart();

		StartCoroutine(Initializing());
	}
	
	/// <summary>
	/// Initial processing of settlement test system
	/// </summary>
	IEnumerator Initializing(){
		//PointConnection & SubscriptionConnection async import.
		using (PointConnection con = new PointConnection()){
		using (SubscriptionConnection con2 = new SubscriptionConnection()){
			// Both requests run in parallel. A failed request just contributes no products, and
			// the store is still initialized with whatever was cached.
			while(con.keepWaiting || con2.keepWaiting){ yield return null; }
			
			if(con.IsError() == false && con.res != null){
				//Required Minimum Information Cache (Point)
				{
					int maxI = con.res.Assets.Count;
					for(int i = 0; i < maxI; i++){
						// Only id, Point, ProductId and Tier.Jpy are copied; other fields of the
						// cached entries keep their defaults.
						PointConnection.Asset obj = con.res.Assets[i];
						PointConnection.Asset tmp = new PointConnection.Asset();

						tmp.id = obj.id;
						tmp.Point = obj.Point;
						tmp.ProductId = obj.ProductId;
						tmp.Tier = new PointConnection.Tier();
						tmp.Tier.Jpy = obj.Tier.Jpy;

						pointAsset.Add(tmp);
						tmp = null;
					}
				}
			}

			if(con2.IsError() == false && con2.res != null){
				//Required Minimum Information Cache (Subscription)
				{
					int maxI = con2.res.Assets.Count;
					for(int i = 0; i < maxI; i++){
						SubscriptionConnection.Asset obj = con2.res.Assets[i];
						SubscriptionConnection.Asset tmp = new SubscriptionConnection.Asset();

						tmp.Name = obj.Name;
						tmp.Term = obj.Term;
						tmp.ProductId = obj.ProductId;
						tmp.Tier = new SubscriptionConnection.Tier();
						tmp.Tier.Jpy = obj.Tier.Jpy;

						subscriptionAsset.Add(tmp);
						tmp = null;
					}
				}
			}
		}
		}
		
		//Unity default
		if(!isUsePrime31) {
			var module = StandardPurchasingModule.Instance ();
			var builder = ConfigurationBuilder.Instance (module);
			builder
				.Configure<IGooglePlayConfiguration>()
				.SetPublicKey(
					"YOUR_GOOGLE_PLAY_PUBLIC_KEY"
				);

			{
				int maxI = pointAsset.Count;
				for(int i = 0; i < maxI; i++) {
					// Point products are registered as consumables and subscriptions as
					// subscriptions. The ids must match the store's product ids.
					builder.AddProduct(pointAsset[i].ProductId, ProductType.Consumable);
                }
			}
			
			{
				int maxI = subscriptionAsset.Count;
				for(int i = 0; i < maxI; i++) {
					builder.AddProduct(subscriptionAsset[i].ProductId, ProductType.Subscription);
				}
			}

			// Set BUSY before Initialize, because the callback may report DONE or ERROR, and a
			// later reset would overwrite that result.
			initIapStat();

			UnityPurchasing.Initialize (this, builder);
			
			//Processing state wait
			yield return new WaitWhile(()=>isIapStatWait());
			
			//error
			if(isIapStatError()) {
				jobError();
				yield break;
			}
			jobEnd();
		}
		
		yield break;
	}
#endregion//Initialize

//================================================================================
//Settlement confirmation
//================================================================================
#region Buying
	///<summary>
	///Start processing of settlement execution
	///</summary>
	public void BuyProductID(string productId) {
		buyResult = BuyResult.PROCESSING;
		
		StartCoroutine(Buying(productId));
	}

	/// <summary>
	/// Processing of "settlement execution"
	/// </summary>
	/// [@theme purchase confirmed]
	IEnumerator Buying(string productId) {
		jobStart();

		//Execution notification
		if(canBuy == false){
			// initFailedType 0 means PurchasingUnavailable, but it is also the value when no
			// failure has been reported, so a store that never initialized reports INIT_FAILED.
			if(initFailedType == 0) {
				buyResult = BuyResult.INIT_FAILED;
			}
			else {
				buyResult = BuyResult.FAILURE;
			}
			
			jobEnd();
			yield break;
		}
		
		//Unity default
		if(!isUsePrime31) {
			//Processing preparation
			initIapStat();
			// Cleared so that only products ProcessPurchase adds during this purchase get
			// confirmed below.
			pendingProducts.Clear();

			try {
				if(mStoreController != null && mStoreExtensionProvider != null) {
					//ProductId is the highest priority
					Product product = mStoreController.products.WithID(productId);
					if(product != null && product.availableToPurchase == true) {
						mStoreController.InitiatePurchase(product);
					}
					else {
						//Settlement failure (incorrect product ID)
						buyResult = BuyResult.FAILURE;
						isError = true;
						//Do not exit from here. -> jobError();
					}
				}
				else {
					//Settlement failure (unfulfilled initialization conditions)
					buyResult = BuyResult.FAILURE;
					isError = true;
					//Do not exit from here. -> jobError();
				}
			} catch (Exception) {
				//Settlement failure (unfulfilled initialization conditions)
				buyResult = BuyResult.FAILURE;
				isError = true;
				//Do not exit from here. -> jobError();
			}

			//Continue processing if there is no error
			if(!isError) {
				//Wait for settlement to complete..........
				yield return new WaitWhile(()=>isIapStatWait());

				//Purchase waiting
				if(isIapStatDone()) {
					//Process billing details (will have a positive value if success is triggered)
					int maxI = pendingProducts.Count;
					for(int i = 0; i < maxI; i++) {
						//Simultaneous Process: Acceptance of Confirmed Purchase and Addition of In-Game Item
						//(waiting for the end of the processes)
						yield return StartCoroutine(ConfirmServerUnityIAP(pendingProducts[i]));
						// Products after a failed one are left unconfirmed. The store keeps them
						// pending, and FirstRestoring offers them again through their receipts.
						if(isError) {
							//When an error occurs at the acceptance of the purchase, it is checked at the next purchase acceptance
							break;
						}
					}
				}
			}
				
			// A store-side cancel or failure sets ERROR but not isError, so the job ends through
			// jobEnd and buyResult keeps CANCEL or FAILURE from OnPurchaseFailed.
			if(isError) {
				jobError();
				yield break;
			}
			jobEnd();
		}
	}
#endregion

#region Restoring
	/// <summary>
	/// Start restoring processing
	/// </summary> 
	public void Restore () {
		StartCoroutine(Restoring());
	}
	
	/// [@theme restore]
	/// Restoring processing
	IEnumerator Restoring() {
		// No store call is made; this only cycles the job flags.
		jobStart();
		
		//Execution notification
		if(canBuy == false){
			jobEnd();
			yield break;
		}
		
		jobEnd();
		yield break;
	}
#endregion

#region FirstRestoring
	/// <summary>
	/// Start of initial restoring processing
	/// </summary>
	public void FirstRestore () {
		StartCoroutine(FirstRestoring());
	}
	
	/// <summary>
	/// Initial Restore processing
	/// </summary>
	IEnumerator FirstRestoring() {
		jobStart();
		
		//Execution notification
		if(canBuy == false){
			// canBuy also guards mStoreController below, which is assigned only in OnInitialized.
			jobEnd();
			yield break;
		}

		//Unity default
		if(!isUsePrime31) {
			pendingProducts.Clear();
			
			//If there is a receipt, it is valid billing.
			foreach(var product in mStoreController.products.all) {
				if(product.hasReceipt) {
					pendingProducts.Add(product);
				}
			}

			int maxI = pendingProducts.Count;
			for (int i = 0; i < maxI; i++) {
				//Simultaneous Process: Acceptance of Confirmed Purchase and Addition of In-Game Item
				//(waiting for the end of the processes)
				yield return StartCoroutine (ConfirmServerUnityIAP(pendingProducts[i]));
				// The loop does not stop on error, but ConfirmServerUnityIAP skips its server call
				// while isError is set, so products after the first failure stay unconfirmed.
				if (isError) {
					//Acceptance is done at the next purchase acceptance
				}
			}
			pendingProducts.Clear();
			
			if (isError) {
				jobError();
				yield break;
			}
		}
		jobEnd();
		yield break;
	}
#endregion

#region ConfirmServerUnityIAP
	/// <summary>
	/// Processing for acceptance of purchase confirmation via Unity IAP
	/// 
	/// Simultaneous Process: Acceptance of Confirmed Purchase and Addition of In-Game Item
	/// </summary>
	/// <param name="purchasedProduct">Purchased product</param>
	/// [@theme purchase confirmed]
	IEnumerator ConfirmServerUnityIAP(Product purchasedProduct) {
		string productId = null;
		string purchase = null;
		string signature = null;
		try {
			// The receipt is read as a Google Play receipt: Payload is a JSON string holding json
			// and signature. Any other shape throws and sets isError.
			productId = purchasedProduct.definition.id;
			
			//GooglePlay... Store=GooglePlay, Purchase={"orderId":"...","packageName":"...","productId":"...","purchaseTime":0, "purchaseState":0, "developerPayload":"...", "purchaseToken":"..." }
			JsonData json = JsonMapper.ToObject(purchasedProduct.receipt);
			//Payload is json
			JsonData payload = JsonMapper.ToObject((string)json["Payload"]);
			// Purchase is json
			purchase = JsonMapper.ToObject((string)payload["json"]).ToJson();
			// Purchase signature
			signature = (string)payload["signature"];
		} catch (Exception) {
			isError = true;
			//Do not exit from here. -> jobError();
		}
		
		//Continue processing if there is no error
		if(!isError) {
			// isError is shared with the calling job, so an earlier failure in the same job skips
			// this server call.
			using(PaymentReceiptConnection con = new PaymentReceiptConnection(productId, purchase, signature)) {
				yield return con;

				if(con.IsError() == false) {
					//Process equivalent to the cancellation of the consumption of duplicate purchases (item addition has already been made)
					buyResult = BuyResult.SUCCESS;
					// The purchase is confirmed to the store only after the server accepted it. On
					// failure it stays pending and the store delivers it again later.
					mStoreController.ConfirmPendingPurchase(purchasedProduct);
				}
				else {
					//Cancel of items to be registered//no other processing will be of high priority
					buyResult = BuyResult.FAILURE;
					isError = true;
					//Do not exit from here. -> jobError();
				}
			}
		}

		yield break;
	}
#endregion

#region UnityIAPController

	/// <summary>
	/// Initialization complete event
	/// </summary>
	/// Connect to app store
	public void OnInitialized (IStoreController controller, IExtensionProvider extensions) {
		
		canBuy = true;
		
		mStoreController = controller;
		mStoreExtensionProvider = extensions;

		doneIapStat();
	}

	/// <summary>
	///Initialization failure event
	/// </summary>
	/// <param name="error">Cause of failure (initialization stage)</param>
	public void OnInitializeFailed (InitializationFailureReason error) {
		
		canBuy = false;
		
		switch(error) {
		case InitializationFailureReason.PurchasingUnavailable:
			// 0 lets Buying report INIT_FAILED, while 1 and 2 make it report FAILURE.
			initFailedType = 0;
			break;
		case InitializationFailureReason.NoProductsAvailable:
			initFailedType = 1;
			break;
		default:
			initFailedType = 2;
			break;
		}

		errorIapStat("INITIALIZE NG");
	}

	/// <summary>
	/// Payment processing completion event
	/// </summary>
	/// <param name="args">Arg.</param>
	public PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs args) {
		// Every call sets DONE, whichever wait is currently running.
		pendingProducts.Add(args.purchasedProduct);
		
		doneIapStat();
		// Pending keeps the transaction open in the store until ConfirmPendingPurchase is called
		// after the server accepts it.
		return PurchaseProcessingResult.Pending;
	}
	
	/// <summary>
	/// Failure in payment failure event (exit from payment screen)
	/// </summary>
	/// <param name="product">Purchased product</param>
	/// <param name="failureReason">Failure reason</param>
	public void OnPurchaseFailed (Product product, PurchaseFailureReason failureReason) {
		if (failureReason == PurchaseFailureReason.UserCancelled){
			buyResult = BuyResult.CANCEL;
			//Cancellation
		}else{
			buyResult = BuyResult.FAILURE;
			//Failure
		}

		// Ends the purchase wait without touching isError.
		errorIapStat("PURCHASE NG");
	}

#endregion
}
