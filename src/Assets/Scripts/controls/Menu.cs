//PlayerPrefs keys of the settings that the menu saves (the same strings as MenuPlayerPrefs keeps), read in the game through "using static Menu;"
public static class Menu
{
    /// <summary>
    /// PlayerPrefs key strings for the saved settings and progress. PlayerPrefs looks values up by
    /// exact key, so changing a string here loses every value saved under the old key. The strings
    /// must match the keys MenuPlayerPrefs writes.
    /// </summary>
    public const string antialiasing = "AntiAliasing";
    public const string shadowquality = "ShadowQuality";
    public const string fxvolume = "FXVolume";
    public const string musicvolume = "MusicVolume";
    /// <summary>
    /// The number of the last completed mission, which Mission_Menu reads as
    /// mission_complete_value.
    /// </summary>
    public const string mission_complete = "MissionComplete";
    public const string simple_terrain_shader = "Simple_Terrain_Shader";
    public const string realistic_mode = "Realistic_Mode";
    public const string cameraangle = "CameraAngle";
    public const string available_points = "Available_Points";
    /// <summary>
    /// The mission panel's time-of-day and sediment toggles, passed on by
    /// Mission_Menu.set_play_not_pressed.
    /// </summary>
    public const string time_of_day_missions = "Missions_Time_Of_Day";
    public const string sediment_missions = "Missions_Sediment";
    public const string use_different_wagon_color_multiplier = "Wagon_Color_Variation";
    public const string use_postprocess = "Post_Process";
    public const string z_depth_quality = "Z_Depth_Quality";
    /// <summary>
    /// 0 to 2, as set by the mission panel's difficulty buttons.
    /// </summary>
    public const string mission_difficulty = "Mission_Difficulty";
    public const string exeed_length = "Exeed_Length";
    public const string day_length = "Day_Length";
    public const string random_placement = "Random_Placement";
    public const string speeding_fines = "Speeding_Fines";
    public const string station_passenger_speed = "Passenger_Station_Speed";
    public const string station_cargo_speed = "Cargo_Station_Speed";
    public const string metro_speed = "Metro_Speed";
    public const string metro_station_speed = "Metro_Station_Speed";
}
