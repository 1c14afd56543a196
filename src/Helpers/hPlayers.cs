namespace Helpers
{
    /// <summary>
    /// The eight players; Player, the first, is the one playing now.
    /// </summary>
    static class hPlayers
    {
        public class cPlayer
        {
            public string Name;
            public int[] career;    // Career start and completed percentages; [0] starts at -1
            public bool[] awards;   // 15 awards

            public cPlayer(string name)
            {
                Name = name;
                career = new int[21];
                career[0] = -1;
                awards = new bool[15];
            }
        }

        public static cPlayer[] Players = new cPlayer[8];

        static hPlayers()
        {
            for (int i = 0; i < 8; i++)
            {
                Players[i] = new cPlayer("Player " + (i + 1).ToString());
            }
        }

        public static cPlayer Player
        {
            get { return Players[0]; }
        }
    }
}
