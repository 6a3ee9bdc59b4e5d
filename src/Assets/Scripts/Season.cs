//seasons in the order of the season buttons of FreePlay_Menu (the value saved in "Season")
public enum Season
{
    /// <summary>
    /// The numbers are the saved values, so entries must keep them.
    /// </summary>
    Summer = 0,
    Autumn = 1,
    Winter = 2,
    Spring = 3
}
