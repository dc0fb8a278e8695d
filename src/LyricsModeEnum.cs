/// <summary>
/// How song lyrics show: not at all, or scrolling along the tab.
/// </summary>
public enum LyricsModeEnum
{
	Off,
	Scrolling
}
