/*
 * Runs the free-play selection screen. The player steps through levels, the tasks of each level,
 * the trains whose type matches the current task, and the color variants of that train. Start
 * reads level and train data from the "FreePlay" text resource, restores and clamps the last
 * choices from the MenuPlayerPrefs component on Canvas, and then builds the 3D preview model, the
 * stat sliders and the lock state. check_lock is re-run after every selection change, unlock or
 * finished render, and it alone decides whether the start button becomes interactable. Unlocks go
 * through two shared dialog panels, and rewarded ads record reward_type before they are shown so
 * that unlock_reward can route the result afterwards.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class FreePlay_Menu : MonoBehaviour
{

    /// <summary>
    /// Number of entries in levels.level, set in Start; the level index and the next/prev level
    /// buttons are bounded by it.
    /// </summary>
    public int level_number;
    public int level;
    public int task;
    /// <summary>
    /// Type value of the selected task; only trains whose type equals it can be browsed.
    /// </summary>
    public int tasktype;
    /// <summary>
    /// Number of entries in trains.train, set in Start and used as the upper bound of the type
    /// scans.
    /// </summary>
    public int train_number;
    public int train;

    /// <summary>
    /// Player progress value, copied from MenuPlayerPrefs in Start and again in every check_lock; a
    /// level or train whose missioncomplete is above it stays locked.
    /// </summary>
    public int mission_complete;

    /// <summary>
    /// Texture id passed to the model's set_texture: the color_order entry of the selected button,
    /// or 1000 plus the offset past paid_for_money_from for paid variants.
    /// </summary>
    public int train_color_number;
    /// <summary>
    /// 1-based position of the selected color button; it indexes color_order, cost and
    /// color_buttons with "- 1" and forms the PlayerPrefs unlock keys.
    /// </summary>
    public int train_color_number_real;

    Text level_name;
    Text level_description;
    public Levels levels;
    public Trains trains;
    Image level_image;
    Image train_image;
    Image asset_load_image;
    RectTransform asset_load_image_rect;

    /// <summary>
    /// Cached result of GetTaskByNum; it keeps its previous value when task is outside 0..4.
    /// </summary>
    public string taskkey;
    public int tasktypekey;

    /// <summary>
    /// Lowest and highest train index whose type equals tasktype; they stay at the 10000 / -10000
    /// sentinels when no train matches.
    /// </summary>
    int train_type_start;
    int train_type_end;

    [HideInInspector]
    public int difficulty;

    /// <summary>
    /// Becomes true only at the end of Start, so AddPaidTrainsByName refreshes the color buttons
    /// only after the UI references exist.
    /// </summary>
    public bool started = false;

    GameObject train3d;
    Camera TrainCamera;

    /// <summary>
    /// Eight Button_Color_N buttons; children 0 and 1 of each button are the sign objects held in
    /// the two arrays below.
    /// </summary>
    Button[] color_buttons;
    GameObject[] color_buttons_ruble_sign;
    GameObject[] color_buttons_download_sign;

    Image sediment_button;

    Image[] season_buttons;
    Image[] timeOfDay_buttons;
    Sprite season_active_image;
    Sprite season_not_active_image;

    /// <summary>
    /// Text colour of the selected difficulty button; difficulty_off_color is used for the other
    /// two.
    /// </summary>
    public Color difficulty_on_color = new Color(1f, 238f / 255f, 46f / 255f);
    public Color difficulty_off_color = new Color(121f / 255f, 113f / 255f, 22f / 255f);

    Button buy_train_button;
    Button get_points_button;

    GameObject color_select;
    GameObject text_color;

    Color train_color_button_temp;

    Text text_unlock_by_points;
    Text text_points;
    Text text_available_points;
    Vector3 points_pos;
    /// <summary>
    /// Horizontal offset added when the points label and value are centred as a pair in Start and
    /// OnEnable.
    /// </summary>
    public float shift = 80;

    /// <summary>
    /// Set by check_lock when the selected color must still be unlocked with points.
    /// </summary>
    bool locked_need_to_buy;
    string locked_need_to_buy_text;
    /// <summary>
    /// Points cost computed by the last check_lock and deducted by unlock_train_by_buy.
    /// </summary>
    public int price;

    /// <summary>
    /// References into the two dialog panels, looked up once in Start; the single-button panel
    /// reuses child names from the two-button one.
    /// </summary>
    GameObject dialog_panel;
    GameObject dialog_panel_single_button;
    CanvasGroup dialog_interface;
    Button dialog_btn1;
    Button dialog_btn2;
    Button dialog_close_btn;
    Button dialog_btn_single_button;
    Text dialog_text;
    Text dialog_btn1_text;
    Text dialog_btn2_text;
    Text dialog_text_single_button;
    Text dialog_btn_text_single_button;


    public int season;
    public int timeOfDay;
    public int sediment;
    /// <summary>
    /// Season index that unlock_season_by_ad_success unlocks and selects after an ad reward.
    /// </summary>
    int season_num_save;

    /// <summary>
    /// Written just before each ShowRewardedAd call so that unlock_reward knows which handler to
    /// run.
    /// </summary>
    byte reward_type = 0;//0 - train, 1 - season, 2 - 1000 points

    string ads_date = "Ads_Date";
    /// <summary>
    /// PlayerPrefs key under which the number of ad-granted point rewards is stored; at 5 the
    /// get-points button is disabled.
    /// </summary>
    string ads_date_count = "Ads_Date_Count";
    int ads_date_count_value;

    public Color32 white = new Color(1f, 1f, 1f, 1f);

    /// <summary>
    /// Preview render state: set_train_color resets it to 0, and RenderStatus sets it; 1 means the
    /// texture failed and blocks the real-money purchase, 3 means the render finished.
    /// </summary>
    int renderStatus;

    /// <summary>
    /// Callback run when Escape is pressed while a dialog is open; each dialog method sets it to
    /// match its buttons.
    /// </summary>
    UnityEngine.Events.UnityAction escapeAction;

    /// <summary>
    /// Closes the topmost layer: an open dialog through its stored action, otherwise the options
    /// panel, then the load panel, and finally the whole screen, returning to the main menu.
    /// </summary>
    public void Escape()
    {
        if (dialog_panel.activeSelf || dialog_panel_single_button.activeSelf)
        {
            escapeAction.Invoke();
        }
        else
        {
            // GameObject.Find only returns active objects, so it works here as a visibility test;
            // the panel is then reached through Canvas.transform.Find to deactivate it.
            if (GameObject.Find("Panel_Freeplay_Options"))
            {
                // Options are read back and saved before the panel is hidden, so leaving with
                // Escape keeps the changes.
                get_options();
                GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").gameObject.SetActive(false);
            }
            else
            {
                if (GameObject.Find("Panel_Load"))
                {
                    GameObject.Find("Canvas").transform.Find("Panel_Load").gameObject.SetActive(false);
                }
                else
                {
                    GameObject.Find("Canvas").transform.Find("Panel_FreePlay_Menu").gameObject.SetActive(false);
                    GameObject.Find("Canvas").transform.Find("Panel_Menu").gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Maps task index 0..4 to the level's task1..task5 localisation key and caches it in taskkey.
    /// </summary>
    string GetTaskByNum()
    {
        switch (task)
        {
            case 0:
                taskkey = levels.level[level].task1;
                break;
            case 1:
                taskkey = levels.level[level].task2;
                break;
            case 2:
                taskkey = levels.level[level].task3;
                break;
            case 3:
                taskkey = levels.level[level].task4;
                break;
            case 4:
                taskkey = levels.level[level].task5;
                break;
        }
        return taskkey;
    }

    /// <summary>
    /// Same mapping as GetTaskByNum, but for the taskNtype value that selects which train type may
    /// be used.
    /// </summary>
    int GetTaskTypeByNum()
    {
        switch (task)
        {
            case 0:
                tasktypekey = levels.level[level].task1type;
                break;
            case 1:
                tasktypekey = levels.level[level].task2type;
                break;
            case 2:
                tasktypekey = levels.level[level].task3type;
                break;
            case 3:
                tasktypekey = levels.level[level].task4type;
                break;
            case 4:
                tasktypekey = levels.level[level].task5type;
                break;

        }
        return tasktypekey;
    }

    /// <summary>
    /// Old listeners are removed first so that repeated calls do not stack callbacks on the shared
    /// button; Escape then runs the same callback as the button.
    /// </summary>
    public void dialog_window_Single_Button(string text, string button_text, UnityEngine.Events.UnityAction btn_event)
    {
        dialog_panel_single_button.SetActive(true);

        dialog_btn_single_button.onClick.RemoveAllListeners();
        dialog_btn_single_button.onClick.AddListener(btn_event);

        dialog_text_single_button.text = text;
        dialog_btn_text_single_button.text = button_text;

        escapeAction = btn_event;
    }

    /// <summary>
    /// Shows text with an okay button that simply hides the single-button panel.
    /// </summary>
    public void ErrorWindow(string text)
    {
        dialog_window_Single_Button(text, LocalDictionary.dictionary["okay"], dialog_okay_pressed);
    }

    /// <summary>
    /// With noadv only an okay button is offered; otherwise button 2 starts a rewarded ad for the
    /// train, and index 0 makes Escape run button 1, which closes the dialog.
    /// </summary>
    public void not_enough_points_window()
    {
        if (Advertisment.AD.noadv)
        {
            dialog_window_Single_Button(LocalDictionary.dictionary["not_enough_points"], LocalDictionary.dictionary["okay"], dialog_okay_pressed);
        }
        else
        {
            dialog_window(LocalDictionary.dictionary["not_enough_points"], LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["ad"], close_dialog_window, unlock_train_by_ad, false, 0);
        }
    }

    public void dialog_okay_pressed()
    {
        dialog_panel_single_button.SetActive(false);
    }

    /// <summary>
    /// Fills and shows the two-button dialog. With close_button true, Escape always closes the
    /// dialog; otherwise escapeFunctionIndex 0 or 1 picks the button Escape triggers, and any other
    /// value leaves escapeAction as it was.
    /// </summary>
    public void dialog_window(string text, string button1_text, string button2_text, UnityEngine.Events.UnityAction btn1_event, UnityEngine.Events.UnityAction btn2_event, bool close_button = false, int escapeFunctionIndex = 1)
    {
        bool close_dialog_set = false;
        dialog_panel.SetActive(true);

        dialog_text.text = text;
        dialog_btn1_text.text = button1_text;
        dialog_btn2_text.text = button2_text;

        dialog_btn1.interactable = true;
        dialog_btn2.interactable = true;

        // Both buttons are shared by every dialog, so earlier listeners must go before the new
        // ones are added.
        dialog_btn1.onClick.RemoveAllListeners();
        dialog_btn2.onClick.RemoveAllListeners();

        dialog_btn1.onClick.AddListener(btn1_event);
        dialog_btn2.onClick.AddListener(btn2_event);

        if (close_button)
        {
            dialog_close_btn.gameObject.SetActive(true);
            dialog_close_btn.onClick.RemoveAllListeners();
            dialog_close_btn.onClick.AddListener(close_dialog_window);
            escapeAction = close_dialog_window;
            close_dialog_set = true;
        }
        else
        {
            dialog_close_btn.gameObject.SetActive(false);
        }

        // A button is recognised as an ad button by its label matching the localised "ad" text; it
        // stays disabled until a rewarded ad is loaded, and Update keeps re-checking this while
        // the panel is open.
        if (dialog_btn1_text.text == LocalDictionary.dictionary["ad"])
        {
            if (Advertisment.AD.RewardedAdIsLoaded())
            {
                dialog_btn1.interactable = true;
            }
            else
            {
                dialog_btn1.interactable = false;
            }
        }

        if (dialog_btn2_text.text == LocalDictionary.dictionary["ad"])
        {
            if (Advertisment.AD.RewardedAdIsLoaded())
            {
                dialog_btn2.interactable = true;
            }
            else
            {
                dialog_btn2.interactable = false;
            }
        }

        if (!close_dialog_set)
        {
            switch (escapeFunctionIndex)
            {
                case 0:
                    escapeAction = btn1_event;
                    break;
                case 1:
                    escapeAction = btn2_event;
                    break;
            }
        }
        // close_dialog_window zeroes the CanvasGroup, so the alpha and interactable state must be
        // restored on every open.
        dialog_interface.alpha = 1;
        dialog_interface.interactable = true;
    }

    /// <summary>
    /// Without ads the choice is okay/cancel with Escape on cancel; with ads button 2 becomes the
    /// ad option, and the close button takes over Escape (index -1).
    /// </summary>
    public void unlock_train_by_buy_window()
    {
        if (Advertisment.AD.noadv)
        {
            dialog_window(LocalDictionary.dictionary["unlock_the_train"], LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["cancel"], unlock_train_by_buy, close_dialog_window, false, 1);
        }
        else
        {
            dialog_window(LocalDictionary.dictionary["unlock_the_train"], LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["ad"], unlock_train_by_buy, unlock_train_by_ad, true, -1);
        }
    }

    public void unlock_train_by_buy_for_money_window()
    {
        // The localised text holds the literal "30", which is replaced with the cost from
        // GetPrice, i.e. cost[train_color_number_real - 1].
        dialog_window(LocalDictionary.dictionary["unlock_the_train_for_money"].Replace("30", GetPrice().ToString()), LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["cancel"], unlock_train_by_buy_for_money, close_dialog_window, false, 1);
    }

    /// <summary>
    /// reward_type must be set before the ad is shown; if no ad is loaded nothing happens and the
    /// dialog stays open.
    /// </summary>
    void unlock_train_by_ad()
    {
        if (Advertisment.AD.RewardedAdIsLoaded())
        {
            reward_type = 0;
            Advertisment.AD.ShowRewardedAd();
        }
    }

    void unlock_season_by_ad()
    {
        if (Advertisment.AD.RewardedAdIsLoaded())
        {
            reward_type = 1;
            Advertisment.AD.ShowRewardedAd();
        }
    }

    public void get_points_by_ad()
    {
        if (Advertisment.AD.RewardedAdIsLoaded())
        {
            reward_type = 2;//add 1000 points
            Advertisment.AD.ShowRewardedAd();
        }
    }

    /// <summary>
    /// Routes a finished rewarded ad to the handler chosen by reward_type; Invoke with zero delay
    /// defers the handler instead of running it inside this call.
    /// </summary>
    public void unlock_reward()
    {
        switch (reward_type)
        {
            case 0:
                Invoke("unlock_train_by_ad_success", 0f);
                break;
            case 1:
                Invoke("unlock_season_by_ad_success", 0f);
                break;
            case 2:
                Invoke("add_points_by_ad_success", 0f);
                break;
        }
    }

    /// <summary>
    /// The unlock key is name_N for colors up to paid_for_money_from and name_pK past it, with K =
    /// position - paid_for_money_from; e.g. paid_for_money_from 4 and position 6 give "name_p2".
    /// check_lock looks up the same key.
    /// </summary>
    void unlock_train_by_ad_success()
    {
        string train_color_key = trains.train[train].name + "_" + train_color_number_real.ToString();
        if (trains.train[train].paid_for_money_from < train_color_number_real)
        {
            train_color_key = trains.train[train].name + "_p" + (train_color_number_real - trains.train[train].paid_for_money_from).ToString();
        }
        PlayerPrefs.SetInt(train_color_key, 1);
        check_lock();
        close_dialog_window();
        WebSyncManager.WSM.SaveToServerRun();
    }

    /// <summary>
    /// Stores the same key as the ad path, then subtracts the price from the last check_lock, saves
    /// the balance and shows it with five digits (750 becomes "00750").
    /// </summary>
    void unlock_train_by_buy()
    {
        string train_color_key = trains.train[train].name + "_" + train_color_number_real.ToString();
        if (trains.train[train].paid_for_money_from < train_color_number_real)
        {
            train_color_key = trains.train[train].name + "_p" + (train_color_number_real - trains.train[train].paid_for_money_from).ToString();
        }
        PlayerPrefs.SetInt(train_color_key, 1);
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().available_points_value = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().available_points_value - price;
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().SaveAvailablePoints();
        text_points.text = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().available_points_value.ToString("00000");
        check_lock();
        close_dialog_window();
        WebSyncManager.WSM.SaveToServerRun();
    }

    /// <summary>
    /// If the preview texture failed (renderStatus 1), an error is shown instead of starting a
    /// purchase of product basename_pK; the dialog is closed in both cases.
    /// </summary>
    void unlock_train_by_buy_for_money()
    {
        if (renderStatus == 1)
        {
            dialog_window_Single_Button(LocalDictionary.dictionary["loadTextureError"], LocalDictionary.dictionary["okay"], dialog_okay_pressed);
        }
        else
        {
            IAPManager.IAPM.BuyProduct(trains.train[train].basename + "_p" + (train_color_number_real - trains.train[train].paid_for_money_from).ToString());
        }
        close_dialog_window();
    }

    void unlock_season_by_ad_success()
    {
        // Season unlocks are stored as level_<level>_<season>.
        string levelkey = "level_" + level.ToString() + "_" + season_num_save.ToString();
        PlayerPrefs.SetInt(levelkey, 1);
        set_season(season_num_save);
        check_lock();
        close_dialog_window();
    }

    /// <summary>
    /// Grants 1000 points and counts the grant; once the stored count reaches 5 the get-points
    /// button is disabled.
    /// </summary>
    void add_points_by_ad_success()
    {

        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().available_points_value = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().available_points_value + 1000;
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().SaveAvailablePoints();
        text_points.text = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().available_points_value.ToString("00000");
        ads_date_count_value++;
        PlayerPrefs.SetInt(ads_date_count, ads_date_count_value);
        if (ads_date_count_value >= 5)
        {
            get_points_button.interactable = false;
        }

        dialog_window_Single_Button(LocalDictionary.dictionary["recieved_points"], LocalDictionary.dictionary["okay"], dialog_okay_pressed);
    }

    /// <summary>
    /// Hides the dialog and makes its CanvasGroup transparent and non-interactive; dialog_window
    /// restores both.
    /// </summary>
    public void close_dialog_window ()
    {
        dialog_interface.alpha = 0;
        dialog_interface.interactable = false;
        dialog_panel.SetActive(false);
    }

    /// <summary>
    /// Stores the difficulty and colours only the matching button's text with the "on" colour.
    /// </summary>
    public void set_difficulty_color(int setDifficulty)
    {
        difficulty = setDifficulty;
        GameObject.Find("Button_Easy").GetComponentInChildren<Text>().color = (difficulty == 0) ? difficulty_on_color : difficulty_off_color;
        GameObject.Find("Button_Medium").GetComponentInChildren<Text>().color = (difficulty == 1) ? difficulty_on_color : difficulty_off_color;
        GameObject.Find("Button_Hard").GetComponentInChildren<Text>().color = (difficulty == 2) ? difficulty_on_color : difficulty_off_color;

    }

    /// <summary>
    /// Sets the stat sliders as fractions of fixed maxima (speed/180, power/100000, brake/300000;
    /// e.g. speed 120 gives 0.667) and rebuilds the color picker for the current train.
    /// </summary>
    public void set_train_params()
    {
        transform.Find("Slider_Speed").GetComponentInChildren<Slider>().value = (float)trains.train[train].speed / 180f;
        transform.Find("Slider_Power").GetComponentInChildren<Slider>().value = (float)trains.train[train].power / 100000f;
        transform.Find("Slider_Brake").GetComponentInChildren<Slider>().value = (float)trains.train[train].brake / 300000f;

        // With a single color the picker, its selector and its label are hidden entirely.
        if (trains.train[train].color.Count == 1)
        {
            for (int i = 0; i < color_buttons.Length; i++)
            {
                color_buttons[i].gameObject.SetActive(false);
            }
            color_select.SetActive(false);
            text_color.SetActive(false);
        }
        else
        {
            for (int i = 0; i < color_buttons.Length; i++)
            {
                if (i < trains.train[train].color.Count)
                {
                    color_buttons[i].gameObject.SetActive(true);
                    // color_order gives the 1-based index into color for button i; the hex value
                    // is stored without the leading '#'.
                    int color_num = trains.train[train].color_order[i] - 1;
                    ColorUtility.TryParseHtmlString("#" + trains.train[train].color[color_num], out train_color_button_temp);
                    color_buttons[i].GetComponent<Image>().color = train_color_button_temp;
                    color_buttons_ruble_sign[i].SetActive(false);
                    // The download sign shows on buttons whose 0-based index is at or past
                    // paid_for_money_from, i.e. the appended paid variants.
                    color_buttons_download_sign[i].SetActive(i >= trains.train[train].paid_for_money_from);
                }
                else
                {
                    color_buttons[i].gameObject.SetActive(false);
                }

            }
            color_select.GetComponent<RectTransform>().position = color_buttons[0].GetComponent<RectTransform>().position;
            color_select.SetActive(true);
            // The selector ends on the selected button, so train_color_number_real must lie
            // between 1 and the number of buttons.
            color_select.GetComponent<RectTransform>().position = color_buttons[train_color_number_real - 1].GetComponent<RectTransform>().position;
            text_color.SetActive(true);
        }
    }

    /// <summary>
    /// Captures the train camera into the preview sprite. A capture whose version_num no longer
    /// matches train_color_number is dropped, so a texture that finishes after the player picked
    /// another color cannot overwrite the preview.
    /// </summary>
    public void CreateAndSetSprite(int version_num)
    {

        if (train_color_number != version_num) return;

        Texture2D Snap;
        RenderTexture currentRT = RenderTexture.active;

        // The camera renders into its target texture, which is made active so that ReadPixels
        // copies from it; the previous active texture is restored afterwards.
        RenderTexture.active = TrainCamera.targetTexture;
        TrainCamera.Render();

        Snap = new Texture2D(TrainCamera.targetTexture.width, TrainCamera.targetTexture.height);
        Snap.ReadPixels(new Rect(0, 0, TrainCamera.targetTexture.width, TrainCamera.targetTexture.height), 0, 0);
        Snap.Apply();

        RenderTexture.active = currentRT;

        train_image.color = white;
        train_image.sprite = Sprite.Create(Snap, new Rect(0, 0, Snap.width, Snap.height), new Vector2(0.5f, 0.5f));

        // Status 3 hides the loader and re-runs check_lock, which re-enables the start button if
        // the color is available.
        if (Application.isPlaying) RenderStatus(3);
    }

    /// <summary>
    /// Replaces the preview model with the prefab named after the train and swaps its gameplay
    /// components for FreeTrainForMenu.
    /// </summary>
    void set_train_model()
    {
        Destroy(train3d);
        train3d = Instantiate(Resources.Load(trains.train[train].name)) as GameObject;
        Destroy(train3d.GetComponent<MainTrain>());
        Destroy(train3d.GetComponent<FreeTrain>());
        train3d.AddComponent<FreeTrainForMenu>();

        // Color setup runs slightly later instead of inline, after this frame, by which time the
        // Destroy calls above have taken effect.
        Invoke("set_train_color_1", 0.01f);
    }

    public void set_train_color_1()
    {
        set_train_color(train_color_number_real);
    }

    /// <summary>
    /// Disables start until the render finishes and check_lock runs, then starts the texture
    /// coroutine. Paid variants get ids from 1000 up: with paid_for_money_from 4, a color_order
    /// value of 6 gives 1000 + 6 - 4 = 1002.
    /// </summary>
    public void set_train_color(int color_num)
    {
        transform.Find("Button_Start_FreePlay").GetComponent<Button>().interactable = false;
        train_color_number = trains.train[train].color_order[color_num - 1];
        train_color_number_real = color_num;
        if (train_color_number > trains.train[train].paid_for_money_from)
        {
            train_color_number = 1000 + train_color_number - trains.train[train].paid_for_money_from;
        }
        renderStatus = 0;
        StartCoroutine(train3d.GetComponent<FreeTrainForMenu>().set_texture(train_color_number));
        color_select.GetComponent<RectTransform>().position = color_buttons[color_num - 1].GetComponent<RectTransform>().position;
    }

    /// <summary>
    /// Records the render state; 1 shows the texture error, 3 re-checks the locks, and every status
    /// hides the loading spinner.
    /// </summary>
    public void RenderStatus(int status)
    {
        renderStatus = status;
        if (renderStatus == 1)
        {
            dialog_window_Single_Button(LocalDictionary.dictionary["loadTextureError"], LocalDictionary.dictionary["okay"], dialog_okay_pressed);
        }
        if (renderStatus == 3)
        {
            check_lock();
        }
        asset_load_image.gameObject.SetActive(false);
    }

    /// <summary>
    /// Showing the spinner also shows the train lock image, which hides the preview while a texture
    /// loads.
    /// </summary>
    public void ShowLoadIndicator()
    {
        if (!asset_load_image.gameObject.activeSelf)
        {
            transform.Find("Image_Train_FreePlay_Lock").GetComponent<Image>().enabled = true;
            asset_load_image.gameObject.SetActive(true);
        }
    }

    public void HideLoadIndicator()
    {
        if (asset_load_image.gameObject.activeSelf)
        {
            asset_load_image.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Decides whether the selected level, train and color can be started, and sets the lock
    /// images, the buy button, the unlock text and the start button to match.
    /// </summary>
    public void check_lock()
    {
        // Progress is re-read from MenuPlayerPrefs on each call, so unlocks earned elsewhere take
        // effect here.
        mission_complete = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().mission_complete_value;
        bool locked = false;
        bool locked_by_subway = false;
        locked_need_to_buy = false;
        bool purchases_locked = false;
        if (!(levels.level[level].missioncomplete <= mission_complete))
        {
            transform.Find("Image_Map_FreePlay_Lock").GetComponent<Image>().enabled = true;
            transform.Find("Text_Unlock").GetComponent<Text>().enabled = true;
            locked = true;
        }
        else
        {
            transform.Find("Image_Map_FreePlay_Lock").GetComponent<Image>().enabled = false;
            transform.Find("Text_Unlock").GetComponent<Text>().enabled = false;
        }
        // Text_Unlock is shared by the level and train checks; this branch only ever shows it, so
        // it stays as the level check left it when the train is available.
        if (!(trains.train[train].missioncomplete <= mission_complete))
        {
            transform.Find("Image_Train_FreePlay_Lock").GetComponent<Image>().enabled = true;
            transform.Find("Text_Unlock").GetComponent<Text>().enabled = true;
            locked = true;
        }
        else
        {
            transform.Find("Image_Train_FreePlay_Lock").GetComponent<Image>().enabled = false;
        }

        if (!locked)
        {
            // Trains with powertype 3 are locked on levels whose subway value is 0, and the reason
            // is shown in the unlock text.
            if (levels.level[level].subway == 0 && trains.train[train].powertype == 3)
            {
                locked = true;
                locked_by_subway = true;
            }
        }

        if (!locked)
        {
            // Colors from position paid_from onward need a stored unlock key unless Is_Pro is set.
            if (trains.train[train].paid_from <= train_color_number_real && (!Advertisment.AD.Is_Pro))
            {
                string train_color_key = trains.train[train].name + "_" + train_color_number_real.ToString();
                if (trains.train[train].paid_for_money_from < train_color_number_real)
                {
                    train_color_key = trains.train[train].name + "_p" + (train_color_number_real - trains.train[train].paid_for_money_from).ToString();
                }
                if (!PlayerPrefs.HasKey(train_color_key)) { locked_need_to_buy = true; }

            }
            //проверим, не покупался ли поезд за реалы
            if (trains.train[train].paid_for_money_from < train_color_number_real && (!Advertisment.AD.Is_Pro))
            {
                // When allAreFree is false the points flag is cleared and only a recorded purchase
                // unlocks the color; otherwise a recorded purchase clears the points flag too.
                if (!IAPManager.IAPM.allAreFree)
                {
                    locked_need_to_buy = false;
                    if (!IAPManager.IAPM.CheckIsInPurchases(trains.train[train].basename + "_p" + (train_color_number_real - trains.train[train].paid_for_money_from).ToString()))
                    {
                        purchases_locked = true;
                    }
                }
                else
                {
                    if (IAPManager.IAPM.CheckIsInPurchases(trains.train[train].basename + "_p" + (train_color_number_real - trains.train[train].paid_for_money_from).ToString()))
                    {
                        locked_need_to_buy = false;
                    }
                }
            }
        }

        // Any level, train or subway lock hides the buy option and disables start.
        if (locked)
        {
            buy_train_button.gameObject.SetActive(false);
            transform.Find("Button_Start_FreePlay").GetComponent<Button>().interactable = false;
            text_unlock_by_points.gameObject.SetActive(false);
            if (locked_by_subway)
            {
                buy_train_button.gameObject.SetActive(false);
                transform.Find("Image_Train_FreePlay_Lock").GetComponent<Image>().enabled = true;
                text_unlock_by_points.gameObject.SetActive(true);
                text_unlock_by_points.text = LocalDictionary.dictionary["available_on_metro_map"];
            }
        }
        else
        {
            if (purchases_locked || locked_need_to_buy)
            {
                transform.Find("Image_Train_FreePlay_Lock").GetComponent<Image>().enabled = true;
                transform.Find("Button_Start_FreePlay").GetComponent<Button>().interactable = false;
                if (purchases_locked)
                {
                    buy_train_button.gameObject.SetActive(false);
                    text_unlock_by_points.text = LocalDictionary.dictionary["purchases_not_available"];
                }
                else
                {
                    buy_train_button.gameObject.SetActive(true);
                    // Price grows by 3000 per position past paid_from: with paid_from 3 and
                    // position 5 it is (5 - 3 + 1) * 3000 = 9000, which replaces the literal
                    // "3000" in the localised text.
                    price = (train_color_number_real - trains.train[train].paid_from + 1) * 3000;
                    text_unlock_by_points.text = LocalDictionary.dictionary["to_unlock_by_points"].Replace("3000", price.ToString());
                }
                text_unlock_by_points.gameObject.SetActive(true);
            }
            else
            {
                // This is the only place the start button is made interactable.
                buy_train_button.gameObject.SetActive(false);
                transform.Find("Button_Start_FreePlay").GetComponent<Button>().interactable = true;
                text_unlock_by_points.gameObject.SetActive(false);
            }
        }


    }

    /// <summary>
    /// True when the selected color is one of the variants appended after paid_for_money_from.
    /// </summary>
    public bool IsPaidForMoney()
    {
        return trains.train[train].paid_for_money_from < train_color_number_real;
    }

    /// <summary>
    /// cost is aligned with color positions: LoadTrainsJSON adds a 0 for each base color and
    /// AddPaidTrainsByName appends the paid costs.
    /// </summary>
    int GetPrice()
    {
        return trains.train[train].cost[train_color_number_real - 1];
    }

    /// <summary>
    /// Scans every train for the lowest and highest index of the task's type; next_train and
    /// prev_train then move one index at a time between these bounds.
    /// </summary>
    public void set_train_type_end_start()
    {
        train_type_start = 10000;
        train_type_end = -10000;
        for (int i = 0; i < train_number; i++)
        {
            if (trains.train[i].type == tasktype)
            {
                if (i < train_type_start)
                {
                    train_type_start = i;
                }
                if (i > train_type_end)
                {
                    train_type_end = i;
                }
            }
        }
    }

    /// <summary>
    /// If the current train's type is below the task type, it searches forward from the next train;
    /// if above, backward. It then jumps to the first index found and resets to color 1. A train
    /// already of the task type is left unchanged.
    /// </summary>
    public void set_train_type_to_task_type()
    {
        if (trains.train[train].type < tasktype)
        {
            train_color_number_real = 1;
            train_type_start = 10000;
            train_type_end = -10000;
            for (int i = train + 1; i < train_number; i++)
            {
                if (trains.train[i].type == tasktype)
                {
                    if (i < train_type_start)
                    {
                        train_type_start = i;
                    }
                    if (i > train_type_end)
                    {
                        train_type_end = i;
                    }
                }
            }

            train = train_type_start;

            set_train_model();
            set_train_params();
            check_lock();

            transform.Find("Button_Prev_Train").gameObject.SetActive(false);
            transform.Find("Button_Next_Train").gameObject.SetActive(true);
        }
        if (trains.train[train].type > tasktype)
        {

            train_color_number_real = 1;
            train_type_start = 10000;
            train_type_end = -10000;
            for (int i = train - 1; i >= 0; i--)
            {
                if (trains.train[i].type == tasktype)
                {
                    if (i < train_type_start)
                    {
                        train_type_start = i;
                    }
                    if (i > train_type_end)
                    {
                        train_type_end = i;
                    }
                }
            }

            train = train_type_start;

            set_train_model();
            set_train_params();
            check_lock();

            transform.Find("Button_Prev_Train").gameObject.SetActive(false);
            transform.Find("Button_Next_Train").gameObject.SetActive(true);
        }

    }

    /// <summary>
    /// Returns train names in data order, stopping at the first train whose type is 2 or more.
    /// </summary>
    public string[] GetTainsList()
    {
        LoadTrainsJSON();

        List<string> train_list = new List<string>();

        for (int i = 0; i < trains.train.Length; i++)
        {
            if (trains.train[i].type >= 2) { break; }
            train_list.Add(trains.train[i].name);
        }

        return train_list.ToArray();
    }

    /// <summary>
    /// Guards against appending the paid colors more than once.
    /// </summary>
    bool paidTrainsAreAdded = false;

    /// <summary>
    /// For every paid entry, each train named in its apply_list gets the entry's colors and costs
    /// appended, its basename set, and color_order extended with consecutive numbers. For example,
    /// a train with three colors gets order values 4 and 5 for two added colors.
    /// paid_for_money_from keeps the base count, so these become the "_p" variants.
    /// </summary>
    public void AddPaidTrainsByName(PaidTrains paidTrains)
    {
        if (paidTrainsAreAdded) { return; }
        paidTrainsAreAdded = true;
        LoadTrainsJSON();
        for (int j = 0; j < paidTrains.train.Length; j++)
        {
            for (int i = 0; i < paidTrains.train[j].apply_list.Count; i++)
            {
                for (int n = 0; n < trains.train.Length; n++)
                {
                    if (paidTrains.train[j].apply_list[i] == trains.train[n].name)
                    {
                        trains.train[n].color.AddRange(paidTrains.train[j].color);
                        trains.train[n].cost.AddRange(paidTrains.train[j].cost);
                        trains.train[n].basename = paidTrains.train[j].basename;
                        for (int k = 0; k < paidTrains.train[j].color.Count; k++)
                        {
                            trains.train[n].color_order.Add(trains.train[n].color_order.Count + 1);
                        }
                    }
                }
            }
        }

        // Before Start has finished, the color buttons are not set up yet, so the refresh is left
        // to Start.
        if (started)
        {
            set_train_params();
        }
    }

    /// <summary>
    /// Parses the resource only once, skipping it when levels already has entries. The same text
    /// feeds both wrappers, and JsonUtility ignores the fields the target type lacks.
    /// </summary>
    private void LoadTrainsJSON()
    {
        if (levels.level.Length > 0) { return; }
        var jsn = Resources.Load("FreePlay") as TextAsset;
        string txt = jsn.text;
        levels = JsonUtility.FromJson<Levels>(txt);
        trains = JsonUtility.FromJson<Trains>(txt);
        for (int i = 0; i < trains.train.Length; i++)
        {
            // paid_for_money_from marks where the base colors end; each base color gets a cost of
            // 0 so that cost stays aligned with color.
            trains.train[i].paid_for_money_from = trains.train[i].color.Count;
            for (int j = 0; j < trains.train[i].color.Count; j++)
            {
                trains.train[i].cost.Add(0);
            }
        }
    }

    /// <summary>
    /// Builds a space-separated list of unlocked colors per train, such as "X:2:p1" when keys X_2
    /// and X_p1 exist for a train X whose color_order starts 1, 2, 3.
    /// </summary>
    public string GetOpenTrainsString()
    {
        LoadTrainsJSON();
        string str = "";
        bool paid_is_entered_string;

        string train_color_key;
        bool paid_for_money;
        int global_train_color_number;
        // Before paid data is added, three extra positions are scanned; they fall past
        // paid_for_money_from, so only p1..p3 keys are tested and color_order is never indexed
        // beyond its end.
        if (paidTrainsAreAdded)
        {
            global_train_color_number = 0;
        }
        else
        {
            global_train_color_number = 3;
        }

        for (int i = 0; i < trains.train.Length; i++)
        {
            if (trains.train[i].type >= 2) { break; }
            paid_is_entered_string = false;
            for (int j = 0; j < (trains.train[i].color_order.Count+global_train_color_number); j++)
            {
                // Positions past the base colors use the pK key; the others use the color_order
                // value, both in the key and in the output.
                if (trains.train[i].paid_for_money_from < j + 1)
                {
                    paid_for_money = true;
                    train_color_key = trains.train[i].name + "_p" + (j + 1 - trains.train[i].paid_for_money_from).ToString();
                }
                else
                {
                    paid_for_money = false;
                    train_color_key = trains.train[i].name + "_" + trains.train[i].color_order[j].ToString();
                }
                if (PlayerPrefs.HasKey(train_color_key))
                {
                    if (paid_is_entered_string)
                    {
                        if (paid_for_money)
                        {
                            str += ":p" + (j + 1 - trains.train[i].paid_for_money_from).ToString();
                        }
                        else
                        {
                            str += ":" + trains.train[i].color_order[j].ToString();
                        }
                    }
                    else
                    {
                        paid_is_entered_string = true;
                        // The first unlocked color of a train writes "name:" with a separating
                        // space; later ones add ":value".
                        if (str != "")
                        {
                            str += " ";
                        }
                        str += trains.train[i].name + ":" + (paid_for_money ? "p" + (j + 1 - trains.train[i].paid_for_money_from).ToString() : trains.train[i].color_order[j].ToString());
                    }
                }
            }
        }
        return str;
    }

    /// <summary>
    /// Looks up the UI, loads data, restores and clamps saved choices, then builds the preview; the
    /// final calls depend on everything assigned before them.
    /// </summary>
    void Start()
    {
        asset_load_image = GameObject.Find("Image_ASSET_LOAD").GetComponent<Image>();
        asset_load_image_rect = asset_load_image.GetComponent<RectTransform>();
        asset_load_image.gameObject.SetActive(false);

        // The picker always has eight buttons, named Button_Color_1 to Button_Color_8.
        color_buttons = new Button[8];
        color_buttons_ruble_sign = new GameObject[color_buttons.Length];
        color_buttons_download_sign = new GameObject[color_buttons.Length];
        for (int i = 0; i < color_buttons.Length; i++)
        {
            color_buttons[i] = GameObject.Find("Button_Color_" + (i + 1).ToString()).GetComponent<Button>();
            color_buttons_ruble_sign [i]= color_buttons[i].transform.GetChild(0).gameObject;
            color_buttons_download_sign [i]= color_buttons[i].transform.GetChild(1).gameObject;
        }
        color_select = GameObject.Find("Image_Button_Color_Select");
        text_color = GameObject.Find("Text_Color");

        buy_train_button = GameObject.Find("Button_Buy_Train").GetComponent<Button>();

        sediment_button = GameObject.Find("Button_Weather").GetComponent<Image>();
        sediment = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().sediment_value;

        timeOfDay_buttons = new Image[4];
        timeOfDay_buttons[0] = GameObject.Find("Button_TimeOfDay_Day").GetComponent<Image>();
        timeOfDay_buttons[1] = GameObject.Find("Button_TimeOfDay_Sunset").GetComponent<Image>();
        timeOfDay_buttons[2] = GameObject.Find("Button_TimeOfDay_Night").GetComponent<Image>();
        timeOfDay_buttons[3] = GameObject.Find("Button_TimeOfDay_Random").GetComponent<Image>();
        timeOfDay = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().time_of_day_value;

        season_buttons = new Image[4];
        season_buttons[0] = GameObject.Find("Button_Season_Summer").GetComponent<Image>();
        season_buttons[1] = GameObject.Find("Button_Season_Autumn").GetComponent<Image>();
        season_buttons[2] = GameObject.Find("Button_Season_Winter").GetComponent<Image>();
        season_buttons[3] = GameObject.Find("Button_Season_Spring").GetComponent<Image>();
        season_active_image = Resources.Load<Sprite>("textures/season_button");
        season_not_active_image = Resources.Load<Sprite>("textures/season_button_not_activated");
        season = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().season_value;

        text_unlock_by_points = transform.Find("Text_Unlock_by_Points").GetComponent<Text>();
        text_available_points = transform.Find("Text_Points").GetComponent<Text>();
        // The label is localised first so that its preferredWidth below reflects the translated
        // text.
        transform.Find("Text_Points").GetComponent<LocalizeText>().Start();
        text_points = transform.Find("Text_Points_Value").GetComponent<Text>();
        text_points.text = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().available_points_value.ToString("00000");

        // Centres label and value as a pair with a 10-unit gap: with widths 200 and 100 and shift
        // 80, the total is 310, the label goes to -155 + 80 = -75 and the value to -75 + 200 + 10
        // = 135.
        points_pos = text_available_points.gameObject.GetComponent<RectTransform>().localPosition;
        float common_width = 10f + text_available_points.preferredWidth + text_points.preferredWidth;
        points_pos.x = -common_width / 2f + shift;
        text_available_points.gameObject.GetComponent<RectTransform>().localPosition = points_pos;
        points_pos.x = points_pos.x + text_available_points.preferredWidth + 10f;
        text_points.gameObject.GetComponent<RectTransform>().localPosition = points_pos;

        if(Advertisment.AD.Is_Pro){
            text_available_points.gameObject.SetActive(false);
            text_points.gameObject.SetActive(false);
        }

        // Each panel is briefly activated because GameObject.Find skips inactive objects; both
        // panels use the names Button_1, Text_Message and Text_btn1, so only one may be active
        // during each lookup.
        dialog_panel = GameObject.Find("Canvas").transform.Find("Panel_Dialog").gameObject;
        dialog_panel.SetActive(true);
        dialog_interface = GameObject.Find("Panel_Dialog").GetComponent<CanvasGroup>();
        dialog_close_btn = dialog_panel.transform.Find("Image_DIALOG").transform.Find("Button_Close").GetComponent<Button>();
        dialog_btn1 = GameObject.Find("Button_1").GetComponent<Button>();
        dialog_btn2 = GameObject.Find("Button_2").GetComponent<Button>();
        dialog_text = GameObject.Find("Text_Message").GetComponent<Text>();
        dialog_btn1_text = GameObject.Find("Text_btn1").GetComponent<Text>();
        dialog_btn2_text = GameObject.Find("Text_btn2").GetComponent<Text>();
        dialog_panel.SetActive(false);

        dialog_panel_single_button = GameObject.Find("Canvas").transform.Find("Panel_Dialog_Single_Button").gameObject;
        dialog_panel_single_button.SetActive(true);
        dialog_btn_single_button = GameObject.Find("Button_1").GetComponent<Button>();
        dialog_text_single_button = GameObject.Find("Text_Message").GetComponent<Text>();
        dialog_btn_text_single_button = GameObject.Find("Text_btn1").GetComponent<Text>();
        dialog_panel_single_button.SetActive(false);

        // Base data must be loaded before paid colors are appended; if addressables are not ready
        // yet, paid trains can still be added later through AddPaidTrainsByName.
        LoadTrainsJSON();

        if (AddressablesManager.AM.addressablesLoaded)
        {
            AddPaidTrainsByName(AddressablesManager.AM.trains);
        }

        task = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().task_value;
        level = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().level_value;
        train = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().train_value;
        train_color_number_real = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().train_color_value;
        // A saved color outside 1..color count falls back to 1.
        if (train_color_number_real < 1) train_color_number_real = 1;

        if (train_color_number_real > trains.train[train].color.Count) train_color_number_real = 1;

        train_color_number = trains.train[train].color_order[train_color_number_real - 1];
        difficulty = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().difficulty_value;
        mission_complete = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().mission_complete_value;

        TrainCamera = GameObject.Find("Train Camera Parent").transform.Find("Train Camera").GetComponent<Camera>();

        level_number = levels.level.Length;
        train_number = trains.train.Length;

        // A saved level past the end is clamped to the last level.
        if (level > level_number - 1)
        {
            level = level_number - 1;
        }

        set_difficulty_color(difficulty);

        if (level == level_number - 1)
        {
            transform.Find("Button_Next_FreePlay").gameObject.SetActive(false);
        }
        if (level == 0)
        {
            transform.Find("Button_Prev_FreePlay").gameObject.SetActive(false);
        }

        level_description = transform.Find("Text_Description_FreePlay").GetComponent<Text>();
        level_name = transform.Find("Text_Name_FreePlay").GetComponent<Text>();
        level_image = transform.Find("Image_Map_FreePlay").GetComponent<Image>();
        train_image = transform.Find("Image_Train_FreePlay").GetComponent<Image>();

        level_name.text = LocalDictionary.dictionary[levels.level[level].localizekey];

        // The task is clamped to the level's task count.
        if (task > levels.level[level].tasknum - 1)
        {
            task = levels.level[level].tasknum - 1;
        }

        // Japanese and Korean descriptions get 5% more line spacing.
        if (LocalDictionary.CurrentLanguage == "Japanese" || LocalDictionary.CurrentLanguage == "Korean") { level_description.lineSpacing *= 1.05f; }

        level_description.text = LocalDictionary.dictionary[GetTaskByNum()];
        tasktype = GetTaskTypeByNum();

        level_image.sprite = Resources.Load<Sprite>("Freeplay/" + levels.level[level].map);



        if (task == levels.level[level].tasknum - 1)
        {
            transform.Find("Button_Next_Task").gameObject.SetActive(false);
        }
        if (task == 0)
        {
            transform.Find("Button_Prev_Task").gameObject.SetActive(false);
        }
        // The type range must exist before set_train_type_to_task_type may move the train to a
        // matching one; the train arrow buttons are set from the result.
        set_train_type_end_start();
        set_train_type_to_task_type();


        if (train == train_type_end)
        {
            transform.Find("Button_Next_Train").gameObject.SetActive(false);
        }

        if (train == train_type_start)
        {
            transform.Find("Button_Prev_Train").gameObject.SetActive(false);
        }
        // started is set last, so AddPaidTrainsByName only refreshes the color buttons once the
        // preview is built.
        set_season(season);
        set_time_of_day(timeOfDay);
        set_sediment(sediment);
        set_train_model();
        set_train_params();
        check_lock();
        started = true;
    }

    /// <summary>
    /// Advances the task within the level and shows the previous-task button once the task leaves
    /// 0; the train is then moved to a matching type if needed.
    /// </summary>
    public void next_task()
    {
        if (task < levels.level[level].tasknum - 1)
        {
            task++;
        }
        if (task == levels.level[level].tasknum - 1)
        {
            transform.Find("Button_Next_Task").gameObject.SetActive(false);
        }
        if (task == 1)
        {
            transform.Find("Button_Prev_Task").gameObject.SetActive(true);
        }
        level_description.text = LocalDictionary.dictionary[GetTaskByNum()];
        tasktype = GetTaskTypeByNum();
        set_train_type_to_task_type();
        check_lock();
    }

    /// <summary>
    /// Moves back one task; reaching 0 hides the previous-task button, and being one below the last
    /// shows the next-task button again.
    /// </summary>
    public void prev_task()
    {
        if (task > 0)
        {
            task--;
        }
        if (task == 0)
        {
            transform.Find("Button_Prev_Task").gameObject.SetActive(false);
            transform.Find("Button_Next_Task").gameObject.SetActive(true);
        }
        if (task > levels.level[level].tasknum - 1)
        {
            task = levels.level[level].tasknum - 1;
        }
        if (task == levels.level[level].tasknum - 2)
        {
            transform.Find("Button_Next_Task").gameObject.SetActive(true);
        }
        level_description.text = LocalDictionary.dictionary[GetTaskByNum()];
        tasktype = GetTaskTypeByNum();
        set_train_type_to_task_type();
        check_lock();
    }

    /// <summary>
    /// Advances the level, clamps the task to the new level's count, resets both task arrows,
    /// refreshes texts, map and train type, and selects the level's default season.
    /// </summary>
    public void next_level()
    {
        if (level < level_number)
        {
            level++;
        }
        if (task > levels.level[level].tasknum - 1)
        {
            task = levels.level[level].tasknum - 1;
        }
        if (level == level_number - 1)
        {
            transform.Find("Button_Next_FreePlay").gameObject.SetActive(false);
        }
        if (level == 1)
        {
            transform.Find("Button_Prev_FreePlay").gameObject.SetActive(true);
        }
        level_name.text = LocalDictionary.dictionary[levels.level[level].localizekey];
        if (task > levels.level[level].tasknum - 1)
        {
            task = levels.level[level].tasknum - 1;
        }
        if (task < levels.level[level].tasknum - 1)
        {
            transform.Find("Button_Next_Task").gameObject.SetActive(true);
        }
        if (task == levels.level[level].tasknum - 1)
        {
            transform.Find("Button_Next_Task").gameObject.SetActive(false);
            transform.Find("Button_Prev_Task").gameObject.SetActive(true);
        }
        if (task == 0)
        {
            transform.Find("Button_Prev_Task").gameObject.SetActive(false);
            transform.Find("Button_Next_Task").gameObject.SetActive(true);
        }

        level_description.text = LocalDictionary.dictionary[GetTaskByNum()];
        level_image.sprite = Resources.Load<Sprite>("Freeplay/" + levels.level[level].map);
        tasktype = GetTaskTypeByNum();

        set_train_type_to_task_type();
        check_lock();

        set_season(levels.level[level].default_season);
    }

    /// <summary>
    /// Mirror of next_level for the previous level, also ending on the level's default season.
    /// </summary>
    public void prev_level()
    {
        if (level > 0)
        {
            level--;
        }
        if (task > levels.level[level].tasknum - 1)
        {
            task = levels.level[level].tasknum - 1;
        }
        if (level == 0)
        {
            transform.Find("Button_Prev_FreePlay").gameObject.SetActive(false);
            transform.Find("Button_Next_FreePlay").gameObject.SetActive(true);
        }
        if (level == level_number - 2)
        {
            transform.Find("Button_Next_FreePlay").gameObject.SetActive(true);
        }
        if (task < levels.level[level].tasknum - 1)
        {
            transform.Find("Button_Next_Task").gameObject.SetActive(true);
        }
        if (task == levels.level[level].tasknum - 1)
        {
            transform.Find("Button_Next_Task").gameObject.SetActive(false);
            transform.Find("Button_Prev_Task").gameObject.SetActive(true);
        }
        if (task == 0)
        {
            transform.Find("Button_Prev_Task").gameObject.SetActive(false);
            transform.Find("Button_Next_Task").gameObject.SetActive(true);
        }
        level_name.text = LocalDictionary.dictionary[levels.level[level].localizekey];
        level_description.text = LocalDictionary.dictionary[GetTaskByNum()];
        tasktype = GetTaskTypeByNum();
        level_image.sprite = Resources.Load<Sprite>("Freeplay/" + levels.level[level].map);

        set_train_type_to_task_type();
        check_lock();
        set_season(levels.level[level].default_season);
    }

    /// <summary>
    /// The color resets to 1 because the previous color position may not exist on the next train.
    /// </summary>
    public void next_train()
    {
        if (train < train_type_end)
        {
            train++;
        }
        if (train == train_type_end)
        {
            transform.Find("Button_Next_Train").gameObject.SetActive(false);
        }
        if (train == train_type_start + 1)
        {
            transform.Find("Button_Prev_Train").gameObject.SetActive(true);
        }
        train_color_number_real = 1;
        set_train_model();
        set_train_params();
        check_lock();
    }

    /// <summary>
    /// Mirror of next_train; the color again resets to 1.
    /// </summary>
    public void prev_train()
    {
        if (train > train_type_start)
        {
            train--;
        }
        if (train == train_type_start)
        {
            transform.Find("Button_Prev_Train").gameObject.SetActive(false);
            transform.Find("Button_Next_Train").gameObject.SetActive(true);
        }
        if (train == train_type_end - 1)
        {
            transform.Find("Button_Next_Train").gameObject.SetActive(true);
        }
        train_color_number_real = 1;
        set_train_model();
        set_train_params();
        check_lock();
    }

    /// <summary>
    /// Marks only the button whose index equals season as active.
    /// </summary>
    public void set_season(int season_num)
    {
        season = season_num;
        for (int i = 0; i < season_buttons.Length; i++)
        {
            if (i == season)
            {
                season_buttons[i].sprite = season_active_image;
            }
            else
            {
                season_buttons[i].sprite = season_not_active_image;
            }
        }
    }

    /// <summary>
    /// Uses the same active and inactive sprites as the season buttons, with index 3 being the
    /// Random button.
    /// </summary>
    public void set_time_of_day(int time_of_day_num)
    {
        timeOfDay = time_of_day_num;
        for (int i = 0; i < timeOfDay_buttons.Length; i++)
        {
            if (i == timeOfDay)
            {
                timeOfDay_buttons[i].sprite = season_active_image;
            }
            else
            {
                timeOfDay_buttons[i].sprite = season_not_active_image;
            }
        }
    }

    /// <summary>
    /// Unlike the parameterless overload, this only updates the sprite and leaves the sediment
    /// field as it is.
    /// </summary>
    public void set_sediment(int sediment_num)
    {
        if (sediment_num == 0)
        {
            sediment_button.sprite = season_not_active_image;
        }
        else
        {
            sediment_button.sprite = season_active_image;
        }
    }
    /// <summary>
    /// Toggles sediment between 0 and 1 and updates the sprite to match.
    /// </summary>
    public void set_sediment()
    {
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

    /// <summary>
    /// Stored setting 0, 1 or 2 maps to 60, 100 or 140 wagons; any other value gives 60.
    /// </summary>
    public int GetMaxWagonCountSetting()
    {
        int wagon_limit = 60;//default
        switch (GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().wagon_limit_value)
        {
            case 0:
                wagon_limit = 60;
                break;
            case 1:
                wagon_limit = 100;
                break;
            case 2:
                wagon_limit = 140;
                break;
        }
        return wagon_limit;
    }

    /// <summary>
    /// Copies saved option values into the options panel; toggles are on for any non-zero value.
    /// </summary>
    public void set_options()
    {
        GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Dropdown_Passenger_Len_Exeed").GetComponent<Dropdown>().value = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().exeed_length_value;
        GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Dropdown_Day_Len").GetComponent<Dropdown>().value = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().day_length_value;
        GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Dropdown_Wagon_Max").GetComponent<Dropdown>().value = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().wagon_limit_value;
        GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Toggle_Random_Car_Place").GetComponent<Toggle>().isOn = (GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().random_placement_value == 0) ? false : true;
        GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Toggle_Speeding_Penalty").GetComponent<Toggle>().isOn = (GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().speeding_fines_value == 0) ? false : true;

        GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Dropdown_Passenger_Speedlimit").GetComponent<Dropdown>().value = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().station_passenger_speed_value;
        GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Dropdown_Cargo_Speedlimit").GetComponent<Dropdown>().value = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().station_cargo_speed_value;
        GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Dropdown_Metro_Speedlimit").GetComponent<Dropdown>().value = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().metro_speed_value;
        GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Dropdown_Metrostation_Speedlimit").GetComponent<Dropdown>().value = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().metro_station_speed_value;
    }

    /// <summary>
    /// Reverse of set_options: reads the panel back, stores toggles as 1 or 0, and saves through
    /// SaveFreeplayPrefs.
    /// </summary>
    public void get_options()
    {
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().exeed_length_value = GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Dropdown_Passenger_Len_Exeed").GetComponent<Dropdown>().value;
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().day_length_value = GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Dropdown_Day_Len").GetComponent<Dropdown>().value;
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().wagon_limit_value = GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Dropdown_Wagon_Max").GetComponent<Dropdown>().value;
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().random_placement_value = (GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Toggle_Random_Car_Place").GetComponent<Toggle>().isOn == true) ? 1 : 0;
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().speeding_fines_value = (GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Toggle_Speeding_Penalty").GetComponent<Toggle>().isOn == true) ? 1 : 0;

        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().station_passenger_speed_value = GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Dropdown_Passenger_Speedlimit").GetComponent<Dropdown>().value;
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().station_cargo_speed_value = GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Dropdown_Cargo_Speedlimit").GetComponent<Dropdown>().value;
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().metro_speed_value = GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Dropdown_Metro_Speedlimit").GetComponent<Dropdown>().value;
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().metro_station_speed_value = GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Dropdown_Metrostation_Speedlimit").GetComponent<Dropdown>().value;

        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().SaveFreeplayPrefs();
    }

    /// <summary>
    /// level_name is null until Start has run, so the refresh only happens on later enables; it
    /// re-applies the language, re-renders the current color and re-checks the locks.
    /// </summary>
    void OnEnable()
    {
        if (level_name != null)
        {
            GameObject.Find("Canvas").GetComponent<LocalizeMain>().SetCurrentLanguage(LocalDictionary.CurrentLanguage);
            level_name.text = LocalDictionary.dictionary[levels.level[level].localizekey];
            level_description.text = LocalDictionary.dictionary[GetTaskByNum()];
            locked_need_to_buy_text = LocalDictionary.dictionary["to_unlock_by_points"];
            set_train_color(train_color_number_real);
            check_lock();
        }

        // The label pair is centred again because the translated label's width may have changed.
        if (text_available_points)
        {
            float common_width = 10f + text_available_points.preferredWidth + text_points.preferredWidth;
            points_pos.x = -common_width / 2f + shift;
            text_available_points.gameObject.GetComponent<RectTransform>().localPosition = points_pos;
            points_pos = text_available_points.gameObject.GetComponent<RectTransform>().localPosition;
            points_pos.x = points_pos.x + text_available_points.preferredWidth + 10f;
            text_points.gameObject.GetComponent<RectTransform>().localPosition = points_pos;
        }
    }


    /// <summary>
    /// While the two-button dialog is open, ad buttons are re-enabled as soon as an ad finishes
    /// loading.
    /// </summary>
    void Update()
    {
        if (dialog_panel.activeSelf)
        {
            if (dialog_btn1_text.text == LocalDictionary.dictionary["ad"])
            {
                if (Advertisment.AD.RewardedAdIsLoaded())
                {
                    dialog_btn1.interactable = true;
                }
                else
                {
                    dialog_btn1.interactable = false;
                }
            }

            if (dialog_btn2_text.text == LocalDictionary.dictionary["ad"])
            {
                if (Advertisment.AD.RewardedAdIsLoaded())
                {
                    dialog_btn2.interactable = true;
                }
                else
                {
                    dialog_btn2.interactable = false;
                }
            }
        }

        // Spinner animation: fillAmount swings between 0.10 and 0.40, and the spinner turns 500
        // degrees per second, using real time so that it runs even if time scale changes.
        if (asset_load_image.gameObject.activeSelf)
        {
            asset_load_image.fillAmount = 0.25f + Mathf.Sin(Time.realtimeSinceStartup * 3) * 0.15f;
            asset_load_image_rect.rotation = Quaternion.Euler(0, 0, -Time.realtimeSinceStartup * 500);
        }
    }



    /// <summary>
    /// One entry of the "FreePlay" data; tasknum is how many of the five task slots are valid, and
    /// subway 0 blocks trains with powertype 3.
    /// </summary>
    [System.Serializable]
    public class Level
    {
        public string localizekey;
        public string levelname;
        public string map;
        public int tasknum;
        public string task1;
        public int task1type;
        public string task2;
        public int task2type;
        public string task3;
        public int task3type;
        public string task4;
        public int task4type;
        public string task5;
        public int task5type;
        public int missioncomplete;
        public int default_season;
        public int subway;
    }

    /// <summary>
    /// Train entry; paid_from is the first color position that needs points, and
    /// paid_for_money_from and cost are filled in when loading rather than read from the data.
    /// </summary>
    [System.Serializable]
    public class Train
    {
        public string name;
        public int powertype;
        public int speed;
        public int power;
        public int brake;
        public int type;
        public int missioncomplete;
        public List<string> color;
        public List<int> color_order;
        public List<int> cost;
        public int paid_from;
        public int paid_for_money_from;
        public string basename = "";
    }

    /// <summary>
    /// JsonUtility cannot parse a bare array, so the level and train arrays are wrapped in these
    /// classes.
    /// </summary>
    [System.Serializable]
    public class Levels
    {
        public Level[] level;
    }

    [System.Serializable]
    public class Trains
    {
        public Train[] train;
    }
}
