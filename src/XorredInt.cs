/// <summary>
/// An int kept XOR-masked in memory, so a memory scanner does not find the score. Each write picks
/// a new key; the default struct (key 0, value 0) reads 0.
/// </summary>
public struct XorredInt
{
	static int nextKey = 0x5A3C96E1;

	int key;
	int masked;

	public int Value
	{
		get { return masked ^ key; }
		set
		{
			nextKey = nextKey * 1103515245 + 12345;
			key = nextKey;
			masked = value ^ key;
		}
	}
}
