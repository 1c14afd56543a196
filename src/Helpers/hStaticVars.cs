namespace Helpers
{
    /// <summary>
    /// The game's current mode and level, which pick the score table, and the name that a new
    /// score is written under.
    /// </summary>
    static class hStaticVars
    {
        /// <summary>
        /// The values index the first dimension of cScoreData.Scores.
        /// </summary>
        public enum Modes
        {
            TimeAttack = 0,
            Unlimited = 1,
        }

        public static Modes Mode = Modes.TimeAttack;

        /// <summary>
        /// Which of the four level tables, 0 to 3.
        /// </summary>
        public static int Level = 0;

        public static string ScoresName = "";
    }
}
