/// <summary>
/// バックキーが押された時のコールバック（GaltaZa.RegisterBackKeyCallback）
/// </summary>
public delegate void BackKeyCallback(int UserData);
