using UnityEngine;
using System.Collections;

/// <summary>
/// スプラッシュ画面（バージョン確認）.
/// </summary>
public partial class SplashActivity : MonoBehaviour {

	/// <summary>バージョン確認の結果：最新</summary>
	private const int		VERSION_TYPE_LATEST		= 0;

	/// <summary>バージョン確認の結果：アップデート推奨（起動は続ける）</summary>
	private const int		VERSION_TYPE_RECOMMEND	= 1;

	/// <summary>
	/// バージョン確認.
	/// </summary>
	private IEnumerator confirmVersion() {
		using( TimeLog tl = new TimeLog( "Splash.confirmVersion" ) ) {
			int		type	= VERSION_TYPE_LATEST;
			string	url		= string.Empty;

			NetworkRequest.Api.SetTimeoutSeconds( 30f );
			using( VersionConnection con = new VersionConnection() ) {
				yield return con;

				// エラー
				if( con.IsError() == true || con.res == null ) {
					ExecCoroutine( "error", errorDialog( CONNECT_TAG.ERROR_CONFIRM_VERSION ) );
					yield break;
				}

				type	= con.res.type;
				url		= con.res.url;
			}

			// アップデートを案内する（推奨なら一度だけ、それ以外は起動させない）
			while( type != VERSION_TYPE_LATEST ) {
				bool isDialogEnd = false;
				bool isDialogUpdate = false;
				if( type == VERSION_TYPE_RECOMMEND ) {
					SystemDialog.ShowDialogConfirm( new SystemDialog.DialogConfirm(){
						Text = "新しいバージョンがあります。\n\nアップデートしますか？",
						ActionNo = delegate() {
							SystemDialog.HideWithCallback( delegate() {
								isDialogEnd = true;
							}, true );
						},
						ActionYes = delegate() {
							SystemDialog.HideWithCallback( delegate() {
								isDialogEnd = true;
								isDialogUpdate = true;
							}, true );
						},
					} );
				} else {
					SystemDialog.ShowDialogOk( new SystemDialog.DialogOk(){
						Text = "新しいバージョンがあります。\n\nアップデートしてください。",
						Action = delegate() {
							SystemDialog.HideWithCallback( delegate() {
								isDialogEnd = true;
								isDialogUpdate = true;
							}, true );
						},
					}, 256 );
				}

				yield return new WaitWhile( () => {return (isDialogEnd == false);} );

				if( isDialogUpdate ) {
					Application.OpenURL( url );
				}
				if( type == VERSION_TYPE_RECOMMEND ) {
					break;
				}
			}

			ExecCoroutine( "requestGCMID", requestGCMID() );
		}
	}
}
