// Builder of the scene "main_menu" (the scene file is not part of the project): the GameObjects that the menu's classes look up
// by name, with the components they take from them, active or inactive as the code expects at start. Awake and OnEnable run
// after Build returns, in the order the components are added here (shared/gaps/jobs.md 1b).
using UnityEngine;
using UnityEngine.UI;

public static class MainMenuScene
{
    public static void Build()
    {
        // "Adv" (Main_menu.SetVersionText): Advertisment.AD is read by MenuPlayerPrefs.Awake and Panel_Menu.OnEnable;
        // IAPManager and AddressablesManager are used by Advertisment.Start; WebSyncManager sits on the same object (MenuPlayerPrefs.Update)
        var adv = new GameObject("Adv");
        adv.AddComponent<IAPManager>();
        adv.AddComponent<AddressablesManager>();
        adv.AddComponent<WebSyncManager>();
        adv.AddComponent<Advertisment>();
        // DataSettings.DS: Main_menu sets the wagon count on it before it loads a level, whose own DataSettings takes over only
        // where none lives on (DataSettings.Awake), so it sits on the object that Advertisment keeps alive
        adv.AddComponent<DataSettings>();
        new GameObject("DataPersistenceManager").AddComponent<DataPersistenceManager>();   // Main_menu Button_Start_FreePlay
        new GameObject("Freeplay_link").AddComponent<Freeplay_link>();                     // Main_menu, DataPersistenceManager.NewGame
        var audio = new GameObject("AudioManager").AddComponent<AudioManagerMenu>();       // Main_menu.Awake, LoadPanel.Start
        audio.sounds = System.Array.FindAll(JsonHelper.FromJson<Sound>(Resources.Load<TextAsset>("Sounds").text), s => s.name.StartsWith("menu_"));
        foreach (var s in audio.sounds) s.clip = Resources.Load<AudioClip>("sounds/" + s.filename);   // as AudioManager.LoadSounds
        new GameObject("path").AddComponent<PathAnalizerForMenu>();                       // FreeTrainForMenu.Start
        var trainCamera = new GameObject("Train Camera");                                  // FreePlay_Menu.Start, CreateAndSetSprite
        trainCamera.transform.SetParent(new GameObject("Train Camera Parent").transform, false);
        trainCamera.AddComponent<Camera>().targetTexture = new RenderTexture(512, 256, 24);

        // The object named "Canvas" gets only a RectTransform and no Canvas, CanvasScaler or
        // GraphicRaycaster. In Unity, UI elements under it therefore are not drawn and get no
        // pointer events, so the menu's classes can only find these objects by name and call them
        // from code.
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        canvas.AddComponent<MenuPlayerPrefs>();   // before Settings_Menu
        canvas.AddComponent<LocalizeMain>();      // before LocalizeText and FreePlay_Menu
        var c = canvas.transform;

        var menu = Panel(c, "Panel_Menu", true);
        menu.gameObject.AddComponent<Panel_Menu>();
        Buttons(menu, "Button_Missions", "Button_FreePlay", "Button_Settings", "Button_Exit", "Button_Ad");
        Text(menu, "Text_version");
        Buttons(Panel(menu, "Socseti", true), "Button_Soc_Discord", "Button_Soc_Youtube", "Button_Soc_Telegram", "Button_Soc_Vk", "Button_Soc_Rutube");

        var mission = Panel(c, "Panel_Mission_Menu", false);
        mission.gameObject.AddComponent<Mission_Menu>();
        Text(mission, "Text_Mission_Number");
        Buttons(mission, "Button_Prev", "Button_Next", "Button_Skip", "Button_Start", "Button_Back");
        Labelled(mission, "Button_Mission_Easy", "Button_Mission_Medium", "Button_Mission_Hard");
        Images(Buttons(mission, "Button_TimeOfDay_Random_Missions", "Button_Weather_Missions"));

        var free = Panel(c, "Panel_FreePlay_Menu", false);
        free.gameObject.AddComponent<FreePlay_Menu>();
        Text(free, "Text_Name_FreePlay"); Text(free, "Text_Description_FreePlay"); Text(free, "Text_Unlock"); Text(free, "Text_Color");
        Text(free, "Text_Unlock_by_Points"); Text(free, "Text_Points_Value");
        Text(free, "Text_Points").gameObject.AddComponent<LocalizeText>().key = "available_points";
        foreach (var name in new[] { "Image_Map_FreePlay", "Image_Map_FreePlay_Lock", "Image_Train_FreePlay", "Image_Train_FreePlay_Lock", "Image_ASSET_LOAD" })
            Ui(free, name).AddComponent<Image>();
        Ui(free, "Image_Button_Color_Select");
        foreach (var name in new[] { "Slider_Speed", "Slider_Power", "Slider_Brake" }) Ui(free, name).AddComponent<Slider>();
        Buttons(free, "Button_Prev_FreePlay", "Button_Next_FreePlay", "Button_Prev_Task", "Button_Next_Task", "Button_Prev_Train", "Button_Next_Train",
            "Button_Buy_Train", "Button_Start_FreePlay", "Button_Back_from_FreePlay", "Button_Load_FreePlay", "Button_Options_FreePlay");
        Labelled(free, "Button_Easy", "Button_Medium", "Button_Hard");
        Images(Buttons(free, "Button_Season_Summer", "Button_Season_Autumn", "Button_Season_Winter", "Button_Season_Spring",
            "Button_TimeOfDay_Day", "Button_TimeOfDay_Sunset", "Button_TimeOfDay_Night", "Button_TimeOfDay_Random", "Button_Weather"));
        for (int i = 1; i <= 8; i++)
        {
            var color = Button(free, "Button_Color_" + i);
            color.gameObject.AddComponent<Image>();
            Ui(color.transform, "Image_Ruble_Sign");       // GetChild(0)
            Ui(color.transform, "Image_Download_Sign");    // GetChild(1)
        }

        var options = Panel(c, "Panel_Freeplay_Options", false);   // FreePlay_Menu.set_options/get_options; values as controls reads them
        Dropdown(options, "Dropdown_Passenger_Len_Exeed", "-", "50", "100", "150", "200");
        Dropdown(options, "Dropdown_Day_Len", "x1", "x2", "x4");
        Dropdown(options, "Dropdown_Wagon_Max", "60", "100", "140");
        Dropdown(options, "Dropdown_Passenger_Speedlimit", "-", "33", "50", "67", "83");
        Dropdown(options, "Dropdown_Cargo_Speedlimit", "-", "33", "50", "67", "83");
        Dropdown(options, "Dropdown_Metro_Speedlimit", "-", "33", "44", "56", "67");
        Dropdown(options, "Dropdown_Metrostation_Speedlimit", "-", "33", "44", "56", "67");
        Ui(options, "Toggle_Random_Car_Place").AddComponent<Toggle>();
        Ui(options, "Toggle_Speeding_Penalty").AddComponent<Toggle>();
        Buttons(options, "Button_Close_Options");

        var load = Panel(c, "Panel_Load", false);
        load.gameObject.AddComponent<LoadPanel>();
        var file = Ui(Ui(Ui(Ui(Ui(load, "Scroll Parent").transform, "Scroll View").transform, "Viewport").transform, "Content").transform, "File").transform;
        Text(file, "Text_Date"); Text(file, "Text_Name");   // GetChild(0), GetChild(1)
        Labelled(file, "Button_Load_File", "Button_Delete_File");   // GetChild(2), GetChild(3)
        Buttons(load, "Button_Back_from_Load");

        var settings = Panel(c, "Panel_Settings_Menu", false);
        settings.gameObject.AddComponent<Settings_Menu>();
        Slider(settings, "Slider_Antialiasing", 2, true);    // controls: antiAliasing = value * 2
        Slider(settings, "Slider_ShadowQuality", 2, true);   // controls: 0, 1, 2
        Slider(settings, "Slider_FXVolume", 1, false);
        Slider(settings, "Slider_MusicVolume", 1, false);
        foreach (var name in new[] { "Toggle_Realistic_Mode", "Toggle_TerrainShader", "Toggle_PostProcess", "Toggle_ColorMultiplier", "Toggle_ZDepthQuality" })
            Ui(settings, name).AddComponent<Toggle>();
        Text(settings, "Text_Language");
        Buttons(settings, "Button_Prev_Language", "Button_Next_Language", "Button_Privacy_Settings", "Button_Privacy_Protection_Settings",
            "Button_Show_Privacy_Chinese", "Button_Show_Terms_Chinese", "Button_Back_from_Settings");
        Labelled(settings, "Button_Login_Logout");

        Panel(c, "Panel_Login_Register", false);   // Main_menu Button_Login_Logout, WebSyncManager.Escape

        var dialog = Panel(c, "Panel_Dialog", false);   // Panel_Menu.Start, FreePlay_Menu.Start
        dialog.gameObject.AddComponent<CanvasGroup>();
        var box = Ui(dialog, "Image_DIALOG").transform;
        Text(box, "Text_Message");
        Labelled(box, ("Button_1", "Text_btn1"), ("Button_2", "Text_btn2"));
        Buttons(box, "Button_Close");
        box = Ui(Panel(c, "Panel_Dialog_Single_Button", false), "Image_DIALOG").transform;
        Text(box, "Text_Message");
        Labelled(box, ("Button_1", "Text_btn1"));

        var message = Panel(c, "Panel_Message", false);   // Panel_Menu.Start
        Text(message, "Panel_Message_Text");
        Labelled(message, ("Panel_Message_Button", "Text_Panel_Message_Button"));

        var gdpr = Ui(Panel(c, "Panel_Dialog_GDPR", false), "Image_DIALOG_GDPR").transform;   // Main_menu privacy cases, Advertisment.Start
        var age = Panel(gdpr, "Panel_Age", true);
        Ui(age, "InputField_Age").AddComponent<InputField>();
        Buttons(age, "Button_Age_Substact", "Button_Age_Add", "Button_1_Age");
        Buttons(Panel(gdpr, "Panel_GDPR", false), "Button_1_GDPR", "Button_2_GDPR");

        var chinese = Panel(c, "Chinese_Panels", true);   // MenuChineseStart switches itself off outside the Chinese build
        chinese.gameObject.AddComponent<MenuChineseStart>();
        Panel(chinese, "Panel_Chinese_Health", false).gameObject.AddComponent<CanvasGroup>();
        Panel(chinese, "Panel_Chinese_Terms", false);
        Buttons(Panel(chinese, "Panel_Chinese_Question", false), "CQ_Button_Apply", "CQ_Button_Refuse");
    }

    static GameObject Ui(Transform parent, string name)
    {
        var g = new GameObject(name, typeof(RectTransform));
        g.transform.SetParent(parent, false);
        return g;
    }

    static Transform Panel(Transform parent, string name, bool active)
    {
        var g = Ui(parent, name);
        g.SetActive(active);
        return g.transform;
    }

    static Text Text(Transform parent, string name) => Ui(parent, name).AddComponent<Text>();

    // a menu button: Main_menu.onClick switches on its name
    static Button Button(Transform parent, string name)
    {
        var button = Ui(parent, name).AddComponent<Button>();
        button.gameObject.AddComponent<Main_menu>();
        return button;
    }

    static Button[] Buttons(Transform parent, params string[] names) => System.Array.ConvertAll(names, n => Button(parent, n));

    static void Images(Button[] buttons) { foreach (var b in buttons) b.gameObject.AddComponent<Image>(); }

    // buttons whose label the code reads with GetComponentInChildren<Text>() or by name
    static void Labelled(Transform parent, params string[] names) { foreach (var n in names) Labelled(parent, (n, "Text")); }
    static void Labelled(Transform parent, params (string button, string label)[] names)
    {
        foreach (var (button, label) in names) Text(Button(parent, button).transform, label);
    }

    static void Slider(Transform parent, string name, float max, bool wholeNumbers)
    {
        var slider = Ui(parent, name).AddComponent<Slider>();
        slider.maxValue = max;
        slider.wholeNumbers = wholeNumbers;
    }

    static void Dropdown(Transform parent, string name, params string[] options) =>
        Ui(parent, name).AddComponent<Dropdown>().AddOptions(new System.Collections.Generic.List<string>(options));
}
