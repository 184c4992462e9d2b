using System.Globalization;

// The text of a score, as the scoreboard, the score gods and the end-game menu show it.
public static class ScaryWizardTome
{
    public static string GetScoreFromInt(int score)
    {
        return score.ToString(CultureInfo.InvariantCulture);
    }
}
