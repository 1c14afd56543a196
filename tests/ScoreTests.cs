/*
 * Checks that cScoreData.inScores puts a count, under hStaticVars.ScoresName, into the five-entry
 * table that Mode and Level pick, returns its rank from 0, or -1 when it does not place, and
 * leaves the other tables empty.
 */
using System.Linq;
using Helpers;
using Xunit;
using Scores = BDE.hSaveGameManager.cScoreData;

namespace BDE.Tests
{
    public class ScoreTests
    {
        static string[] Table(Scores scores, hStaticVars.Modes mode, int level)
        {
            return scores.Scores[(int)mode][level].Select(s => s.player == Scores.NO_PLAYER ? "-" : s.player + " " + s.count).ToArray();
        }

        [Fact]
        public void TimeAttackRanksLowerCountsFirst()
        {
            Scores scores = new Scores();
            hStaticVars.Mode = hStaticVars.Modes.TimeAttack;
            hStaticVars.Level = 2;
            hStaticVars.ScoresName = "A";

            // 30 ranks 0; 60 comes after it at 1; 45 goes between them at 1, pushing 60 to 2.
            Assert.Equal(new[] { 0, 1, 1 }, new[] { 30, 60, 45 }.Select(scores.inScores));
            Assert.Equal(new[] { "A 30", "A 45", "A 60", "-", "-" }, Table(scores, hStaticVars.Modes.TimeAttack, 2));

            hStaticVars.ScoresName = "B";
            Assert.Equal(2, scores.inScores(50));
            Assert.Equal(4, scores.inScores(70));
            // The table is now 30, 45, 50, 60, 70, so a second 70 only ties the last entry and
            // does not place.
            Assert.Equal(-1, scores.inScores(70));
            Assert.Equal(0, scores.inScores(10));
            Assert.Equal(new[] { "B 10", "A 30", "A 45", "B 50", "A 60" }, Table(scores, hStaticVars.Modes.TimeAttack, 2));

            Assert.Equal(new[] { "-", "-", "-", "-", "-" }, Table(scores, hStaticVars.Modes.TimeAttack, 1));
            Assert.Equal(new[] { "-", "-", "-", "-", "-" }, Table(scores, hStaticVars.Modes.Unlimited, 2));
        }

        [Fact]
        public void UnlimitedRanksHigherCountsFirst()
        {
            Scores scores = new Scores();
            hStaticVars.Mode = hStaticVars.Modes.Unlimited;
            hStaticVars.Level = 3;
            hStaticVars.ScoresName = "A";

            // 30 at 0, 10 at 1, 20 at 1 before 10, 5 at 3, 15 at 2; a second 5 ties the last entry
            // of the full table and gets -1, and 40 takes rank 0, pushing 5 out.
            Assert.Equal(new[] { 0, 1, 1, 3, 2 }, new[] { 30, 10, 20, 5, 15 }.Select(scores.inScores));
            Assert.Equal(-1, scores.inScores(5));
            Assert.Equal(0, scores.inScores(40));
            Assert.Equal(new[] { "A 40", "A 30", "A 20", "A 15", "A 10" }, Table(scores, hStaticVars.Modes.Unlimited, 3));
            Assert.Equal(new[] { "-", "-", "-", "-", "-" }, Table(scores, hStaticVars.Modes.TimeAttack, 3));
        }
    }
}
