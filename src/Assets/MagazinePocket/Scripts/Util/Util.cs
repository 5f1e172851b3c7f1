/*
 * Static helpers for an Android build. Most methods reach Java through AndroidJavaClass and
 * AndroidJavaObject, usually going from UnityPlayer.currentActivity to the application context and
 * on to package, resource, display or file APIs, with each proxy released by using. The pure C#
 * helpers cover hex hashing, Unix-time and date-string conversion, recursive collection of child
 * objects, and point and rectangle tests for UI layout. Brightness is saved through UserManager
 * and also pushed to a Java helper class, and reads come back from UserManager through a limit.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public class Util {

    /// <summary>
    /// Unix epoch in UTC. fromUTC adds seconds to it and toUTC subtracts it.
    /// </summary>
    public static readonly DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    /**
     * Returns MD5 of the given text.
     * @param text A string.
     * @return MD5.
     */
    public static string md5(string text) {
        // Convert the input string to a byte array and compute the hash.
        byte[] data = Encoding.UTF8.GetBytes(text);
        // BitConverter yields text like "AB-01-..."; lowercasing and removing dashes gives the 32
        // hex characters of the 16-byte MD5 digest.
        MD5 md5Hasher = MD5.Create();
        byte[] hashData = md5Hasher.ComputeHash(data);

        // Clear the MD5 stream.
        md5Hasher.Clear();

        // Convert byte array to string.
        string hash = BitConverter.ToString(hashData).ToLower().Replace("-", System.String.Empty);
        
        // Return the hexadecimal string.
        return hash;
    }

    /**
     * Returns SHA256 of the given text.
     * @param text A string.
     * @return SHA256.
     */
    public static string sha256(string text) {
        // Convert the input string to a byte array and compute the hash.
        byte[] data = Encoding.UTF8.GetBytes(text);
        // The same hex conversion as md5, giving 64 characters for the 32-byte SHA-256 digest.
        SHA256 sha256Hasher = SHA256.Create();
        byte[] hashData = sha256Hasher.ComputeHash(data);

        // Clear the SHA256 stream.
        sha256Hasher.Clear();

        // Convert btye array to string.
        string hash = BitConverter.ToString(hashData).ToLower().Replace("-", String.Empty);

        // Return the hexadecimal string.
        return hash;
    }
    
    /**
     * Returns the version name.
     * @return Version name.
     */
    public static string getVersionName() {

        // This literal is replaced by PackageManager.GET_META_DATA, read from Java just below,
        // before it is used.
        int flagsGetMetaData = 0x00000080;
        using (AndroidJavaClass classPackageManager = new AndroidJavaClass("android.content.pm.PackageManager")) {
            flagsGetMetaData = classPackageManager.GetStatic<int>("GET_META_DATA");
        }
        string versionName = string.Empty;

        using (AndroidJavaClass classUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
            using (AndroidJavaObject classActivity = classUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
                using (AndroidJavaObject classContext = classActivity.Call<AndroidJavaObject>("getApplicationContext")) {
                    using (AndroidJavaObject classPackageManager = classContext.Call<AndroidJavaObject>("getPackageManager")) {
                        // getPackageInfo takes the app's own package name and the flags;
                        // versionName is read as a field of the returned PackageInfo.
                        using (AndroidJavaObject classPackageInfo = classPackageManager.Call<AndroidJavaObject>("getPackageInfo", new object[2] { classContext.Call<string>("getPackageName"), flagsGetMetaData }))
                        {
                            versionName = classPackageInfo.Get<string>("versionName");
                        }
                    }
                }
            }
        }

        return versionName;
    }

    public static string getVersionCode() {

        int flagsGetMetaData = 0x00000080;
        using (AndroidJavaClass classPackageManager = new AndroidJavaClass("android.content.pm.PackageManager")) {
            flagsGetMetaData = classPackageManager.GetStatic<int>("GET_META_DATA");
        }
        // "0" is returned unchanged only if the nested calls finish without reading versionCode.
        // On success, the int field is converted to its decimal string.
        string versionCode = "0";

        using (AndroidJavaClass classUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
            using (AndroidJavaObject classActivity = classUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
                using (AndroidJavaObject classContext = classActivity.Call<AndroidJavaObject>("getApplicationContext")) {
                    using (AndroidJavaObject classPackageManager = classContext.Call<AndroidJavaObject>("getPackageManager")) {
                        using (AndroidJavaObject classPackageInfo = classPackageManager.Call<AndroidJavaObject>("getPackageInfo", new object[2] { classContext.Call<string>("getPackageName"), flagsGetMetaData }))
                        {
                            versionCode = classPackageInfo.Get<int>("versionCode").ToString();
                        }
                    }
                }
            }
        }

        return versionCode;
    }

    /**
     * Returns the device name.
     * @return Device name.
     */
    public static string getDeviceName() {
        string manufacturer = string.Empty;
        string model = string.Empty;
        using (AndroidJavaClass classBuild = new AndroidJavaClass("android.os.Build")) {
            manufacturer = classBuild.GetStatic<string>("MANUFACTURER");
            model = classBuild.GetStatic<string>("MODEL");
        }
        // Avoids repeating the manufacturer when the model already starts with it. With
        // manufacturer "abc", model "abc 5" gives "Abc 5" and model "Z5" gives "Abc Z5".
        // StartsWith is case-sensitive, so "ABC 5" with "abc" gives "Abc ABC 5".
        if (model.StartsWith(manufacturer)) {
            return capitalize(model);
        } else {
            return capitalize(manufacturer) + " " + model;
        }
    }

    /**
     * Returns the API level or release of system.
     * @return API level.
     */
    public static string getOSVersion(bool isApiLevel=false) {
        string osVersion = string.Empty;
        using (AndroidJavaClass classBuildVersion = new AndroidJavaClass("android.os.Build$VERSION")) {
            // false returns Build.VERSION.RELEASE as text; true returns SDK_INT converted to a
            // string.
            if (!isApiLevel) {
                osVersion = classBuildVersion.GetStatic<string>("RELEASE");
            } else {
                osVersion = classBuildVersion.GetStatic<int>("SDK_INT").ToString();
            }
        }
        return osVersion;
    }

    public static int getOSMajorVersion() {
        // Uses the text before the first dot, so "8.1.0" gives 8 and "9" gives 9. int.Parse throws
        // if that part is not numeric.
        string[] ver = getOSVersion(false).Split('.');
        return int.Parse(ver[0]);
    }

    public static float getOSVersionNumber() {
        return 0f;
    }


    /**
     * Returns the device locale.
     * @return Device locale.
     */
    public static string getLocale() {
        string locale = string.Empty;
        using (AndroidJavaClass classLocale = new AndroidJavaClass("java.util.Locale")) {
            // Uses java.util.Locale.getDefault().toString(), which has the form language_COUNTRY,
            // for example "ja_JP".
            using (AndroidJavaObject objLocale = classLocale.CallStatic<AndroidJavaObject>("getDefault")) {
                locale = objLocale.Call<string>("toString");
            }
        }
        return locale;
    }

    /**
     * Return the timezone of the device.
     * @return Timezone.
     */
    public static string getTimezone() {
        string timezone = string.Empty;
        using (AndroidJavaObject objTime = new AndroidJavaObject("android.text.format.Time")){
            timezone = objTime.CallStatic<string>("getCurrentTimezone");
        }
        return timezone;
    }

    /**
     * Returns random UUID.
     * @return UUID.
     */
    public static string randomUUID() {
        string uuid = string.Empty;
        using (AndroidJavaClass classUUID = new AndroidJavaClass("java.util.UUID")) {
            using (AndroidJavaObject objUUID = classUUID.CallStatic<AndroidJavaObject>("randomUUID")) {
                uuid = objUUID.Call<string>("toString");
                // Dashes are removed, leaving the 32 hex characters of the UUID.
                uuid = uuid.Replace("-", string.Empty);
            }
        }
        return uuid;
    }

    /**
     * Returns the flag if the device is tablet.
     * @return Flag whether the device is tablet.
     */
    public static bool isTablet() {
        int smallestScreenWidthDp = 0;
        using (AndroidJavaClass classActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
            using (AndroidJavaObject objActivity = classActivity.GetStatic<AndroidJavaObject>("currentActivity")) {
                using (AndroidJavaObject objContext = objActivity.Call<AndroidJavaObject>("getApplicationContext")){
                    using (AndroidJavaObject objResources = objContext.Call<AndroidJavaObject>("getResources")){
                        using (AndroidJavaObject objConfiguration = objResources.Call<AndroidJavaObject>("getConfiguration")) {
                            smallestScreenWidthDp = objConfiguration.Get<int>("smallestScreenWidthDp");
                        }
                    }
                }
            }
        }
        // Counts as a tablet when the smallest screen width is at least 600 dp; for example, 411
        // gives false and 600 gives true.
        return (smallestScreenWidthDp >= 600);
    }

    /**
     * Returns the scale of active devices.
     * @return Device scale.
     */
    public static float getScreenScale() {
        float screenScale = 1.0f;
        using (AndroidJavaClass classActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
            using (AndroidJavaObject objActivity = classActivity.GetStatic<AndroidJavaObject>("currentActivity")) {
                using (AndroidJavaObject objContext = objActivity.Call<AndroidJavaObject>("getApplicationContext")) {
                    using (AndroidJavaObject objResources = objContext.Call<AndroidJavaObject>("getResources")) {
                        using (AndroidJavaObject objDisplayMetrics = objResources.Call<AndroidJavaObject>("getDisplayMetrics")) {  
                            // DisplayMetrics.density is pixels per dp, for example 2.0 on a screen
                            // with two pixels per dp. 1.0 is kept only if density is never read.
                            screenScale = objDisplayMetrics.Get<float>("density");
                        }
                    }
                }
            }
        }
        return screenScale;
    }

    /**
     * Enable/disable rotation lock in the active device.
     * @param isEnable Enable rotation lock or not.
     */
    public static void EnableRotateLockMan(bool isEnable) {
        using (AndroidJavaClass classUtil = new AndroidJavaClass("com.bradefen.util.MainActivity")) {
            // Forwards the flag to a static Java method on the app's activity class.
            classUtil.CallStatic("EnableRotateLockMan", isEnable);
        }   
    }

    public static void Log(string log) {
    }

    /**
     * Set the first character of string to upper case.
     * @param str The string.
     * @return New string.
     */
    private static string capitalize(string s) {
        // Null or empty input gives an empty string. Only the first character is uppercased and
        // the rest is kept as is, so "abc" becomes "Abc" and "a" becomes "A".
        if (s == null || s.Length == 0) {
            return string.Empty;
        }
        char first = char.ToUpper(s[0]);
        string result = first.ToString();
        if (s.Length > 1) {
            result = result + s.Substring(1);
        }
        return result;
    }

    public static void setClipBoard(string value) {
        using (AndroidJavaClass classUtil = new AndroidJavaClass("com.bradefen.util.Util")) {
            // Copies the value through a static method on the app's Java helper class.
            classUtil.CallStatic("CopyToClipboard", value);
        }
    }

    public static string getClipBoard() {
        return "unsupport instruction Util.getClipBoard(Android)";
    }

    public static string getPackageName() {
        string packageName = string.Empty;
        using (AndroidJavaClass classActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
            using (AndroidJavaObject objActivity = classActivity.GetStatic<AndroidJavaObject>("currentActivity")) {
                using (AndroidJavaObject objContext = objActivity.Call<AndroidJavaObject>("getApplicationContext")) {
                    // Package name of the running app, read from the application context.
                    packageName = objContext.Call<string>("getPackageName");
                }
            }
        }
        return packageName;
    }

    public static string getFilesPath() {
        string path = string.Empty;
        using (AndroidJavaClass classActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
            using (AndroidJavaObject objActivity = classActivity.GetStatic<AndroidJavaObject>("currentActivity")) {
                using (AndroidJavaObject objContext = objActivity.Call<AndroidJavaObject>("getApplicationContext")) {
                    using (AndroidJavaObject objFile = objContext.Call<AndroidJavaObject>("getFilesDir")) {
                        // getCanonicalPath returns the absolute path with relative parts and
                        // symbolic links resolved.
                        path = objFile.Call<string>("getCanonicalPath");
                    }
                }
            }
        }
        return path;
    }

    public static string getCachePath() {
        string path = string.Empty;
        using (AndroidJavaClass classActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
            using (AndroidJavaObject objActivity = classActivity.GetStatic<AndroidJavaObject>("currentActivity")) {
                using (AndroidJavaObject objContext = objActivity.Call<AndroidJavaObject>("getApplicationContext")) {
                    using (AndroidJavaObject objFile = objContext.Call<AndroidJavaObject>("getCacheDir")) {
                        // Same as getFilesPath but for the app's cache directory.
                        path = objFile.Call<string>("getCanonicalPath");
                    }
                }
            }
        }
        return path;
    }

    public static string checkPlayServices() {
        string status = string.Empty;
        using (AndroidJavaClass classUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
            using (AndroidJavaObject classActivity = classUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
                using (AndroidJavaClass  classGCM = new AndroidJavaClass("jp.bradefen.GCM.GCMMain")) {
                    // Returns the status string that the Java push helper reports, passing it the
                    // current activity.
                    status = classGCM.CallStatic<string>("checkPlayServices", classActivity);
                }
            } 
        }

        return status;
    }

    public static void  getGcmResistrationId(string obj,string func) {
        using (AndroidJavaClass classUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
            using (AndroidJavaObject classActivity = classUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
                using (AndroidJavaObject classContext = classActivity.Call<AndroidJavaObject>("getApplicationContext")) {
                    using (AndroidJavaClass  classGCM = new AndroidJavaClass("jp.bradefen.GCM.GCMMain")) {
                        // obj and func are forwarded with the application context and a sender id
                        // to the Java push helper, which registers in the background.
                        classGCM.CallStatic("registerInBackground", classContext,obj,func,"YOUR_GCM_SENDER_ID");
                    }
                }
            }
        }
    }

    public static void sendPnote() {
        // 起動時インテント取得
        using (AndroidJavaClass classUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
            using (AndroidJavaObject activity = classUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
                string mid = null;
                using (AndroidJavaObject intent = activity.Call<AndroidJavaObject>("getIntent")) {
                    // The "mid" extra of the launch intent is read only if present. Only a
                    // non-empty mid initializes the notification helper with UserManager's UUID
                    // and sends the message counter.
                    if (intent.Call<bool>("hasExtra", "mid")) {
                        mid = intent.Call<string>("getStringExtra", "mid");
                    }
                }
                if (!string.IsNullOrEmpty(mid)) {
                    using (AndroidJavaObject appcontext = activity.Call<AndroidJavaObject>("getApplicationContext")) {
                        using (AndroidJavaClass classGCM = new AndroidJavaClass("jp.bradefen.GCM.Pnote")) {
                            classGCM.CallStatic("init", "mage.prod", "YOUR_PNOTE_SECRET_KEY", UserManager.getUUID());
                            classGCM.CallStatic("sendMessageCounter", appcontext, mid);
                        }
                    }
                }
            } 
        }
    }

    public static void ClearRemoteNotificationBadge(){
    }

    /**
     * string -> DateTime
     * @return DateTime or null
     */
    public static DateTime? dateFromString(string date, string format="yyyy-MM-dd HH:mm:ss"){
        // Null, empty or unparsable input returns null instead of throwing. With the default
        // format "yyyy-MM-dd HH:mm:ss", the input must match that pattern exactly. A null provider
        // means the current culture.
        if (string.IsNullOrEmpty(date))
        {
            return null;
        }
        try
        {
            return DateTime.ParseExact(date, format, null);
        }
        catch
        {
            return null;
        }
    }
    /**
     * UTC -> DateTime
     * @return DateTime
     */
    public static DateTime fromUTC(long unixTime){
        // fromUTC(0) returns the epoch itself and fromUTC(86400) returns the epoch plus one day.
        // The result has Kind Utc.
        return Util.unixEpoch.AddSeconds(unixTime);
    }

    /**
     * DateTime -> UTC
     * @return long
     */
    public static long toUTC(DateTime dateTime) {
        // ToUniversalTime treats a Local or Unspecified value as local time. The cast to long
        // truncates fractional seconds toward zero.
        dateTime = dateTime.ToUniversalTime();
        return (long)dateTime.Subtract(unixEpoch).TotalSeconds;
    }

    /** 2015/7/15
     * 端末のプラットフォームを返す
     * @return 0=不明 1=Android 2=iOS 3=Windows 4=Amazon
     */
    public static int GetPlatform(){
        return 1;
    }


    public static float getStatusBarHeight()
    {
        AndroidJavaClass classUtil = new AndroidJavaClass("com.bradefen.util.Util");
        // The Java helper returns an int pixel count, which is widened to float.
        return classUtil.CallStatic<int>("getStatusBarHeight");
    }

    public static float getNavigationBarHeight()
    {
        AndroidJavaClass classUtil = new AndroidJavaClass("com.bradefen.util.Util");
        return classUtil.CallStatic<int>("getNavigationBarHeight");
    }

    public static string getDeviceInfo()
    {
        AndroidJavaClass classUtil = new AndroidJavaClass("com.bradefen.util.Util");
        return classUtil.CallStatic<string>("getDeviceInfo");
    }

    public static List<GameObject> GetChildTransforms(GameObject obj){

        List<GameObject> allChildren = new List<GameObject>();

        // The list starts empty and is filled in place by the recursive helper. The root object
        // itself is not included.
        GetChildTransformsRecursive(obj, ref allChildren); 

        return allChildren;
    }

    public static void GetChildTransformsRecursive(GameObject obj, ref List<GameObject> allChildren){

        // Walks depth-first in pre-order: each child is added, then its descendants. For a root A
        // with children B (which has child C) and D, the list becomes [B, C, D].
        Transform rootT = obj.GetComponentInChildren<Transform>();
        if (rootT.childCount == 0)
            return;

        foreach (Transform child in rootT) {
            allChildren.Add(child.gameObject); 

            GetChildTransformsRecursive(child.gameObject, ref allChildren);
        }
    }

    /// <summary>
    /// Edges count as inside, with _Position as the minimum corner. For example, point (10,5) with
    /// position (0,0) and size (10,10) is inside, while (10.1,5) is not.
    /// </summary>
    public static bool IsInsideRect(Vector2 _Point, Vector2 _Position, Vector2 _Size)
    {
        if (_Point.x < _Position.x)
        {
            return false;
 
        }
        else if (_Point.y < _Position.y)
        {
            return false;
 
        }
        else if (_Position.x + _Size.x < _Point.x)
        {
            return false;
        }
        else if (_Position.y + _Size.y < _Point.y)
        {
            return false;
        }
 
        return true;
    }

    public static bool IsIntersectRect(RectTransform _Rect1, RectTransform _Rect2)
    {
        // Compares offsetMin and offsetMax, which are offsets from each rect's anchors, so the
        // result is meaningful only when both rects share a parent and anchor setup. Touching
        // edges count as intersecting.
        if( _Rect1.offsetMax.x < _Rect2.offsetMin.x)
        {
            return false;
        }else if(_Rect2.offsetMax.x < _Rect1.offsetMin.x)
        {
            return false;
        }
        else if (_Rect1.offsetMax.y < _Rect2.offsetMin.y)
        {
            return false;
        }
        else if(_Rect2.offsetMax.y < _Rect1.offsetMin.y)
        {
            return false;
        }
        return true;
    }

    public static bool IsIntersectRect(Vector2 _Center1, Vector2 _Size1, Vector2 _Center2, Vector2 _Size2)
    {
        // Converts each center and size to min and max bounds. Center (0,0) with size (4,2) spans
        // x -2..2 and y -1..1. Center (3,0) with size (2,2) spans x 2..4, so the two touch at x =
        // 2 and count as intersecting.
        float Rect1MinX = _Center1.x - (_Size1.x * 0.5f);
        float Rect1MaxX = _Center1.x + (_Size1.x * 0.5f);
        float Rect1MinY = _Center1.y - (_Size1.y * 0.5f);
        float Rect1MaxY = _Center1.y + (_Size1.y * 0.5f);

        float Rect2MinX = _Center2.x - (_Size2.x * 0.5f);
        float Rect2MaxX = _Center2.x + (_Size2.x * 0.5f);
        float Rect2MinY = _Center2.y - (_Size2.y * 0.5f);
        float Rect2MaxY = _Center2.y + (_Size2.y * 0.5f);


        if (Rect1MaxX < Rect2MinX)
        {
            return false;
        }
        else if (Rect2MaxX < Rect1MinX)
        {
            return false;
        }
        else if (Rect1MaxY < Rect2MinY)
        {
            return false;
        }
        else if (Rect2MaxY < Rect1MinY)
        {
            return false;
        }
        return true;
    }


    public static Rect GetScreenRect(float _ScreenRectScale)
    {
        // A rectangle from the origin with the full screen width and 1.1 times the screen height;
        // a 1080x1920 screen gives height 2112.
        return new Rect(new Vector2(0, 0), new Vector2(Screen.width, Screen.height * 1.1f));
    }

    public static bool IsInsideScreenRect(Rect _ScreenRect, Transform _Transform)
    {
        Vector3[] Corners = new Vector3[4];
        // True if any world corner lies in the rect, or failing that the transform's position.
        // GetComponent requires a RectTransform, and Contains ignores z.
        _Transform.GetComponent<RectTransform>().GetWorldCorners(Corners);
        for (int i = 0; i < 4; ++i)
        {
            if (_ScreenRect.Contains(Corners[i]))
            {
                return true;
            }
        }

        if (_ScreenRect.Contains(_Transform.position))
        {
            return true;
        }
        return false;
    }
    public static bool IsInsideScreenPoint(Rect _ScreenRect, Transform _Transform)
    {
        Matrix4x4 Matrix = _Transform.localToWorldMatrix;

        // Column 3 of localToWorldMatrix is the world translation; only its x and y are tested.
        Vector4 vec4 = Matrix.GetColumn(3);
        Vector2 Point = (Vector2)vec4;
        return _ScreenRect.Contains(Point);
    }



    public static void SetBrightness(float _Value)
    {
        // The value is stored in UserManager first, then pushed to the Java helper to apply.
        UserManager.setBrightness(_Value);
        using (AndroidJavaClass classUtil = new AndroidJavaClass("com.bradefen.util.Util")) {
            classUtil.CallStatic("SetBrightness", _Value);
        }

    }

    public static float GetBrightness()
    {
        // Reads the stored value and passes it through UserManager.limitBritness before returning
        // it.
        float Value = UserManager.getBrightness();
        Value = UserManager.limitBritness(Value);
        return Value;
    }

    public static bool CanOpenSettingApp()
    {
        return false;
    }
    public static bool OpenSettingApp()
    {
        return false;
    }

    public static long GetAvailableStorageSize() {
        long size;
        using (AndroidJavaClass classUtil = new AndroidJavaClass("com.bradefen.util.Util")) {
            // Returns the long reported by the Java helper unchanged.
            size = classUtil.CallStatic<long>("GetAvailableStorageSize");
        }
        return size;
    }

    public static void WriteImageAlbum(string path, byte[] imageBytes) {
        // Hands the path and bytes to WebViewObject to write the image.
        WebViewObject.WriteImageToGallary(path, imageBytes);
    }
}
