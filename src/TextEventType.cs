/// <summary>
/// What a TextEvent holds; stored in song files as its number.
/// </summary>
public enum TextEventType
{
	notUsed = 0,
	lyrics = 1
}
