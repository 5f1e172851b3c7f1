/*
 * Sends a brightness analytics event on slider use: a press sends it at once when Init passed
 * true, otherwise the press arms the static flag so the next OnMove sends it once.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/*
 *  設定画面：ゲームの明るさスライダー
 */
public class SettingBrightSlider : MonoBehaviour, IPointerDownHandler {

    //SEの設定が適応されているか
    private bool sw = false;

    //クリック状態のフラグ
    private static int stat = -1;

    /*
     *   SEのアクティブ状態を引数に取る
     */
    public void Init(bool sw) {
        this.sw = sw;
    }

    public void OnPointerDown(PointerEventData e) {
        if (sw == true) {
            //タップ
            stat = 1;
            setCallevel();
        } else {
            stat = 0;
        }
    }

    public void OnMove() {
        // Both -1 (no press yet) and 1 (already sent) make moves do nothing.
        if (stat == 0) {
            //リリースせずにFlickで移動
            stat = 1;
            setCallevel();
        }
    }

    /*
     * LTV分析にイベントを送る
     */
    private void setCallevel() {
        CALLEVEL.GAManager.instance.sendEvent("009_set_teiki_akarusa");
    }
}
