//time of day in the order of the time of day buttons of FreePlay_Menu (the value saved in "Freeplay_Time_Of_Day" and "Missions_Time_Of_Day")
public enum NightMode
{
    Day = 0,
    Sunset = 1,
    Night = 2,
    /// <summary>
    /// The numbers are saved as ints, so existing values must keep their meaning.
    /// </summary>
    Random = 3
}
