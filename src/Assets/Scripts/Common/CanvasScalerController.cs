/*
 * Keeps a CanvasScaler's reference resolution matched to the screen's aspect ratio and, on
 * tablets, manages auto-rotation. Awake stores the starting screen size and scale as a portrait
 * baseline. UpdateScreen scales the current pixel size so its width equals a fixed design width.
 * Once SetUpRotate and SetEnableRotate(true) have run, Update watches for the width/height
 * relation to flip, waits 0.1 s, rescales and reports the new size through the callback. Lock
 * requests arrive as strings in OnRotateScreenLock and are applied on the next Update.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class CanvasScalerController : MonoBehaviour
{
    Vector2 res;

    [SerializeField, ShowOnly]
    float sw;

    [SerializeField, ShowOnly]
    float sh;

    [SerializeField, ShowOnly]
    float scale;

    /// <summary>
    /// Design width divided by the starting pixel width; UpdateScreen reuses it when rotation ends.
    /// </summary>
    float PortraitScale;

    public bool isScreenLandscape = false;

    private ScreenRotateCallback OnScreenRotate;

    public bool CanRotate = false;

    private bool isSetUp = false;

    float PortraitScreenWidth;
    float PortraitScreenHeight;

    private IEnumerator RotateCoroutine;

    /// <summary>
    /// Static, so the lock state and locked direction are shared by every instance.
    /// </summary>
    private static ScreenOrientation rotateLockDir = ScreenOrientation.Portrait;
    private bool isRotateLockChange = false;
    private static bool isRotateLock = false;

    public delegate void ScreenRotateCallback(bool isLandScale, Vector2 size, float barSize);

    private void Awake()
    {
        PortraitScreenWidth = Screen.width;
        PortraitScreenHeight = Screen.height;

        res = GetConstantScreenSize();

        PortraitScale = res.x / PortraitScreenWidth;
        UpdateScreen();

        OnScreenRotate = null;
        RotateCoroutine = null;
    }

    private void Update()
    {
        if(!CanRotate) { return; }
        if (!WatchScreenRotate()) { return; }

        // Restarting the coroutine on each detected flip means only the last flip within 0.1 s
        // triggers a rescale.
        if (RotateCoroutine != null)
        {
            StopCoroutine(RotateCoroutine);
        }
        RotateCoroutine = executeRotate();
        StartCoroutine(RotateCoroutine);
    }

    IEnumerator executeRotate()
    {
        yield return new WaitForSeconds(0.1f);
        UpdateScreen(isScreenLandscape);
        Vector3 size = GetScreenSize(isScreenLandscape);
        OnScreenRotate(isScreenLandscape, new Vector2(size.x, size.y), size.z);
        RotateCoroutine = null;
    }

    /// <summary>
    /// Expects "&lt;letter&gt;,&lt;flag&gt;". Flag "0" with letter "l" or "p" locks rotation to the
    /// current orientation, and both letters act the same. Flag "1" unlocks whatever the letter is,
    /// and anything else is ignored. The direction and the pending change are recorded only while
    /// CanRotate is true.
    /// </summary>
    public void OnRotateScreenLock(string result)
    {
        if(result == null) { return; }
        if(result.IsNullOrEmpty()) { return; }// = "" or string.Empty
        string[] resultArray = result.Split(',');
        if(resultArray.Length != 2) { return; }

        switch (resultArray[1])
        {
            case "0":
                if(resultArray[0] == "l")
                {
                    isRotateLock = true;
                    if (CanRotate)
                    {
                        isRotateLockChange = true;
                        rotateLockDir = Screen.orientation;
                    }
                }
                else if(resultArray[0] == "p")
                {
                    isRotateLock = true;
                    if (CanRotate)
                    {
                        isRotateLockChange = true;
                        rotateLockDir = Screen.orientation;
                    }
                }
                break;
            case "1":
                isRotateLock = false;
                if (CanRotate)
                {
                    isRotateLockChange = true;
                }
                break;
        }
    }

    /// <summary>
    /// Only when Util.isTablet() is true is the callback registered; otherwise isSetUp stays false
    /// and SetEnableRotate and SetInitOrientation do nothing. The pending change makes the next
    /// Update apply the autorotate flags.
    /// </summary>
    public void SetUpRotate(ScreenRotateCallback callback)
    {
        if(!Util.isTablet()) { return; }
        OnScreenRotate = callback;
        isSetUp = true;
		isRotateLockChange = true;
    }

    public void SetEnableRotate(bool _CanRotate)
    {
        if(!isSetUp) { return; }
        CanRotate = _CanRotate;
        // While locked, only CanRotate changes and the autorotate flags stay as the lock set them.
        if(!isRotateLock)
        {
            Screen.autorotateToPortrait = _CanRotate;
            Screen.autorotateToPortraitUpsideDown = _CanRotate;
            Screen.autorotateToLandscapeLeft = _CanRotate;
            Screen.autorotateToLandscapeRight = _CanRotate;
            if(_CanRotate)
            {
                Screen.orientation = ScreenOrientation.AutoRotation;
            }
        }
    }

    public void SetInitOrientation()
    {
        if(!isSetUp) { return; }
        if (!isRotateLock)
        {
            // A landscape or upside-down reading sets that orientation before AutoRotation; other
            // readings go straight to AutoRotation.
            switch (Input.deviceOrientation)
            {
                case DeviceOrientation.LandscapeRight:
                    Screen.orientation = ScreenOrientation.LandscapeRight;
                    break;
                case DeviceOrientation.LandscapeLeft:
                    Screen.orientation = ScreenOrientation.LandscapeLeft;
                    break;
                case DeviceOrientation.PortraitUpsideDown:
                    Screen.orientation = ScreenOrientation.PortraitUpsideDown;
                    break;
            }
            Screen.orientation = ScreenOrientation.AutoRotation;
        }
        else
        {
            Screen.orientation = rotateLockDir;
        }
    }

    public void EndScreenRotate()
    {
        // Rescales with the baseline saved in Awake before forcing portrait.
        if (Screen.orientation != ScreenOrientation.Portrait)
        {
            UpdateScreen(false, true);
            Screen.orientation = ScreenOrientation.Portrait;
        }
        SetEnableRotate(false);
    }

    /// <summary>
    /// Applies any pending lock change, then returns true only when the screen's shape no longer
    /// matches isScreenLandscape, flipping that field. A square screen never counts as a flip.
    /// </summary>
    private bool WatchScreenRotate()
    {
        bool isRotateScreen = false;

        if(isRotateLockChange == true)
        {
            isRotateLockChange = false;
            bool rotatable = !isRotateLock;
            Screen.autorotateToPortrait = rotatable;
            Screen.autorotateToPortraitUpsideDown = rotatable;
            Screen.autorotateToLandscapeLeft = rotatable;
            Screen.autorotateToLandscapeRight = rotatable;
            if(isRotateLock)
            {
                Screen.orientation = rotateLockDir;
            }
            else
            {
                Screen.orientation = ScreenOrientation.AutoRotation;
            }
        }

        if (isScreenLandscape)
        {
            if (Screen.width < Screen.height)
            {
                isRotateScreen = true;
                isScreenLandscape = false;
            }
        }
        else
        {
            if (Screen.width > Screen.height)
            {
                isRotateScreen = true;
                isScreenLandscape = true;
            }
        }

        return isRotateScreen;
    }

    /// <summary>
    /// Multiplies the pixel size by design width over pixel width, so the width becomes the design
    /// width and the height keeps the aspect. For example, 750x1334 in portrait gives scale
    /// 1080/750 = 1.44 and a reference of (1080, 1920.96). With isEnd, the baseline from Awake
    /// replaces the current screen values.
    /// </summary>
    public void UpdateScreen(bool isLandScape = false, bool isEnd = false)
    {
        res = GetConstantScreenSize(isLandScape);
        sw = Screen.width;
        sh = Screen.height;
        scale = res.x / sw;

        // 画面回転に戻る時
        if (isEnd)
        {
            sw = PortraitScreenWidth;
            sh = PortraitScreenHeight;
            scale = PortraitScale;
        }

        sw *= scale;
        sh *= scale;
        res.x = sw;
        res.y = sh;

        gameObject.GetComponent<CanvasScaler>().referenceResolution = res;
        Canvas.ForceUpdateCanvases();
    }

    private Vector2 GetConstantScreenSize(bool isLandScape = false)
    {
        // The Util.isTablet() branch uses a larger design size; each pair is swapped for
        // landscape.
        Vector2 newSize;

        if (Util.isTablet()) // iPad
        {
            if (!isLandScape) {
                newSize = new Vector2(2592, 4608);
            } else {
                newSize = new Vector2(4608, 2592);
            }
        } else {
            if (!isLandScape) {
                newSize = new Vector2(1080, 1920);
            } else {
                newSize = new Vector2(1920, 1080);
            }
        }

        return newSize;
    }

    /** 返される情報はスマホ縦向きの場合の情報に合わせる。
     * ipad(横) -> スマホ(縦) 等の画面回転に対応
     * 
     * yはUIParentなど親が変わっても大丈夫なようにローカル位置を返す
     * 
     * x, y, z = 画面の横幅、上端Y座標、上端の厚さ
     */
    public Vector3 GetScreenSize(bool isLandScape = false) {
        // With a RtrsCanvasTop height of 120, y is -120 and the result is (sw, sh + 120, -120); sw
        // and sh are the values left by the last UpdateScreen.
        float y = Constant.Static.RtrsCanvasTop.sizeDelta.y * -1;
        Vector3 scaleSize = new Vector3(sw, sh - y, y);
        return scaleSize;
    }
}
