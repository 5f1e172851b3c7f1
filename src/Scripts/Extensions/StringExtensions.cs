using System;
using System.Linq;
/// <summary>
/// 文字列拡張メソッド
/// </summary>
public static class StringExtensions {

    /// <summary>
    /// string.Formatの拡張メソッド版
    /// </summary>
    public static string Formats(this string format, params object[] values) {
        return string.Format(format, values);
    }

    /// <summary>
    /// nullまたは空文字列かどうか
    /// </summary>
    public static bool IsNullOrEmpty(this string self) {
        return string.IsNullOrEmpty(self);
    }

    /// <summary>
    /// 与えられた文字列と日付を結合します。
    /// </summary>
    /// <param name="str">結合元の文字列。</param>
    /// <returns>結合された文字列。</returns>
    public static string Time(this string str) {
        // Uses local time with no year, so "abc" on 3 March at 14:05:09 becomes "[03/03 14:05:09]
        // abc".
        string text = DateTime.Now.ToString("MM/dd HH:mm:ss");
        return string.Format("[{0}] {1}", text, str);
    }

    /// <summary>
    /// 渡された値のいずれかに一致するかどうか
    /// </summary>
    public static bool Contains<T>(this T str, params T[] values) {
        // Calls Equals on each candidate, so a null candidate throws; an empty values array gives
        // false.
        return values.Any(c => c.Equals(str));
    }

    /// <summary>カタカナをひらがなに変換。ひらがなは除外。</summary>
    public static string ToHiragana(this string s) {
        // Shifts ァ..ン down by the block distance 0x60, so 'カ' (U+30AB) becomes 'か' (U+304B); every
        // other character passes through unchanged.
        return new string(s
          .Select(c => (c >= 'ァ' && c <= 'ン')
            ? (char)(c + 0x3041 - 0x30A1)
            : (char)c)
          .ToArray()
          );
    }

    /// <summary>ひらがなをカタカナに変換。カタカナは除外。</summary>
    public static string ToKatakana(this string s) {
        // Inverse shift of ToHiragana; the range ends at 'ゖ' (U+3096), which maps to U+30F6.
        return new string(s
          .Select(c => (c >= 'ぁ' && c <= 'ゖ')
            ? (char)(c - 0x3041 + 0x30A1)
            : (char)c)
          .ToArray()
          );
    }
    /// <summary>
    /// 文字列をintにパースするのにおいて、パース失敗時にdefを返してくれる拡張メソッド。
    /// </summary>
    public static int IntParse(this string s, int def) {
        int ret;
        // "12" gives 12, while "abc", null or an out-of-range "99999999999" give def.
        return int.TryParse(s, out ret) ? ret : def;
    }

    /// <summary>
    /// 直接入力用の文字装飾メソッド。意味はない。
    /// </summary>
    public static string C(this string str, string color) {
        return str;
    }
    public static string Size(this string str, int size) {
        return str;
    }
    public static string B(this string str) {
        return str;
    }
    public static string I(this string str) {
        return str;
    }
}
