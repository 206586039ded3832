/// <summary>
/// Season Enum
/// </summary>
public static class Season
{
    /// <summary>
    /// The selected season
    /// </summary>
    public static SeasonEnum selectedSeason;

    /// <summary>
    /// Do the parameter match the destination.
    /// In some sort that function is always used as the destination is never 0
    /// </summary>
    /// <param name="value">Source</param>
    /// <param name="flag">Destination</param>
    /// <returns>Does Source contains in whole or in part Destination</returns>
    public static bool IsSet(this SeasonEnum value, SeasonEnum flag)
    {
        return (value & flag) != 0;
    }
}
