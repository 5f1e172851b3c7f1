/*
 * Every frame, unless the system dialog is showing, Escape passes m_ButtonId to the Settings
 * object's PushButton, acting as a press of this button.
 */
using UnityEngine;

/*
 * 設定の閉じるボタンを制御するクラス
 */
public class SettingsCloseButton : MonoBehaviour
{
	public int m_ButtonId;		// SettingsClassで判別しているボタンID

	void Awake()
	{
	}

	void Update()
	{
		// 警告ダイアログが画面にある場合は何もしない
		var _SystemDialog = GameObject.Find( "Main Camera/Canvas/Top/SystemDialog" );
		if ( _SystemDialog != null && _SystemDialog.activeSelf ) { return; }
		
		if( Input.GetKeyDown(KeyCode.Escape) ) { 
			// 設定が見えていたら、Escキーを押されたら閉じる
			GameObject.Find( "Settings" ).GetComponent<Settings> ().PushButton( m_ButtonId );
		}
	}
}
