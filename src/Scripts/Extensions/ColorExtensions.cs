using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Color / Graphic 拡張メソッド
/// </summary>
public static class ColorExtensions {

    /// <summary>
    /// 不透明度だけを変えた色を返す
    /// </summary>
    public static Color Alpha(this Color self, float alpha) {
        return new Color(self.r, self.g, self.b, alpha);
    }

    /// <summary>
    /// グラフィックの不透明度だけを設定
    /// </summary>
    public static void SetColorA(this Graphic self, float alpha) {
        self.color = self.color.Alpha(alpha);
    }
}
