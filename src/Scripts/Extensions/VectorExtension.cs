using UnityEngine;

/// <summary>
/// Vector 拡張メソッド
/// </summary>
public static class VectorExtension {

    /// <summary>
    /// 同じ値の新しいVector2を返す
    /// </summary>
    public static Vector2 Clone(this Vector2 self) {
        return new Vector2(self.x, self.y);
    }
}
