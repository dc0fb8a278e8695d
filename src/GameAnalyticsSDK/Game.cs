using System.Collections.Generic;

namespace GameAnalyticsSDK
{

    /// <summary>
    /// The calss contains info of a single studio.
    /// </summary>
    public class Studio
    {
        /// <summary>
        /// Studio Constructor
        /// </summary>
        /// <param name="name">The name of the game studio.</param>
        /// <param name="id">The id of the game studio.</param>
        /// <param name="games">A list of games in the studio.</param>
        public Studio(string name, string id, List<Game> games)
        {
            this.Name = name;
            this.ID = id;
            this.Games = games;
        }

        /// <summary>
        /// Gets the name of the game studio.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the id of the game studio.
        /// </summary>
        public string ID { get; private set; }

        /// <summary>
        /// Gets the list of games in the game studio.
        /// </summary>
        public List<Game> Games { get; private set; }

        /// <summary>
        /// Goes through the list of studios and puts each studio name in a string array.
        /// </summary>
        /// <param name="studios">The list of studios.</param>
        /// <param name="shouldAddDefault">Whether a "-" entry is put first.</param>
        /// <returns>The the game studio names.</returns>
        public static string[] GetStudioNames(List<Studio> studios, bool shouldAddDefault = true)
        {
            // A null list gives only the "-" entry, whatever shouldAddDefault says.
            if (studios == null)
            {
                return new string[1] { "-" };
            }

            if (shouldAddDefault)
            {
                // The array is one longer than the list: "-" sits at index 0 and studio i sits at
                // i + 1, so a selected index minus one is the list index.
                string[] names = new string[studios.Count + 1];
                names[0] = "-";
                // Each later name gets one more trailing space than the one before, so entries
                // stay distinct even when names repeat. For example, three studios named "A" give
                // "A", "A " and "A  ".
                string doubleString = string.Empty;

                for (int i = 0; i < studios.Count; i++)
                {
                    names[i + 1] = studios[i].Name + doubleString;
                    doubleString += " ";
                }

                return names;
            }

            // Without the default entry, name i lines up directly with studios[i].
            string[] namesNoDefault = new string[studios.Count];
            string doubleStringNoDefault = string.Empty;

            for (int i = 0; i < studios.Count; i++)
            {
                namesNoDefault[i] = studios[i].Name + doubleStringNoDefault;
                doubleStringNoDefault += " ";
            }

            return namesNoDefault;
        }

        /// <summary>
        /// Goes thought the list of games and put each game name in a string array.
        /// </summary>
        /// <param name="index">The index of the selected studio in the list of studios.</param>
        /// <param name="studios">The list of studios.</param>
        /// <returns>The games names.</returns>
        public static string[] GetGameNames(int index, List<Studio> studios)
        {
            // index is used without a range check, so it must be a valid position whenever studios
            // is not null.
            if (studios == null || studios[index].Games == null)
            {
                return new string[1] { "-" };
            }

            // Game i lands at i + 1 behind the "-" entry. Names get the same growing trailing
            // spaces as the studio names.
            string[] names = new string[studios[index].Games.Count + 1];
            names[0] = "-";
            string doubleString = string.Empty;

            for (int i = 0; i < studios[index].Games.Count; i++)
            {
                names[i + 1] = studios[index].Games[i].Name + doubleString;
                doubleString += " ";
            }

            return names;
        }
    }

    /// <summary>
    /// The calss contains info of a single game.
    /// </summary>
    public class Game
    {
        /// <summary>
        /// Game Constructor.
        /// </summary>
        /// <param name="name">The name of the game.</param>
        /// <param name="id">The id of the game.</param>
        /// <param name="gamKey">The game key of the game.</param>
        /// <param name="secretKey">The secret key of the game.</param>
        public Game(string name, int id, string gamKey, string secretKey)
        {
            this.Name = name;
            this.ID = id;
            this.GameKey = gamKey;
            this.SecretKey = secretKey;
        }

        /// <summary>
        /// Gets the name of a game.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the id of a game.
        /// </summary>
        public int ID { get; private set; }

        /// <summary>
        /// Gets the game key of a game.
        /// </summary>
        public string GameKey { get; private set; }

        /// <summary>
        /// Gets the secret key of a game.
        /// </summary>
        public string SecretKey { get; private set; }
    }
}
