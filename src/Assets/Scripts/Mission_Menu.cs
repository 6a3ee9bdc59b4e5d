/*
 * Drives the career-missions panel: it keeps the shown mission between 1 and the last open one,
 * shows it with Prev, Next and Skip buttons, and toggles difficulty, random time of day and
 * sediment. Start reads the saved values from the MenuPlayerPrefs on "Canvas" and caches the text,
 * button images and sprites that show_mission and the toggles use. Only after Start has run does
 * OnEnable refresh the panel. set_play_not_pressed hands the chosen options back to
 * MenuPlayerPrefs. skip_mission records a skip there and then asks WebSyncManager to save.
 */
using UnityEngine;
using UnityEngine.UI;

//career missions panel ("Panel_Mission_Menu"), the twin of FreePlay_Menu; Main_menu starts the mission "Mission_" + mission
public class Mission_Menu : MonoBehaviour
{
    /// <summary>
    /// The mission shown, counted from 1; show_mission pulls it back into range whenever the
    /// completed count changes.
    /// </summary>
    public int mission = 1;
    /// <summary>
    /// Count of missions from MenuPlayerPrefs; 0 or less leaves last_open_mission without an upper
    /// cap.
    /// </summary>
    public int mission_number;
    /// <summary>
    /// Cached copy of MenuPlayerPrefs.mission_complete_value, read again before each use because a
    /// skip can change it.
    /// </summary>
    public int mission_complete;

    /// <summary>
    /// 0 easy, 1 medium, 2 hard, matching the three buttons coloured in set_difficulty_color.
    /// </summary>
    [HideInInspector]
    public int difficulty;

    /// <summary>
    /// 0 means the mission's own time; any other value is the time chosen with the random button.
    /// </summary>
    public int timeOfDay;
    public int sediment;

    /// <summary>
    /// Unity runs OnEnable before Start on the first enable, when mission_text is still null, so
    /// OnEnable waits for this flag.
    /// </summary>
    public bool started = false;

    Text mission_text;

    Image sediment_button;
    Image timeOfDay_random_button;
    /// <summary>
    /// The same two sprites mark the on and off state of both toggle buttons.
    /// </summary>
    Sprite season_active_image;
    Sprite season_not_active_image;

    public Color difficulty_on_color = new Color(1f, 238f / 255f, 46f / 255f);
    public Color difficulty_off_color = new Color(121f / 255f, 113f / 255f, 22f / 255f);

    public void Escape()
    {
        GameObject.Find("Canvas").transform.Find("Panel_Mission_Menu").gameObject.SetActive(false);
        GameObject.Find("Canvas").transform.Find("Panel_Menu").gameObject.SetActive(true);
    }

    //the last mission that may be played: the one after the last completed (PlayerPrefs "MissionComplete"), if the game has it
    int last_open_mission()
    {
        // With 4 completed and 10 missions this gives 5; with 10 completed it gives 11, capped to
        // 10; with mission_number 0 it stays 11.
        int last_open = mission_complete + 1;
        if (mission_number > 0 && last_open > mission_number)
        {
            last_open = mission_number;
        }
        return last_open;
    }

    void show_mission()
    {
        mission_complete = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().mission_complete_value;
        // The upper clamp runs before the lower one, so 1 wins if last_open_mission ever falls
        // below 1.
        if (mission > last_open_mission())
        {
            mission = last_open_mission();
        }
        if (mission < 1)
        {
            mission = 1;
        }

        mission_text.text = mission.ToString();

        // Prev is hidden on mission 1 and Next on the last open mission, so the buttons never lead
        // out of range.
        transform.Find("Button_Prev").gameObject.SetActive(mission > 1);
        transform.Find("Button_Next").gameObject.SetActive(mission < last_open_mission());

        //only the mission that is not yet completed can be skipped
        bool can_skip = mission == mission_complete + 1;
        // Each skip button is touched only if it exists under this panel.
        if (transform.Find("Button_Skip"))
        {
            transform.Find("Button_Skip").gameObject.SetActive(can_skip);
        }
        if (transform.Find("Button_Skip_test"))
        {
            transform.Find("Button_Skip_test").gameObject.SetActive(can_skip);
        }
    }

    public void next_mission()
    {
        // Reading the value again lets Next reach a mission opened by a skip that just happened.
        mission_complete = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().mission_complete_value;
        if (mission < last_open_mission())
        {
            mission++;
        }
        show_mission();
    }

    public void prev_mission()
    {
        if (mission > 1)
        {
            mission--;
        }
        show_mission();
    }

    public void skip_mission_invoke()
    {
        Invoke("skip_mission", 0f);
    }

    public void skip_mission()
    {
        mission_complete = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().mission_complete_value;
        // Only the first uncompleted mission can be skipped; any other mission returns without
        // saving.
        if (mission != mission_complete + 1) return;

        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().SaveSkipMission();
        // next_mission reads mission_complete again, so if SaveSkipMission raised the saved value,
        // the panel moves on to the newly opened mission.
        next_mission();
        WebSyncManager.WSM.SaveToServerRun();
    }

    public void set_difficulty_color(int setDifficulty)
    {
        difficulty = setDifficulty;
        // GameObject.Find sees only active objects, so all three difficulty buttons must be active
        // when this runs.
        GameObject.Find("Button_Mission_Easy").GetComponentInChildren<Text>().color = (difficulty == 0) ? difficulty_on_color : difficulty_off_color;
        GameObject.Find("Button_Mission_Medium").GetComponentInChildren<Text>().color = (difficulty == 1) ? difficulty_on_color : difficulty_off_color;
        GameObject.Find("Button_Mission_Hard").GetComponentInChildren<Text>().color = (difficulty == 2) ? difficulty_on_color : difficulty_off_color;
    }

    //the missions have only the "random" time of day button: pressing it again returns to the mission's own time
    public void set_time_of_day(int time_of_day_num)
    {
        // Pressing the active value again turns it off: from 0, pressing 3 gives 3, and pressing 3
        // again gives 0.
        timeOfDay = (timeOfDay == time_of_day_num) ? 0 : time_of_day_num;
        if (timeOfDay == 0)
        {
            timeOfDay_random_button.sprite = season_not_active_image;
        }
        else
        {
            timeOfDay_random_button.sprite = season_active_image;
        }
    }

    public void set_sediment()
    {
        // Flips between 0 and 1.
        sediment = (sediment == 0) ? 1 : 0;
        if (sediment == 0)
        {
            sediment_button.sprite = season_not_active_image;
        }
        else
        {
            sediment_button.sprite = season_active_image;
        }
    }

    //Button_Start: hand the chosen options to MenuPlayerPrefs before Main_menu saves them with SaveMissionPrefs
    public void set_play_not_pressed()
    {
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().mission_difficulty_value = difficulty;
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().time_of_day_missions_value = timeOfDay;
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().sediment_missions_value = sediment;
    }

    void OnEnable()
    {
        if (started)
        {
            show_mission();
        }
    }

    void Start()
    {
        mission_text = transform.Find("Text_Mission_Number").GetComponent<Text>();

        // Found globally by name, so these buttons must be active in the scene when Start runs.
        sediment_button = GameObject.Find("Button_Weather_Missions").GetComponent<Image>();
        timeOfDay_random_button = GameObject.Find("Button_TimeOfDay_Random_Missions").GetComponent<Image>();
        season_active_image = Resources.Load<Sprite>("textures/season_button");
        season_not_active_image = Resources.Load<Sprite>("textures/season_button_not_activated");

        mission_number = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().mission_number_value;
        difficulty = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().mission_difficulty_value;
        timeOfDay = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().time_of_day_missions_value;
        sediment = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().sediment_missions_value;

        set_difficulty_color(difficulty);
        // The sprites are set directly, because calling set_time_of_day or set_sediment here would
        // flip the loaded values.
        timeOfDay_random_button.sprite = (timeOfDay == 0) ? season_not_active_image : season_active_image;
        sediment_button.sprite = (sediment == 0) ? season_not_active_image : season_active_image;
        show_mission();
        // Set last, so any later OnEnable finds every reference in place.
        started = true;
    }
}
