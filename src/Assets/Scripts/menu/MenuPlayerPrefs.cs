/*
 * Loads and stores menu and game settings in PlayerPrefs. Awake adds keys that older installs
 * lack, writes first-run defaults when no version is stored, and then reads every setting into the
 * public *_value fields. Other scripts change those fields and call one of the Save methods, which
 * write the settings in groups: general, freeplay, mission, login and points. Only some of these
 * methods flush with PlayerPrefs.Save. Update routes the Escape/Back key to the topmost open
 * panel, and SetVersionText writes the version label in the main menu.
 */
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine;
using System;


public class MenuPlayerPrefs : MonoBehaviour
{
    /// <summary>
    /// The plain string fields are PlayerPrefs key names, and the *_value fields hold what was
    /// loaded under them or what will be saved under them.
    /// </summary>
    string version = "Version";
    /// <summary>
    /// Awake overwrites this with the stored value and replaces a stored 0 (missing key) with 1.
    /// </summary>
    [NonSerialized] public int mission_value = 1;
    string version_string = "Version_String";
    string antialiasing = "AntiAliasing";
    string shadowquality = "ShadowQuality";
    string fxvolume = "FXVolume";
    string musicvolume = "MusicVolume";
    string mission = "Mission";
    string mission_complete = "MissionComplete";
    string task = "Freeplay_Task";
    string level = "Freeplay_Level";
    string train = "Freeplay_Train";
    string train_color = "Freeplay_Train_Color";
    [NonSerialized] public int task_value = 1;
    string difficulty = "Difficulty_Train";
    string simple_terrain_shader = "Simple_Terrain_Shader";
    string realistic_mode = "Realistic_Mode";
    string cameraangle = "CameraAngle";
    string language = "Language";
    /// <summary>
    /// Initializers like this matter only on a first run, when SaveFreeplayPrefs or
    /// SaveMissionPrefs writes them before Awake reads them back; on later runs the stored value
    /// replaces them.
    /// </summary>
    [NonSerialized] public int difficulty_value = 2;
    string available_points = "Available_Points";
    string season = "Season";
    string time_of_day_missions = "Missions_Time_Of_Day";
    string time_of_day = "Freeplay_Time_Of_Day";
    string sediment_missions = "Missions_Sediment";
    string sediment = "Freeplay_Sediment";
    string use_different_wagon_color_multiplier = "Wagon_Color_Variation";
    string use_postprocess = "Post_Process";
    string z_depth_quality = "Z_Depth_Quality";
    string mission_difficulty = "Mission_Difficulty";
    [NonSerialized] public int mission_difficulty_value = 2;
    string exeed_length = "Exeed_Length";
    string day_length = "Day_Length";
    string random_placement = "Random_Placement";
    string wagon_limit = "Wagon_Limit";
    string speeding_fines = "Speeding_Fines";
    string station_passenger_speed = "Passenger_Station_Speed";
    string station_cargo_speed = "Cargo_Station_Speed";
    string metro_speed = "Metro_Speed";
    string metro_station_speed = "Metro_Station_Speed";
    string email = "EMail";
    string token = "Token";

    /// <summary>
    /// SavePrefs writes this as the stored Version, and SetVersionText formats it with three
    /// decimals plus version_string_value, giving v0.915b.
    /// </summary>
    [NonSerialized] public float version_value = 0.915f;
    [NonSerialized] public string version_string_value = "b";
    [NonSerialized] public int antialiasing_value;
    [NonSerialized] public int shadowquality_value;
    [NonSerialized] public float fxvolume_value;
    [NonSerialized] public float musicvolume_value;
    [NonSerialized] public float cameraangle_value;
    [NonSerialized] public int mission_complete_value;
    [NonSerialized] public int mission_number_value;
    [NonSerialized] public string language_value = "";
    [NonSerialized] public int level_value;
    [NonSerialized] public int train_value;
    [NonSerialized] public int train_color_value;
    [NonSerialized] public int realistic_mode_value;
    [NonSerialized] public int simple_terrain_shader_value;
    [NonSerialized] public int available_points_value;
    [NonSerialized] public int season_value;
    [NonSerialized] public int time_of_day_value;
    [NonSerialized] public int time_of_day_missions_value;
    [NonSerialized] public int sediment_value;
    [NonSerialized] public int sediment_missions_value;
    [NonSerialized] public int use_different_wagon_color_multiplier_value;
    [NonSerialized] public int use_postprocess_value;
    [NonSerialized] public int z_depth_quality_value;

    [NonSerialized] public int exeed_length_value;
    [NonSerialized] public int day_length_value;
    [NonSerialized] public int random_placement_value;
    [NonSerialized] public int wagon_limit_value;
    [NonSerialized] public int speeding_fines_value;
    [NonSerialized] public int station_passenger_speed_value;
    [NonSerialized] public int station_cargo_speed_value;
    [NonSerialized] public int metro_speed_value;
    [NonSerialized] public int metro_station_speed_value;
    [NonSerialized] public string email_value = "";
    [NonSerialized] public string token_value = "";

    void Awake()
    {
        // This switches off Debug logging through the shared unityLogger, so it affects every
        // script for the rest of the session.
        Debug.unityLogger.logEnabled = false;

        // one time actions after update
        if (!PlayerPrefs.HasKey(realistic_mode))
        {
            // Each block fills in keys that an install from before those keys existed would lack,
            // and it is gated on one key per block, so realistic mode and the simple terrain
            // shader both start at 0 together.
            PlayerPrefs.SetInt(realistic_mode, 0);
            PlayerPrefs.SetInt(simple_terrain_shader, 0);
            PlayerPrefs.Save();
        }
        if (!PlayerPrefs.HasKey(z_depth_quality))
        {
            z_depth_quality_value = 1;
            PlayerPrefs.SetInt(z_depth_quality, z_depth_quality_value);
            PlayerPrefs.Save();
        }
        if (!PlayerPrefs.HasKey(mission_difficulty))
        {
            // This writes the initializer value 2, which the load step below reads straight back.
            PlayerPrefs.SetInt(mission_difficulty, mission_difficulty_value);
            PlayerPrefs.Save();
        }
        if (!PlayerPrefs.HasKey(metro_speed))
        {
            // Both metro keys are set together to 0 when the metro speed key is missing.
            metro_speed_value = 0;
            PlayerPrefs.SetInt(metro_speed, metro_speed_value);
            metro_station_speed_value = 0;
            PlayerPrefs.SetInt(metro_station_speed, metro_station_speed_value);
        }


        // A missing Version key marks a first run. SavePrefs below writes Version, so later runs
        // take the else branch.
        if (!PlayerPrefs.HasKey(version))
        {
            //Initial settings
            antialiasing_value = 0;
            shadowquality_value = 1;
            // The second pair of assignments is the one that counts, so first-run defaults are
            // antialiasing 1 and shadow quality 2.
            antialiasing_value = 1;
            shadowquality_value = 2;
            fxvolume_value = 1;
            musicvolume_value = 0.5f;
            mission_complete_value = 0;
            cameraangle_value = 0.625f;
            PlayerPrefs.SetInt(mission_complete, mission_complete_value);
            PlayerPrefs.SetFloat(cameraangle, cameraangle_value);// same scale in settings as in the game.
            //these would no derive their proper defaults yet from the settings management, which we want to keep out of the MenuPlayerPrefs.
            PlayerPrefs.SetInt(available_points, 0);
            // The three saves persist the defaults and initializers set above, so the load step
            // below reads them back rather than PlayerPrefs' zero for a missing key.
            SavePrefs();
            SaveFreeplayPrefs();
            SaveMissionPrefs();
        }
        else
        {
            //Store the new version if version is changed
            if (PlayerPrefs.GetFloat(version) < version_value)
            {
                // The stored version is only ever raised. For example, a stored 0.9 becomes 0.915,
                // while a stored 0.92 is left as it is.
                PlayerPrefs.SetFloat(version, version_value);
            }
            if (!PlayerPrefs.HasKey(available_points))
            {
                // An existing install without the points key starts with 5000, whereas a fresh
                // install gets 0 from the first-run branch.
                PlayerPrefs.SetInt(available_points, 5000);
            }
        }

        //Load Preferences
        antialiasing_value = PlayerPrefs.GetInt(antialiasing);
        shadowquality_value = PlayerPrefs.GetInt(shadowquality);
        fxvolume_value = PlayerPrefs.GetFloat(fxvolume);
        musicvolume_value = PlayerPrefs.GetFloat(musicvolume);
        realistic_mode_value = PlayerPrefs.GetInt(realistic_mode);
        simple_terrain_shader_value = PlayerPrefs.GetInt(simple_terrain_shader);
        use_different_wagon_color_multiplier_value = PlayerPrefs.GetInt(use_different_wagon_color_multiplier);
        use_postprocess_value = PlayerPrefs.GetInt(use_postprocess);
        z_depth_quality_value = PlayerPrefs.GetInt(z_depth_quality);

        //get mission prefs
        mission_complete_value = PlayerPrefs.GetInt(mission_complete);
        // Missing mission keys read as 0, so a mission number of 0 is treated as the first
        // mission.
        mission_value = PlayerPrefs.GetInt(mission);
        time_of_day_missions_value = PlayerPrefs.GetInt(time_of_day_missions);
        sediment_missions_value = PlayerPrefs.GetInt(sediment_missions);
        if (mission_value == 0)
        {
            mission_value = 1;
        }

        //Get Freeplay prefs
        task_value = PlayerPrefs.GetInt(task);
        level_value = PlayerPrefs.GetInt(level);
        train_value = PlayerPrefs.GetInt(train);
        train_color_value = PlayerPrefs.GetInt(train_color);
        difficulty_value = PlayerPrefs.GetInt(difficulty);
        available_points_value = PlayerPrefs.GetInt(available_points);
        season_value = PlayerPrefs.GetInt(season);
        time_of_day_value = PlayerPrefs.GetInt(time_of_day);
        sediment_value = PlayerPrefs.GetInt(sediment);
        mission_difficulty_value = PlayerPrefs.GetInt(mission_difficulty);
        exeed_length_value = PlayerPrefs.GetInt(exeed_length);
        day_length_value = PlayerPrefs.GetInt(day_length);
        random_placement_value = PlayerPrefs.GetInt(random_placement);
        wagon_limit_value = PlayerPrefs.GetInt(wagon_limit);
        speeding_fines_value = PlayerPrefs.GetInt(speeding_fines);
        station_passenger_speed_value = PlayerPrefs.GetInt(station_passenger_speed);
        station_cargo_speed_value = PlayerPrefs.GetInt(station_cargo_speed);
        metro_speed_value = PlayerPrefs.GetInt(metro_speed);
        metro_station_speed_value = PlayerPrefs.GetInt(metro_station_speed);

        //get existing missions in scene
        for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
        {

            // mission_number_value starts at 0 and counts every build-settings scene whose path
            // contains "mission_"; three such scenes give 3.
            if (SceneUtility.GetScenePathByBuildIndex(i).Contains("mission_"))
            {
                mission_number_value += 1;
            }
        }

        // When the email key is missing, both keys are created with the empty initial strings.
        // Otherwise both are loaded, so the token is read only when an email key exists.
        if (!PlayerPrefs.HasKey(email))// create empty strings if they don't exist - should no longer be important after update anyways.
        {
            PlayerPrefs.SetString(email, email_value);
            PlayerPrefs.SetString(token, token_value);
        }
        else
        {
            email_value = PlayerPrefs.GetString(email);
            token_value = PlayerPrefs.GetString(token);
        }
        // The label needs the loaded version fields, so it is set at the end of Awake.
        SetVersionText();
    }
    private void Start()
    {
        // The server sync runs only when the WebSyncManager instance exists, so the menu still
        // works without it.
        if (WebSyncManager.WSM != null)
        {
            WebSyncManager.WSM.SaveToServerRun();
        }
    }
    /// <summary>
    /// Writes the general settings together with the current version and version string, then
    /// flushes to disk.
    /// </summary>
    public void SavePrefs()
    {
        PlayerPrefs.SetInt(z_depth_quality, z_depth_quality_value);
        PlayerPrefs.SetInt(antialiasing, antialiasing_value);
        PlayerPrefs.SetInt(shadowquality, shadowquality_value);
        PlayerPrefs.SetFloat(fxvolume, fxvolume_value);
        PlayerPrefs.SetFloat(musicvolume, musicvolume_value);
        PlayerPrefs.SetInt(realistic_mode, realistic_mode_value);
        PlayerPrefs.SetInt(simple_terrain_shader, simple_terrain_shader_value);
        PlayerPrefs.SetInt(use_different_wagon_color_multiplier, use_different_wagon_color_multiplier_value);
        PlayerPrefs.SetInt(use_postprocess, use_postprocess_value);
        // Save Version
        PlayerPrefs.SetFloat(version, version_value);
        PlayerPrefs.SetString(version_string, version_string_value);


        PlayerPrefs.Save();
    }
    /// <summary>
    /// Writes every freeplay field back under its key and flushes. This includes the metro speeds
    /// that Awake may have defaulted.
    /// </summary>
    public void SaveFreeplayPrefs()
    {
        // save freeplay menu prefs
        PlayerPrefs.SetInt(task, task_value);
        PlayerPrefs.SetInt(level, level_value);
        PlayerPrefs.SetInt(train, train_value);
        PlayerPrefs.SetInt(train_color, train_color_value);
        PlayerPrefs.SetInt(difficulty, difficulty_value);
        PlayerPrefs.SetInt(season, season_value);
        PlayerPrefs.SetInt(time_of_day, time_of_day_value);
        PlayerPrefs.SetInt(sediment, sediment_value);
        PlayerPrefs.SetInt(exeed_length, exeed_length_value);
        PlayerPrefs.SetInt(day_length, day_length_value);
        PlayerPrefs.SetInt(random_placement, random_placement_value);
        PlayerPrefs.SetInt(wagon_limit, wagon_limit_value);
        PlayerPrefs.SetInt(speeding_fines, speeding_fines_value);
        PlayerPrefs.SetInt(station_passenger_speed, station_passenger_speed_value);
        PlayerPrefs.SetInt(station_cargo_speed, station_cargo_speed_value);
        PlayerPrefs.SetInt(metro_speed, metro_speed_value);
        PlayerPrefs.SetInt(metro_station_speed, metro_station_speed_value);
        PlayerPrefs.Save();
    }
    /// <summary>
    /// The mission difficulty saved here is also the value Awake reads on the next start.
    /// </summary>
    public void SaveMissionPrefs()
    {
        // save mission menu prefs
        PlayerPrefs.SetInt(mission, mission_value);
        PlayerPrefs.SetInt(time_of_day_missions, time_of_day_missions_value);
        PlayerPrefs.SetInt(sediment_missions, sediment_missions_value);
        PlayerPrefs.SetInt(mission_difficulty, mission_difficulty_value);

        PlayerPrefs.Save();
    }
    public void SaveLoginPrefs(string _email, string _token)
    {
        // save Login data
        email_value = _email;
        token_value = _token;
        PlayerPrefs.SetString(email, email_value);
        PlayerPrefs.SetString(token, token_value);
        PlayerPrefs.Save();
    }
    /// <summary>
    /// This only sets the key and does not call PlayerPrefs.Save, so the value reaches disk on the
    /// next Save call.
    /// </summary>
    public void SaveAvailablePoints()
    {
        // save available points
        PlayerPrefs.SetInt(available_points, available_points_value);
    }
    /// <summary>
    /// Like SaveAvailablePoints, this sets points and completed missions without flushing.
    /// </summary>
    public void SaveSync()
    {
        // save syncing prefs
        PlayerPrefs.SetInt(available_points, available_points_value);
        PlayerPrefs.SetInt(mission_complete, mission_complete_value);
    }
    /// <summary>
    /// SaveCheat and SaveSkipMission both change mission_complete_value in memory and in
    /// PlayerPrefs without calling Save.
    /// </summary>
    public void SaveCheat()
    {
        // Set all levels to complete for testing
        mission_complete_value = 32;
        PlayerPrefs.SetInt(mission_complete, mission_complete_value);
    }
    public void SaveSkipMission()
    {
        // Set the next level to complete for testing
        mission_complete_value += 1;
        PlayerPrefs.SetInt(mission_complete, mission_complete_value);
    }
    void LateUpdate()
    {
    }
    void Update()
    {
        // Listening for escape/back key on Android
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            // GameObject.Find returns only active objects, so each check tests whether a panel is
            // currently shown. go_on lets only the first match handle the key, in this order:
            // mission menu, freeplay, GDPR dialog, login, settings, main menu.
            bool go_on = true;
            if (GameObject.Find("Panel_Mission_Menu"))
            {
                GameObject.Find("Panel_Mission_Menu").GetComponent<Mission_Menu>().Escape();
                go_on = false;
            }
            if (GameObject.Find("Panel_FreePlay_Menu") && go_on)
            {
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().Escape();
                go_on = false;
            }
            // While the GDPR dialog is open, the key is consumed even when no settings panel is
            // active. With settings open, it clicks the age or GDPR button of whichever sub-panel
            // is showing, or both if both are found.
            if (GameObject.Find("Panel_Dialog_GDPR") && go_on)
            {
                if (GameObject.Find("Panel_Settings_Menu"))
                {
                    if (GameObject.Find("Panel_Age"))
                    {
                        GameObject.Find("Button_1_Age").GetComponent<Button>().onClick.Invoke();
                    }
                    if (GameObject.Find("Panel_GDPR"))
                    {
                        GameObject.Find("Button_2_GDPR").GetComponent<Button>().onClick.Invoke();
                    }
                }
                go_on = false;
            }
            if (GameObject.Find("Panel_Login_Register") && go_on)
            {
                // The login panel's Escape goes to the WebSyncManager on the ad object rather than
                // to the panel itself.
                Advertisment.AD.gameObject.GetComponent<WebSyncManager>().Escape();
                go_on = false;
            }
            if (GameObject.Find("Panel_Settings_Menu") && go_on)
            {
                GameObject.Find("Button_Back_from_Settings").GetComponent<Button>().onClick.Invoke();
                go_on = false;
            }
            if (GameObject.Find("Panel_Menu") && go_on)
            {
                // Panel_Menu handles the key only when none of the panels above is open.
                GameObject.Find("Panel_Menu").GetComponent<Panel_Menu>().Escape();
            }

        }
    }
    public void SetToPro()
    {
        // Once Button_Ad is deactivated, Find no longer returns it, so repeated calls skip the
        // hide step and only refresh the label.
        if (Advertisment.AD.Is_Pro)
        {
            //only do this if not done already.
            if (GameObject.Find("Button_Ad"))
            {
                GameObject.Find("Button_Ad").SetActive(false);
            }
            SetVersionText();
        }
    }
    public void SetVersionText()
    {
        // Only the main_menu scene has this label; in other scenes the method does nothing.
        if (SceneManager.GetActiveScene().name == "main_menu")
        {
            // The version is read from the MenuPlayerPrefs on the object named Canvas, so this
            // expects the component to sit on Canvas. The label reads, for example, v0.915b.
            GameObject.Find("Canvas").transform.Find("Panel_Menu").transform.Find("Text_version").GetComponent<Text>().text = "v" + GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().version_value.ToString("0.000") + GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().version_string_value;
            if (Advertisment.AD.Is_Pro)//only update if the information will be displayed anyways. Could be saved, but likely not important enough to care.
            {
                // This appends to the text just written, giving v0.915b_Pro.
                GameObject.Find("Canvas").transform.Find("Panel_Menu").transform.Find("Text_version").GetComponent<Text>().text = GameObject.Find("Canvas").transform.Find("Panel_Menu").transform.Find("Text_version").GetComponent<Text>().text + "_Pro";
            }
        }
    }
}
