using UnityEngine;

/// <summary>
/// Transform / RectTransform 拡張メソッド
/// </summary>
public static class TransformExtensions {

    /// <summary>
    /// ローカル回転のZ（度）だけを設定
    /// </summary>
    public static void SetLocalEulerAnglesZ(this Transform self, float z) {
        Vector3 angles = self.localEulerAngles;
        self.localEulerAngles = new Vector3(angles.x, angles.y, z);
    }

    /// <summary>
    /// ローカルスケールのYだけを設定
    /// </summary>
    public static void SetLocalScaleY(this Transform self, float y) {
        Vector3 scale = self.localScale;
        self.localScale = new Vector3(scale.x, y, scale.z);
    }

    /// <summary>
    /// ローカル座標のYだけを設定
    /// </summary>
    public static void SetLocalPositionY(this Transform self, float y) {
        Vector3 position = self.localPosition;
        self.localPosition = new Vector3(position.x, y, position.z);
    }

    public static void SetAnchoredPosition(this RectTransform self, float x, float y) {
        self.anchoredPosition = new Vector2(x, y);
    }

    public static void SetAnchoredPositionX(this RectTransform self, float x) {
        self.anchoredPosition = new Vector2(x, self.anchoredPosition.y);
    }

    public static void SetAnchoredPositionY(this RectTransform self, float y) {
        self.anchoredPosition = new Vector2(self.anchoredPosition.x, y);
    }

    public static void AddAnchoredPositionX(this RectTransform self, float x) {
        self.anchoredPosition = new Vector2(self.anchoredPosition.x + x, self.anchoredPosition.y);
    }

    public static void AddAnchoredPositionY(this RectTransform self, float y) {
        self.anchoredPosition = new Vector2(self.anchoredPosition.x, self.anchoredPosition.y + y);
    }

    public static void SetSizeDelta(this RectTransform self, float x, float y) {
        self.sizeDelta = new Vector2(x, y);
    }

    public static void SetSizeDeltaY(this RectTransform self, float y) {
        self.sizeDelta = new Vector2(self.sizeDelta.x, y);
    }

    /// <summary>
    /// 子をパスで探してコンポーネントを返す（見つからなければnull）
    /// </summary>
    public static T Find<T>(this Transform self, string path) where T : Component {
        Transform child = self.Find(path);
        return child != null ? child.GetComponent<T>() : null;
    }
}
