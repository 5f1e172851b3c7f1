using UnityEngine;

/// <summary>
/// インスペクタで表示のみ（編集不可）にするフィールド
/// </summary>
public class ShowOnlyAttribute : PropertyAttribute
{
}
