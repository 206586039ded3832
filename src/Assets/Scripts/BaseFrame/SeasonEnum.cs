/// <summary>
/// Flag seasons that can combine: SUMMER | WINTER gives 3, both seasons.
/// </summary>
[System.Flags]
public enum SeasonEnum
{
    SUMMER = 1,
    WINTER = 2
}
