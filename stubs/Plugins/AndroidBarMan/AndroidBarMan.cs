// Stand-in for the AndroidBarMan plugin (Android status bar control; no device here): the status bar
// state the scripts set is kept in memory and read back.
public static class AndroidBarMan
{
	public enum States { Visible, Hidden }

	public static States statusBarState { get; set; }
}
