/// <summary>
/// The menu entries that can show a "new" badge; HotSpotChecker.id is serialized with these values.
/// </summary>
public enum RedDots
{
	Games,
	Privaren,
	Songs,
	Metronome,
	Library,
	Tools
}
