using UnityEngine;

/// <summary>
/// Stars and high scores of the chord mini-games: a star needs a number of correct chords in one
/// round; the best round of each level is kept per game type in PlayerPrefs HS_1..HS_6, twelve
/// comma-separated scores (one per level).
/// </summary>
public static class HighScore
{
	public const int Levels = 12;

	/// <summary>
	/// Correct chords needed for one, two and three stars, by game type 1 to 6 (longer or harder
	/// rounds ask for fewer).
	/// </summary>
	static readonly int[,] chordsForStars =
	{
		{ 5, 10, 15 },
		{ 5, 10, 15 },
		{ 4, 8, 12 },
		{ 3, 6, 9 },
		{ 3, 6, 9 },
		{ 3, 6, 9 }
	};

	public static int HowManyChords(int gameType, int star)
	{
		if (gameType < 1 || gameType > 6 || star < 1 || star > 3)
		{
			return 0;
		}
		return chordsForStars[gameType - 1, star - 1];
	}

	public static int StarsFor(int gameType, int correctChords)
	{
		int stars = 0;
		while (stars < 3 && correctChords >= HowManyChords(gameType, stars + 1))
		{
			stars++;
		}
		return stars;
	}

	public static int Get(int gameType, int level)
	{
		return Scores(gameType)[level];
	}

	/// <summary>
	/// Keeps the score when it beats the level's best; true when it did.
	/// </summary>
	public static bool Submit(int gameType, int level, int score)
	{
		int[] scores = Scores(gameType);
		if (level < 0 || level >= Levels || score <= scores[level])
		{
			return false;
		}
		scores[level] = score;
		string[] text = new string[Levels];
		for (int i = 0; i < Levels; i++)
		{
			text[i] = InvariantConvert.FormatInt(scores[i]);
		}
		PlayerPrefs.SetString("HS_" + gameType, string.Join(",", text));
		PlayerPrefs.Save();
		return true;
	}

	static int[] Scores(int gameType)
	{
		int[] scores = new int[Levels];
		string[] parts = PlayerPrefs.GetString("HS_" + gameType, string.Empty).Split(',');
		for (int i = 0; i < Levels && i < parts.Length; i++)
		{
			InvariantConvert.TryParseInt(parts[i], out scores[i]);
		}
		return scores;
	}
}
