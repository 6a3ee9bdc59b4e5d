/*
 * Runs the main menu: one copy of this component sits on each menu button, and its click handler
 * chooses what to do from the name of the GameObject it is on. Clicks switch panels under Canvas,
 * pass choices on to Mission_Menu or FreePlay_Menu, save settings through MenuPlayerPrefs, and
 * load game scenes. Awake hooks up the listener, resets time, and reopens the mission panel when a
 * return_in_menu link is left over from the scene before. Inactive panels are reached through
 * canvas.transform.Find, while GameObject.Find only finds active objects, so many cases depend on
 * which panel is showing at the moment.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.Rendering;

/// <summary>
/// Each button in the menu carries its own instance, so fields such as cheatcount and
/// first_mission_open belong to that one button, not to the whole menu.
/// </summary>
public class Main_menu : MonoBehaviour
{
    /// <summary>
    /// The Button on this same GameObject; Awake adds onClick to it as a listener, so the name
    /// switch in onClick runs for this button only.
    /// </summary>
    private Button btn;
    /// <summary>
    /// Cached once in Awake; Find on its transform reaches child panels even while they are
    /// inactive, unlike GameObject.Find.
    /// </summary>
    GameObject canvas;
    /// <summary>
    /// Set only when an object named return_in_menu_link exists when Awake runs; otherwise it stays
    /// null and the mission-return branch is skipped.
    /// </summary>
    GameObject returnobj;
    /// <summary>
    /// Text colours that set_difficulty_color gives to the selected difficulty label (on) and to
    /// the other two (off).
    /// </summary>
    private Color difficulty_on_color;
    private Color difficulty_off_color;
    /// <summary>
    /// Found by name in Awake and used by nearly every click case to play the shared click sound
    /// before doing its work.
    /// </summary>
    AudioManagerMenu audiomanager;
    /// <summary>
    /// Ensures the mission panel takes the saved mission_value only the first time this button
    /// opens it, so later opens keep the mission the player browsed to.
    /// </summary>
    private bool first_mission_open;
    /// <summary>
    /// Counts clicks on the cheat button; SaveCheat runs only on the fifth click, because later
    /// clicks push the count past 5 and the equality test never matches again.
    /// </summary>
    private int cheatcount;
    void Awake()
    {
        // Hands screen dimming back to the system setting, so the menu does not keep the display
        // awake the way a game scene might.
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        // Time.timeScale is global and survives scene loads, so if the last scene was paused the
        // menu would stay frozen without this reset to 1.
        Time.timeScale = 1;
        audiomanager = GameObject.Find("AudioManager").GetComponent<AudioManagerMenu>();
        btn = gameObject.GetComponent<Button>();
        // Every button registers the same handler; onClick then branches on gameObject.name, so a
        // button's behaviour is decided by its scene name alone.
        btn.onClick.AddListener(onClick);
        canvas = GameObject.Find("Canvas");
        returnobj = GameObject.Find("return_in_menu_link");
        if (returnobj != null)
        {
            // The scene name comes from the carried-over link; only names containing "mission"
            // trigger the jump back to the mission list.
            string scene_name = returnobj.GetComponent<return_in_menu>().scene_name;
            if (scene_name.Contains("mission"))
            {
                // Removing the prefix must leave a plain integer, or int.Parse throws; for example
                // "mission_7" becomes "7", which parses to 7.
                scene_name = scene_name.Replace("mission_", "");
                int mission_number = int.Parse(scene_name);
                canvas.transform.Find("Panel_Mission_Menu").gameObject.SetActive(true);
                // The panel is set to the next mission, so returning from mission 7 shows mission
                // 8. The mission panel is shown and the main panel hidden, skipping the top menu.
                canvas.transform.Find("Panel_Mission_Menu").GetComponent<Mission_Menu>().mission = mission_number + 1;
                canvas.transform.Find("Panel_Menu").gameObject.SetActive(false);
                // The link object is removed once its scene name has been used to reopen the
                // mission panel.
                DestroyObject(returnobj);
            }
        }
    }
    /// <summary>
    /// Builds the version label from MenuPlayerPrefs. version_value is formatted to three decimals
    /// and the string suffix is added, so 1.5 with suffix "b" gives "v1.500b". Does nothing when
    /// Text_version is not active.
    /// </summary>
    public void SetVersionText()
    {
        if (GameObject.Find("Text_version"))
        {
            GameObject.Find("Text_version").GetComponent<Text>().text = "v" + GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().version_value.ToString("0.000") + GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().version_string_value;
            // A Pro build gets "_Pro" added after the suffix, for example "v1.500b_Pro". This
            // needs an active object named Adv that carries Advertisment.
            if (GameObject.Find("Adv").GetComponent<Advertisment>().Is_Pro)
            {
                GameObject.Find("Text_version").GetComponent<Text>().text += "_Pro";
            }
        }
    }
    /// <summary>
    /// Colours the three difficulty labels: the one matching difficulty 0, 1 or 2 gets the on
    /// colour and the others the off colour. Any other value leaves all three in the off colour.
    /// All three buttons must be active for GameObject.Find to reach them.
    /// </summary>
    public void set_difficulty_color(int difficulty)
    {
        GameObject.Find("Button_Easy").GetComponentInChildren<Text>().color = difficulty==0?difficulty_on_color:difficulty_off_color;
        GameObject.Find("Button_Medium").GetComponentInChildren<Text>().color = difficulty==1?difficulty_on_color:difficulty_off_color;
        GameObject.Find("Button_Hard").GetComponentInChildren<Text>().color = difficulty==2?difficulty_on_color:difficulty_off_color;
    }
    /// <summary>
    /// Central dispatcher. The switch on this button's GameObject name picks one action. Names not
    /// listed fall to default and do nothing, not even the click sound.
    /// </summary>
    void onClick()
    {
        switch (gameObject.name)
        {
            // Hidden trigger with no click sound; only the fifth click saves the cheat flag
            // through MenuPlayerPrefs.
            case "Button_Cheat":
                cheatcount++;
                if (cheatcount == 5)
                    GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().SaveCheat();
                break;
            case "Button_Missions":
                audiomanager.Play_UI_Sound(audiomanager.click);
                // On the first open the mission panel is seeded from saved progress. After that
                // the flag keeps whatever mission the player last browsed to within this menu
                // session.
                if (!first_mission_open)
                {
                    canvas.transform.Find("Panel_Mission_Menu").GetComponent<Mission_Menu>().mission = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().mission_value;
                    first_mission_open = true;
                }
                canvas.transform.Find("Panel_Mission_Menu").gameObject.SetActive(true);
                canvas.transform.Find("Panel_Menu").gameObject.SetActive(false);
                break;
            case "Button_FreePlay":
                audiomanager.Play_UI_Sound(audiomanager.click);
                // check_lock is called only once the FreePlay panel reports it has started, which
                // happens before the panel is made active.
                if (canvas.transform.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().started)
                    canvas.transform.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().check_lock();
                canvas.transform.Find("Panel_FreePlay_Menu").gameObject.SetActive(true);
                canvas.transform.Find("Panel_Menu").gameObject.SetActive(false);
                break;
            case "Button_Settings":
                audiomanager.Play_UI_Sound(audiomanager.click);
                canvas.transform.Find("Panel_Settings_Menu").gameObject.SetActive(true);
                canvas.transform.Find("Panel_Menu").gameObject.SetActive(false);
                break;
            
            // Application.Quit ends the player; it has no effect inside the editor.
            case "Button_Exit":
                audiomanager.Play_UI_Sound(audiomanager.click);
                Application.Quit();
                break;
            case "Button_Ad":
                audiomanager.Play_UI_Sound(audiomanager.click);
                Application.OpenURL("https://apps.apple.com/us/app/sample-app-pro/id0000000000");
                break;
            // Closes the mission list and returns to the main panel. FreePlay and Settings have
            // their own back buttons below.
            case "Button_Back":
                audiomanager.Play_UI_Sound(audiomanager.click);
                canvas.transform.Find("Panel_Mission_Menu").gameObject.SetActive(false);
                canvas.transform.Find("Panel_Menu").gameObject.SetActive(true);
                break;
            case "Button_Back_from_FreePlay":
                audiomanager.Play_UI_Sound(audiomanager.click);
                canvas.transform.Find("Panel_FreePlay_Menu").gameObject.SetActive(false);
                canvas.transform.Find("Panel_Menu").gameObject.SetActive(true);
                break;
            // Only hides the load overlay; the FreePlay panel under it stays visible, so no panel
            // is switched back on here.
            case "Button_Back_from_Load":
                audiomanager.Play_UI_Sound(audiomanager.click);
                canvas.transform.Find("Panel_Load").gameObject.SetActive(false);
                break;
            case "Button_Back_from_Settings":
                // Copies every settings control into MenuPlayerPrefs before SavePrefs, so the save
                // writes current values. Quality sliders are cast to int, dropping any fraction.
                // Toggles become 1 for on and 0 for off through Convert.ToInt32.
                GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().antialiasing_value = (int)GameObject.Find("Slider_Antialiasing").GetComponent<Slider>().value;
                GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().shadowquality_value = (int)GameObject.Find("Slider_ShadowQuality").GetComponent<Slider>().value;
                GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().fxvolume_value = GameObject.Find("Slider_FXVolume").GetComponent<Slider>().value;
                GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().musicvolume_value = GameObject.Find("Slider_MusicVolume").GetComponent<Slider>().value;
                GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().realistic_mode_value = System.Convert.ToInt32(GameObject.Find("Toggle_Realistic_Mode").GetComponent<Toggle>().isOn);
                GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().simple_terrain_shader_value = System.Convert.ToInt32(GameObject.Find("Toggle_TerrainShader").GetComponent<Toggle>().isOn);
                GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().use_postprocess_value = System.Convert.ToInt32(GameObject.Find("Toggle_PostProcess").GetComponent<Toggle>().isOn);
                GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().use_different_wagon_color_multiplier_value = System.Convert.ToInt32(GameObject.Find("Toggle_ColorMultiplier").GetComponent<Toggle>().isOn);
                GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().z_depth_quality_value = System.Convert.ToInt32(GameObject.Find("Toggle_ZDepthQuality").GetComponent<Toggle>().isOn);
                GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().SavePrefs();
                // The new FX volume is applied before the click sound plays, so the click already
                // uses it. The settings panel is hidden only at the end because GameObject.Find
                // cannot reach its sliders once it is inactive.
                audiomanager.setFXVolume(GameObject.Find("Slider_FXVolume").GetComponent<Slider>().value);
                audiomanager.Play_UI_Sound(audiomanager.click);
                canvas.transform.Find("Panel_Settings_Menu").gameObject.SetActive(false);
                canvas.transform.Find("Panel_Menu").gameObject.SetActive(true);
                break;
            case "Button_Prev_Language":
                audiomanager.Play_UI_Sound(audiomanager.click);
                // The language switch is passed to Settings_Menu, which must be active for
                // GameObject.Find to find it.
                GameObject.Find("Panel_Settings_Menu").GetComponent<Settings_Menu>().prev_language();
                break;
            case "Button_Next_Language":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_Settings_Menu").GetComponent<Settings_Menu>().next_language();
                break;
            case "Button_Privacy_Settings":
                audiomanager.Play_UI_Sound(audiomanager.click);
                // Picks a privacy page in three steps: first whether ads are off (noadv), then
                // whether the build is the Chinese one, then whether the current language is
                // "Russian". The Chinese branch ignores language.
                if(Advertisment.AD.noadv)
                {
                    if(GameObject.Find("Canvas").GetComponent<LocalizeMain>().GetLanguage()=="Russian")
                        Application.OpenURL("http://policy-host.example/privacy_policy_ru.html");
                    else
                        Application.OpenURL("http://policy-host.example/privacy_policy.html");
                }
                else
                {
                    if(Advertisment.AD.Is_Chinese)
                        Application.OpenURL("https://publisher-host.example/electric_trains_yszc.txt");
                    else
                    {
                        if(GameObject.Find("Canvas").GetComponent<LocalizeMain>().GetLanguage()=="Russian")
                            Application.OpenURL("http://policy-host.example/et_privacy_policy_ru.html");
                        else
                            Application.OpenURL("http://policy-host.example/et_privacy_policy.html");
                    }
                }
                break;
            case "Button_Privacy_Protection_Settings":
                audiomanager.Play_UI_Sound(audiomanager.click);
                // Opens the consent dialog at its age step: the age panel is shown and the consent
                // panel hidden. The language is then applied again so the newly shown texts are
                // localized.
                GameObject.Find("Canvas").transform.Find("Panel_Dialog_GDPR").gameObject.SetActive(true);
                GameObject.Find("Image_DIALOG_GDPR").transform.Find("Panel_Age").gameObject.SetActive(true);
                GameObject.Find("Image_DIALOG_GDPR").transform.Find("Panel_GDPR").gameObject.SetActive(false);
                GameObject.Find("Canvas").GetComponent<LocalizeMain>().SetCurrentLanguage(LocalDictionary.CurrentLanguage);
                // In the GooglePlayVersion build the age field is filled with the saved age_value,
                // so the player sees the earlier answer.
                if(Advertisment.AD.GooglePlayVersion)
                    GameObject.Find("InputField_Age").GetComponent<InputField>().text=Advertisment.AD.age_value.ToString();
                break;
            case "Button_TimeOfDay_Random_Missions":
                audiomanager.Play_UI_Sound(audiomanager.click);
                // Uses 3 on the mission panel, the same value the FreePlay random button passes to
                // its own set_time_of_day.
                GameObject.Find("Panel_Mission_Menu").GetComponent<Mission_Menu>().set_time_of_day(3);
                break;
            case "Button_Weather_Missions":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_Mission_Menu").GetComponent<Mission_Menu>().set_sediment();
                break;
            // Builds the scene name from the selected mission, for example 12 gives "Mission_12".
            case "Button_Start":
                audiomanager.Play_UI_Sound(audiomanager.click);
                string mission = "Mission_" + GameObject.Find("Panel_Mission_Menu").GetComponent<Mission_Menu>().mission.ToString();
                // Missions below 27 get 60 wagons and the rest get 100, so mission 26 uses 60 and
                // mission 27 uses 100.
                if(GameObject.Find("Panel_Mission_Menu").GetComponent<Mission_Menu>().mission<27)
                    DataSettings.DS.SetWagonCount(60);
                else
                    DataSettings.DS.SetWagonCount(100);
                GameObject.Find("Panel_Mission_Menu").GetComponent<Mission_Menu>().set_play_not_pressed();
                // Start, Back and Skip (if Skip is active) are disabled so no second click can act
                // while the new scene loads.
                GameObject.Find("Button_Start").GetComponent<Button>().interactable = false;
                GameObject.Find("Button_Back").GetComponent<Button>().interactable = false;
                if(GameObject.Find("Button_Skip"))
                    GameObject.Find("Button_Skip").GetComponent<Button>().interactable =false;
                // The chosen mission is saved before LoadScene replaces the menu scene. The next
                // menu visit then opens at this mission through first_mission_open.
                GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().mission_value = GameObject.Find("Panel_Mission_Menu").GetComponent<Mission_Menu>().mission;
                GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().SaveMissionPrefs();
                SceneManager.LoadScene(mission);
                break;
            case "Button_Skip":
                audiomanager.Play_UI_Sound(audiomanager.click);
                // The rewarded ad is shown only if one is already loaded; otherwise this click
                // only plays the sound.
                if(Advertisment.AD.RewardedAdIsLoaded())
                    Advertisment.AD.ShowRewardedAd();
                break;
            case "Button_Skip_test":
                audiomanager.Play_UI_Sound(audiomanager.click);
                // Skips the mission straight through Mission_Menu without any ad.
                GameObject.Find("Panel_Mission_Menu").GetComponent<Mission_Menu>().skip_mission();
                break;
            case "Button_Next":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_Mission_Menu").GetComponent<Mission_Menu>().next_mission();
                break;
            case "Button_Prev":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_Mission_Menu").GetComponent<Mission_Menu>().prev_mission();
                break;
            case "Button_Mission_Easy":
                audiomanager.Play_UI_Sound(audiomanager.click);
                // Mission difficulty uses the same 0, 1, 2 scale as FreePlay difficulty, but the
                // call goes to Mission_Menu.
                GameObject.Find("Panel_Mission_Menu").GetComponent<Mission_Menu>().set_difficulty_color(0);
                break;
            case "Button_Mission_Medium":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_Mission_Menu").GetComponent<Mission_Menu>().set_difficulty_color(1);
                break;
            case "Button_Mission_Hard":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_Mission_Menu").GetComponent<Mission_Menu>().set_difficulty_color(2);
                break;
            case "Button_Next_FreePlay":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().next_level();
                break;
            case "Button_Prev_FreePlay":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().prev_level();
                break;
            case "Button_Next_Task":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().next_task();
                break;
            case "Button_Prev_Task":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().prev_task();
                break;
            case "Button_Next_Train":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().next_train();
                break;
            case "Button_Prev_Train":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().prev_train();
                break;
            case "Button_Easy":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().set_difficulty_color(0);
                break;
            case "Button_Medium":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().set_difficulty_color(1);
                break;
            case "Button_Hard":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().set_difficulty_color(2);
                break;
            case "Button_Start_FreePlay":
                audiomanager.Play_UI_Sound(audiomanager.click);
                // All FreePlay action buttons are disabled first so the start cannot run twice
                // while the level loads. Load is disabled only if it is active.
                GameObject.Find("Button_Start_FreePlay").GetComponent<Button>().interactable = false;
                GameObject.Find("Button_Back_from_FreePlay").GetComponent<Button>().interactable = false;
                if(GameObject.Find("Button_Load_FreePlay"))
                    GameObject.Find("Button_Load_FreePlay").GetComponent<Button>().interactable =false;
                GameObject.Find("Button_Options_FreePlay").GetComponent<Button>().interactable =false;
                // Freeplay_link is marked DontDestroyOnLoad so it survives the scene change and
                // carries the player's choices into the level scene.
                DontDestroyOnLoad(GameObject.Find("Freeplay_link").gameObject);
                // The train index picks the entry in trains.train that gives the name and power
                // type sent to the link.
                int trainnumber = GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().train;
                GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().task = GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().taskkey;
                GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().train = GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().trains.train[trainnumber].name;
                // The link gets train_color_number while the saved prefs below get
                // train_color_number_real; the two colour fields are kept apart here.
                GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().train_color_version = GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().train_color_number;           
                GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().train_power_type = GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().trains.train[trainnumber].powertype;
                GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().difficulty = GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().difficulty;
                GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().season = GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().season;
                GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().time_of_day = GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().timeOfDay;
                GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().sediment = GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().sediment;
                int levelnumber = GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().level;
                // The same selections are also written to MenuPlayerPrefs and saved, so the
                // FreePlay menu reopens with them next time.
                GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().task_value = GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().task;
                GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().level_value = GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().level;
                GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().train_value = GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().train;
                GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().train_color_value = GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().train_color_number_real;
                GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().difficulty_value = GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().difficulty;
                GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().season_value = GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().season;
                GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().time_of_day_value = GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().timeOfDay;
                GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().sediment_value = GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().sediment;
                GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().SaveFreeplayPrefs();
                // A new save is started under the level name before the scene loads, and the wagon
                // limit comes from the panel's setting. The scene loaded is the same levelname
                // used for NewGame.
                GameObject.Find("DataPersistenceManager").GetComponent<DataPersistenceManager>().NewGame(GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().levels.level[levelnumber].levelname);
                DataSettings.DS.SetWagonCount(GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().GetMaxWagonCountSetting());
                SceneManager.LoadScene(GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().levels.level[levelnumber].levelname);
                break;
            case "Button_Load_FreePlay":
                audiomanager.Play_UI_Sound(audiomanager.click);
                // Opens the load overlay on top of the FreePlay panel; Button_Back_from_Load
                // closes it.
                canvas.transform.Find("Panel_Load").gameObject.SetActive(true);
                break;                
            case "Button_Login_Logout":
                audiomanager.Play_UI_Sound(audiomanager.click);
                canvas.transform.Find("Panel_Login_Register").gameObject.SetActive(true);
                // After the login panel is made active, WebSyncManager is told through
                // OnWindowOpen that the window has opened.
                WebSyncManager.WSM.OnWindowOpen();
                break;
            // Colour buttons 1 to 8 each pass their own number to set_train_color.
            case "Button_Color_1":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().set_train_color(1);
                break;
           case "Button_Color_2":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().set_train_color(2);
                break;
            case "Button_Color_3":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().set_train_color(3);
                break;
            case "Button_Color_4":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().set_train_color(4);
                break;
            case "Button_Color_5":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().set_train_color(5);
                break;
            case "Button_Color_6":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().set_train_color(6);
                break;
            case "Button_Color_7":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().set_train_color(7);
                break;
            case "Button_Color_8":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().set_train_color(8);
                break;
            // Plays no click sound. Points below the price open the not-enough window; equal or
            // more opens the buy window, so 100 points against a price of 100 can buy.
            case "Button_Buy_Train":
                if (GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().available_points_value< GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().price)
                    GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().not_enough_points_window();
                else
                    GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().unlock_train_by_buy_window();
                break;
            // Seasons are coded 0 summer, 1 autumn, 2 winter, 3 spring.
            case "Button_Season_Summer":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().set_season(0);
                break;
            case "Button_Season_Autumn":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().set_season(1);
                break;
            case "Button_Season_Winter":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().set_season(2);
                break;
            case "Button_Season_Spring":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().set_season(3);
                break;
            // Time of day is coded 0 day, 1 sunset, 2 night, 3 random.
            case "Button_TimeOfDay_Day":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().set_time_of_day(0);
                break;
            case "Button_TimeOfDay_Sunset":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().set_time_of_day(1);
                break;
            case "Button_TimeOfDay_Night":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().set_time_of_day(2);
                break;
            case "Button_TimeOfDay_Random":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().set_time_of_day(3);
                break;
            case "Button_Weather":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().set_sediment();
                break;
            case "Button_Age_Substact":
                audiomanager.Play_UI_Sound(audiomanager.click);
                Button_Age_Substact();
                break;
            case "Button_Age_Add":
                audiomanager.Play_UI_Sound(audiomanager.click);
                Button_Age_Add();
                break;
            case "Button_1_Age":
                audiomanager.Play_UI_Sound(audiomanager.click);
                Button_Age_Ok();
                break;
            case "Button_1_GDPR":
                audiomanager.Play_UI_Sound(audiomanager.click);
                Button_Yes_GDPR();
                break;
            case "Button_2_GDPR":
                audiomanager.Play_UI_Sound(audiomanager.click);
                Button_No_GDPR();
                break;
            case "Button_Soc_Discord":
                audiomanager.Play_UI_Sound(audiomanager.click);
                Application.OpenURL("https://discord.gg/sampleinvite");
                break;
            case "Button_Soc_Youtube":
                audiomanager.Play_UI_Sound(audiomanager.click);
                Application.OpenURL("https://www.youtube.com/@sample-channel");
                break;
            case "Button_Soc_Telegram":
                audiomanager.Play_UI_Sound(audiomanager.click);
                Application.OpenURL("https://t.me/sample_channel");
                break;
            case "Button_Soc_Vk":
                audiomanager.Play_UI_Sound(audiomanager.click);
                Application.OpenURL("https://vk.com/sample_group");
                break;
            case "Button_Soc_Rutube":
                audiomanager.Play_UI_Sound(audiomanager.click);
                Application.OpenURL("https://rutube.ru/channel/00000000/");
                break;
            // Refusing the terms on the Chinese start panel closes the application.
            case "CQ_Button_Refuse":
                audiomanager.Play_UI_Sound(audiomanager.click);
                Application.Quit();
                break;
            case "CQ_Button_Apply":
                audiomanager.Play_UI_Sound(audiomanager.click);
                // Accepting records the choice through MenuChineseStart and then hides the
                // question panel.
                GameObject.Find("Canvas").transform.Find("Chinese_Panels").GetComponent<MenuChineseStart>().AcceptTerms();
                GameObject.Find("Canvas").transform.Find("Chinese_Panels").transform.Find("Panel_Chinese_Question").gameObject.SetActive(false);                
                break;
            case "Button_Options_FreePlay":
                audiomanager.Play_UI_Sound(audiomanager.click);
                // set_options runs before the options panel is shown, and get_options (below)
                // before it is hidden. The language is re-applied because the panel's texts have
                // just become active.
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().set_options();
                canvas.transform.Find("Panel_Freeplay_Options").gameObject.SetActive(true);
                GameObject.Find("Canvas").GetComponent<LocalizeMain>().SetCurrentLanguage(LocalDictionary.CurrentLanguage);
                break;
            case "Button_Close_Options":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().get_options();
                canvas.transform.Find("Panel_Freeplay_Options").gameObject.SetActive(false);
                break;
            case "Panel_Message_Button":
                audiomanager.Play_UI_Sound(audiomanager.click);
                // Closes the dialog message through the Panel_Menu component on Canvas.
                GameObject.Find("Canvas").transform.Find("Panel_Menu").GetComponent<Panel_Menu>().DialogMessageClose();
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Forces English whatever the system language is. Resources.FindObjectsOfTypeAll also returns
    /// inactive objects, so texts and images on hidden panels are refreshed too.
    /// </summary>
    public void SetLanguage()
    {
        LocalDictionary.CurrentLanguage = SystemLanguage.English.ToString();
        LocalizeText[] allLocalizeText = Resources.FindObjectsOfTypeAll<LocalizeText>();
        LocalizeImage[] allLocalizeImage = Resources.FindObjectsOfTypeAll<LocalizeImage>();
        for (int i = 0; i < allLocalizeText.Length; i++)
        {
            allLocalizeText[i].UpdateLocale();
        }
        for (int i = 0; i < allLocalizeImage.Length; i++)
        {
            allLocalizeImage[i].UpdateLocale();
        }
    }
    /// <summary>
    /// Decreases the age field by one, down to 1. Empty text counts as 100, so the first press
    /// shows 99; 50 becomes 49, and 1 stays 1. Any text that is not an integer makes int.Parse
    /// throw.
    /// </summary>
    void Button_Age_Substact()
    {
        string age = GameObject.Find("InputField_Age").GetComponent<InputField>().text;
        if(age=="")
            age = "100";
        int age_i = int.Parse(age);
        if(age_i>1)
            age_i--;
        GameObject.Find("InputField_Age").GetComponent<InputField>().text=age_i.ToString();      
    }    
    /// <summary>
    /// Increases the age field by one, up to 99. Empty text counts as 0, so the first press shows
    /// 1; 98 becomes 99, and 99 stays 99.
    /// </summary>
    void Button_Age_Add()
    {
        string age = GameObject.Find("InputField_Age").GetComponent<InputField>().text;
        if(age=="")
           age = "0";
        int age_i = int.Parse(age);
        if(age_i<99)
            age_i++;
        GameObject.Find("InputField_Age").GetComponent<InputField>().text=age_i.ToString();      
    }    
    /// <summary>
    /// Moves from the age step to the consent step only for ages 1 to 99. Empty text returns at
    /// once, and 0 or 100 and above leave the age panel showing.
    /// </summary>
    void Button_Age_Ok()
    {
        string age = GameObject.Find("InputField_Age").GetComponent<InputField>().text;
        if(age=="")
            return;
        int age_i = int.Parse(age);
        if(age_i>0&&age_i<100)
        {       
            GameObject.Find("Image_DIALOG_GDPR").transform.Find("Panel_Age").gameObject.SetActive(false);
            GameObject.Find("Image_DIALOG_GDPR").transform.Find("Panel_GDPR").gameObject.SetActive(true);
            GameObject.Find("Canvas").GetComponent<LocalizeMain>().SetCurrentLanguage(LocalDictionary.CurrentLanguage);
        }
    }
    /// <summary>
    /// Saves the typed age with false as the second argument, then hides the dialog. The age is
    /// read through the Panel_Age path, so that panel must still exist under Image_DIALOG_GDPR.
    /// </summary>
    void Button_Yes_GDPR()
    {
        int age = int.Parse(GameObject.Find("Image_DIALOG_GDPR").transform.Find("Panel_Age").transform.Find("InputField_Age").GetComponent<InputField>().text);
        Advertisment.AD.SaveRegionPrefs(age, false);
        // Ads start only when the dialog was not opened from Settings; canvas.transform.Find can
        // see the settings panel even when it is inactive, so activeSelf is checked.
        if(!canvas.transform.Find("Panel_Settings_Menu").gameObject.activeSelf)
            Advertisment.AD.Init_Ads();
        GameObject.Find("Panel_Dialog_GDPR").gameObject.SetActive(false); 
        // When the dialog was opened from an active Settings panel in the GooglePlayVersion build,
        // the privacy options form is shown as well.
        if(GameObject.Find("Panel_Settings_Menu") && Advertisment.AD.GooglePlayVersion)
             Advertisment.AD.ShowPrivacyOptionsForm();
    }   
    /// <summary>
    /// Same order as Button_Yes_GDPR, but SaveRegionPrefs gets true as its second argument: save
    /// the age, start ads unless Settings is open, hide the dialog, then maybe show the privacy
    /// form.
    /// </summary>
    void Button_No_GDPR()
    {
        int age = int.Parse(GameObject.Find("Image_DIALOG_GDPR").transform.Find("Panel_Age").transform.Find("InputField_Age").GetComponent<InputField>().text);
        Advertisment.AD.SaveRegionPrefs(age, true);
        if(!canvas.transform.Find("Panel_Settings_Menu").gameObject.activeSelf)
            Advertisment.AD.Init_Ads();
        GameObject.Find("Panel_Dialog_GDPR").gameObject.SetActive(false); 
        if(GameObject.Find("Panel_Settings_Menu") && Advertisment.AD.GooglePlayVersion)
            Advertisment.AD.ShowPrivacyOptionsForm();        
    }   
}
