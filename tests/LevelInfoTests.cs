/*
 * Checks LevelInfo directly: the ranked score list is trimmed to ten, and stars follow the best
 * score on each side of every boundary.
 */
using Xunit;

public class LevelInfoTests
{
    [Fact]
    public void HighScoresKeepTheBestTenInOrder()
    {
        LevelInfo info = new LevelInfo(LevelNames.Stonehenge, "Stonehenge", 0, LevelNames.Stonehenge);
        for (int score = 100; score <= 1200; score += 100)
            info.AddScore("p" + score, score);
        info.AddScore("tie", 700);

        Assert.Equal(10, info.highScores.Count);
        Assert.Equal(1200, info.highScores[0].score);
        // The later 700 ranks ahead of the earlier one. 1200 down to 800 fill places 0 to 4, "tie"
        // takes 5, and 400 ends up last at 9.
        Assert.Equal("tie", info.highScores[5].name);
        Assert.Equal(400, info.highScores[9].score);
    }

    [Theory]
    [InlineData(499, 0)]
    [InlineData(500, 1)]
    [InlineData(700, 2)]
    [InlineData(900, 3)]
    public void StarsFollowTheBestScore(int score, int stars)
    {
        LevelInfo info = new LevelInfo(LevelNames.Stonehenge, "Stonehenge", 0, LevelNames.Stonehenge);
        info.AddHighestScoreForStar(score);

        Assert.Equal(stars, info.earnedStars);
    }
}
