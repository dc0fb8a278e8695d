/// <summary>
/// What the user has unlocked: every flag is false until ShopWindow sets it from a verified purchase.
/// </summary>
public class SaveShop : SingletonBehaviour<SaveShop>
{
	public bool proVersion;
	public bool guitarCustomOpen;
	public bool bundle1Open;
	public bool bundle2Open;
	public bool ukulele1Open;
	public bool cavaquinho1Open;
	public bool bass41Open;
	public bool bass51Open;
	public bool banjo41Open;
	public bool banjo51Open;
	public bool balalaika1Open;
	public bool guitar71Open;
	public bool guitar121Open;
	public bool mandolin1Open;
	public bool violin1Open;
	public bool otherInstr1Open;
	public bool guitars1Open;
	public bool chordsAllOpen;
	public bool openChordsOpen;
	public bool powerChordsOpen;
	public bool seventhChordsOpen;
	public bool aShapeChordsOpen;
	public bool eShapeChordsOpen;

	void Awake()
	{
		RegisterSingleton();
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			UnregisterSingleton();
		}
	}
}
