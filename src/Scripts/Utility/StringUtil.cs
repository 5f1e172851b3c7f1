/// <summary>
/// 文言変換サポートクラス
/// </summary>

using System.Text.RegularExpressions;
using System.Linq;
using USEncoder;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class StringUtil {

  public const string NOW_LOADING = "読み込み中…";  // now loading
  public const string NO_PURCHASE_HISTORY = "購入履歴がありません。";
  public const string REPQUIRE_SELECT_MAGAXINE = "雑誌を選択してください。";

  /// <summary>
  /// Lookup from full-width digits, Latin letters and the ideographic space to their ASCII forms,
  /// used by TransZen2Han; characters that are not keys, such as full-width punctuation, are left
  /// as they are.
  /// </summary>
  private static readonly Dictionary<char, char> conv = new Dictionary<char, char>(){
    {'１', '1'},
    {'２', '2'},
    {'３', '3'},
    {'４', '4'},
    {'５', '5'},
    {'６', '6'},
    {'７', '7'},
    {'８', '8'},
    {'９', '9'},
    {'０', '0'},
    {'Ａ', 'A'},
    {'Ｂ', 'B'},
    {'Ｃ', 'C'},
    {'Ｄ', 'D'},
    {'Ｅ', 'E'},
    {'Ｆ', 'F'},
    {'Ｇ', 'G'},
    {'Ｈ', 'H'},
    {'Ｉ', 'I'},
    {'Ｊ', 'J'},
    {'Ｋ', 'K'},
    {'Ｌ', 'L'},
    {'Ｍ', 'M'},
    {'Ｎ', 'N'},
    {'Ｏ', 'O'},
    {'Ｐ', 'P'},
    {'Ｑ', 'Q'},
    {'Ｒ', 'R'},
    {'Ｓ', 'S'},
    {'Ｔ', 'T'},
    {'Ｕ', 'U'},
    {'Ｖ', 'V'},
    {'Ｗ', 'W'},
    {'Ｘ', 'X'},
    {'Ｙ', 'Y'},
    {'Ｚ', 'Z'},
    {'ａ', 'a'},
    {'ｂ', 'b'},
    {'ｃ', 'c'},
    {'ｄ', 'd'},
    {'ｅ', 'e'},
    {'ｆ', 'f'},
    {'ｇ', 'g'},
    {'ｈ', 'h'},
    {'ｉ', 'i'},
    {'ｊ', 'j'},
    {'ｋ', 'k'},
    {'ｌ', 'l'},
    {'ｍ', 'm'},
    {'ｎ', 'n'},
    {'ｏ', 'o'},
    {'ｐ', 'p'},
    {'ｑ', 'q'},
    {'ｒ', 'r'},
    {'ｓ', 's'},
    {'ｔ', 't'},
    {'ｕ', 'u'},
    {'ｖ', 'v'},
    {'ｗ', 'w'},
    {'ｘ', 'x'},
    {'ｙ', 'y'},
    {'ｚ', 'z'},
    {'　', ' '}
  };

  /// <summary>
  /// 雑誌のタイプから名前へ変換
  /// </summary>
  /// <param name="type">マガジンのタイプ : SmallEpisodeInfo[magazine_type]</param>
  public static string getMagazineString( int type ) {
    // Only types 1 and 2 have a name; any other value yields an empty string, so callers get no
    // label rather than an error.
    switch ( type ) {
      case 1:
        return "週刊少年マガジン";
      case 2:
        return "別冊少年マガジン";
    }
    return string.Empty;
  }


  /// <summary>
  /// 月刊か週刊かチェック
  /// </summary>
  /// <param name="type">マガジンのタイプ : SmallEpisodeInfo[magazine_type]</param>
  private static string unit( int type ) {
    // Type 2 puts 月 between the issue number and 号, so issue 5 reads 5月号; every other type adds
    // nothing.
    if ( type == 2 ) {
      return "月";
    }
    return string.Empty;
  }

  /// <summary>
  /// 合併号チェック
  /// </summary>
  /// <param name="issue">号数 :MonthlyEpisodeInfo[serial_id]</param>
  private static string combi( string issue ) {
    // A comma in the issue text marks a combined issue such as 3,4, which adds 合併 before 号; issue
    // must not be null here.
    if ( issue.Contains( "," ) ) {
      return "合併";
    }
    return string.Empty;
  }

  /// <summary>
  /// マガジン号数情報を返却
  /// </summary>
  /// <param name="year">年  レシート購入で月刊号数がずれる対応のため追加</param>
  /// <param name="issue">号数(int または x,x合併) MonthlyEpisodeInfo[serial_id]</param>
  /// <param name="type">マガジンのタイプ:SmallEpisodeInfo[magazine_type]</param>
  /// 例）2016年 21号
  public static string getIssueString( int year, string issue, int type ) {
    // Example: year 2016, issue 21, type 1 gives 2016年 21号; type 2 with issue 5 gives 2016年 5月号;
    // type 1 with issue 3,4 gives 2016年 3,4合併号.
    return string.Format( "{0}年 {1}{2}{3}号", year, issue, unit( type ), combi( issue ) );
  }

  /// <summary>
  /// サムネイル号数情報に空白文言入りを返却
  /// </summary>
  /// <param name="issue">号数(int または x,x合併) : MonthlyEpisodeInfo[serial_id]</param>
  public static string getStoreViewString( int year, string issue, int type ) {
    // The comma branch builds the combined-issue text directly; other issues go through
    // getIssueString, where combi adds nothing.
    if ( issue.Contains( "," ) ) {
      return string.Format( "{0}年 {1}{2}合併号", year, issue, unit( type ) );
    } else {
      return getIssueString( year, issue, type );
    }
  }

  /// <summary>
  /// 店舗情報内でのエピソード文言を返却
  /// </summary>
  /// <param name="from">Fromエピソード番号</param>
  /// <param name="to">Toエピソード番号</param>
  /// 例）8〜11話
  public static string getEpisodeRange( int from, int to ) {
    // Plain concatenation with no range check, so from 8 and to 11 give 8〜11話, and a from greater
    // than to is printed as given.
    return from + "〜" + to + "話";
  }

  /// <summary>
  /// 購入一覧での号数情報を返却
  /// </summary>
  /// <param name="issue">号数 : MonthlyEpisodeInfo[serial_id]</param>
  public static string getSerialCodeListIssue( string issue ) {
    // The choice rests only on length: 21 gives 第21号, while any text of three or more characters,
    // such as 3,4, is taken as a combined issue and gives 3,4合併号.
    if ( issue.Length < 3 ) {
      return "第" + issue + "号";
    } else {
      return issue + "合併号";
    }
  }

  /// <summary>
  /// 未読の文言をつけて渡す
  /// </summary>
  /// <param name="number">数</param>
  public static string getUnReadEpisode( int number ) {
    return "未読" + number + "話";
  }

  /// <summary>
  /// 数字から曜日に変換
  /// </summary>
  /// <param name="weekday">日曜から順に1〜7</param>
  public static string getStringForWeekday( int weekday ) {
    // Numbering starts at Sunday as 1 and ends at Saturday as 7; values outside 1 to 7 give an
    // empty string.
    switch ( weekday ) {
      case 1:
        return "日";
      case 2:
        return "月";
      case 3:
        return "火";
      case 4:
        return "水";
      case 5:
        return "木";
      case 6:
        return "金";
      case 7:
        return "土";
    }
    return string.Empty;
  }


  /// <summary>
  /// The pattern needs a local part of letters, digits and ._%+-, an @, a domain, and a final dot
  /// with a 2 to 4 letter ending, with letters matched in any case.
  /// </summary>
  public static bool IsMailAddress( string _String ) {
    // Null and empty input return false before Regex.IsMatch, which would throw on null.
    if ( string.IsNullOrEmpty( _String ) ) {
      // 空文字の場合はfalse
      return false;
    }
    // 入力文字の判定
    return Regex.IsMatch( _String,
     @"^[A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,4}$",
     RegexOptions.IgnoreCase );
  }

  /// <summary>
  /// Shared static guard: while it is true, OnInputFieldValueChanged returns at once. This stops
  /// the call raised by its own input.text assignment from processing the text again. It is shared
  /// by every InputField that uses the handler.
  /// </summary>
  public static bool isRunningTextCalueChanged = false;

  /// <summary>
  /// 入力文字に無効な文字があるか検索し、あった場合は置換する処理
  /// </summary>
  /// <param name="str">置換文字</param>
  /// <param name="input">置換を行うInputField</param>
  public static void OnInputFieldValueChanged( string str, InputField input ) {
    // 大量の置換文字を想定してデリゲートを一時的に無効化する
    if ( isRunningTextCalueChanged || !input.gameObject.activeInHierarchy ) {
      // Fields whose GameObject is not active in the hierarchy are also skipped, and their text is
      // left untouched.
      return;
    }
    // The text first loses characters needing four or more UTF-8 bytes, then passes through
    // ToEncoding's Shift_JIS and back-to-Unicode conversions before being assigned; the flag must
    // be reset after the assignment, or every later edit would be skipped.
    isRunningTextCalueChanged = true;

    // ToEncodingを使って無効文字を検出
    input.text = ToEncoding.ToUnicode( ToEncoding.ToSJIS( Truncate4byteUTF( str ), true ), true );
    // 再度有効にしておく
    isRunningTextCalueChanged = false;

    // 無効文字が多ければ多い程、文字列操作が重くなるのでメモリを開放
    // ちなみにC#にはfree()がない
    GC.Collect();
  }

  public static string TransZen2Han( string str ) {
    var strRes = str.Select( n => conv.ContainsKey( n ) ? conv[n] : n ).ToArray();
    return new string( strRes );
  }

  /// <summary>
  /// BBCodeを除去
  /// </summary>
  /// <param name="str">The string.</param>
  /// ローカライズ対象を囲う<l></l>は削除しない
  public static string RemoveBBCode( string str ) {
    // Each tag pair is removed with a lazy match that keeps the inner text, so
    // <color=#fff>hi</color> becomes hi; since RegexOptions.Singleline is not set, a pair whose
    // content spans a line break is left in place.
    const RegexOptions regOption = RegexOptions.IgnoreCase;
    str = Regex.Replace( str, @"<b>(.*?)<\/b>", "$1", regOption );
    str = Regex.Replace( str, @"<i>(.*?)<\/i>", "$1", regOption );
    str = Regex.Replace( str, @"<size([^>]*)>(.*?)<\/size>", "$2", regOption );
    str = Regex.Replace( str, @"<color([^>]*)>(.*?)<\/color>", "$2", regOption );
    str = Regex.Replace( str, @"<material([^>]*)>(.*?)<\/material>", "$2", regOption );
    str = Regex.Replace( str, @"<quad(.*?)\/>", "$1", regOption );
    return str;
  }

  public static string ChangeTextResponsNo( string str ) {
    if ( !String.IsNullOrEmpty( str ) ) {
      // The number must start with 1 to 9 and have at most nine digits, so >>0 is not a reference
      // and any match fits in an int for GetCommentResponsNo.
      Regex r = new Regex( @">>([1-9][0-9]{0,8})" );
      // Only the first reference is coloured, and $& keeps the >> prefix inside the tag: see >>12
      // and >>5 becomes see <color=#0080ffff>>>12</color> and >>5.
      str = r.Replace( str, "<color=#0080ffff>$&</color>", 1 );
    }
    return str;
  }

  /// <summary>
  /// コメントの返信しているrepliesNoを探して、文字列から判定する
  /// </summary>
  /// <returns>The comment respons no.</returns>
  /// <param name="str">String.</param>
  public static int GetCommentResponsNo( string str ) {
    if ( !String.IsNullOrEmpty( str ) ) {
      MatchCollection mc = Regex.Matches( str, @">>([1-9][0-9]{0,8})" );
      if ( mc.Count > 0 && mc[0].Length > 0 ) {
        // Drops the two-character >> prefix from the first match, so text with >>12 and >>5
        // returns 12; text with no reference, or null or empty text, returns 0.
        return System.Int32.Parse( mc[0].Value.Substring( 2 ) );
      }
    }
    return 0;
  }

  /// <summary>
  /// コメントの本文プレビュー文字を除き取る
  /// </summary>
  /// <returns>The html tag.</returns>
  /// <param name="str">String.</param>
  public static string TruncateHtmlTag( string str ) {
    // Empty input returns null just as null input does, so callers never get an empty string back.
    if ( !String.IsNullOrEmpty( str ) ) {
      return RemoveBBCode( str );
    } else {
      return null;
    }
  }

  public static string Truncate4byteUTF( string str ) {
    // Works on UTF-8 bytes because characters outside the Basic Multilingual Plane, such as many
    // emoji, take four bytes there but two chars in a C# string.
    byte[] strBytes = System.Text.Encoding.UTF8.GetBytes( str );
    int index = 0;
    int utf8Length;
    System.IO.MemoryStream mem = new System.IO.MemoryStream();
    while ( index < strBytes.Length ) {
      // The lead byte gives the sequence length, and adding that length skips its continuation
      // bytes, so each step lands on the next lead byte of the bytes Encoding.UTF8 produced.
      if ( strBytes[index] <= 127 ) {
        utf8Length = 1;
      } else if ( 194 <= strBytes[index] && strBytes[index] <= 223 ) {
        utf8Length = 2;
      } else if ( 224 <= strBytes[index] && strBytes[index] <= 239 ) {
        utf8Length = 3;
      } else if ( 240 <= strBytes[index] && strBytes[index] <= 247 ) {
        utf8Length = 4;
      } else if ( 248 <= strBytes[index] && strBytes[index] <= 251 ) {
        utf8Length = 5;
      } else {
        utf8Length = 6;
      }
      // Only sequences of one to three bytes are copied: a😀b encodes as 61, F0 9F 98 80, 62, and
      // F0 is 240, which gives length 4, so it is skipped and ab is returned.
      if ( utf8Length <= 3 ) {
        mem.Write( strBytes, index, utf8Length );
      }
      index += utf8Length;
    }
    string moji = System.Text.Encoding.UTF8.GetString( mem.ToArray() );
    return moji;
  }
}
