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
        return Colors.Alpha(self, alpha);
    }

    /// <summary>
    /// グラフィックの不透明度だけを設定
    /// </summary>
    public static void SetColorA(this Graphic self, float alpha) {
        self.color = Colors.Alpha(self.color, alpha);
    }
}
