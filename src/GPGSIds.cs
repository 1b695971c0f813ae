/// <summary>
/// Holds a leaderboard identifier as a constant string.
/// </summary>
public static class GPGSIds
{
    public const string leaderboard_11 = "LEADERBOARD_ID_PLACEHOLDER";
}
