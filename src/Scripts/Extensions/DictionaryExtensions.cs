using System.Collections.Generic;

/// <summary>
/// Dictionary 拡張メソッド
/// </summary>
public static class DictionaryExtensions {

    /// <summary>
    /// キーがあればその値、なければ既定値を返す
    /// </summary>
    public static TValue TryGetValueEx<TKey, TValue>(this Dictionary<TKey, TValue> self, TKey key, TValue defaultValue) {
        TValue value;
        return self.TryGetValue(key, out value) ? value : defaultValue;
    }
}
