// Stands for what the project does not hold: the scene of level_1 ("mission_1", and "fp_level_1" in free play), the prefabs
// it loads from Resources ("interface", "train_electric", "level_1_scheme", "minimap_cube"), and what the main menu leaves alive
// (the DontDestroyOnLoad "Adv" and the language that LocalizeMain loads). Scene and prefab files are not part of the project.
// Each object is here because a line of the game looks it up (GameObject.Find, transform.Find, GetComponent, Resources.Load);
// the comments name the class that does. Components are added in the order Awake must run (jobs.md 1b).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public abstract class LevelTest : GameTest, IDisposable
{
    /// <summary>Errors and exceptions logged while the log is on.</summary>
    protected readonly List<string> Errors = new List<string>();
    readonly Action<LogType, string> collect;

    protected LevelTest()
    {
        collect = (type, text) => { if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert) Errors.Add(text); };
        Debug.Logged += collect;
    }

    public new void Dispose() { Debug.Logged -= collect; base.Dispose(); }

    protected static controls Ctrl => controls.CTRL;
    protected static PathAnalizer Path => PathAnalizer.PA;
    protected static ObjectsGenerator Objects => ObjectsGenerator.OG;
    protected static MainTrain Train => ObjectsGenerator.OG.maintrain;

    /// <summary>Comes into the level as the game does: from the menu's objects through SceneManager.LoadScene, then runs frames.
    /// For a free-play scene ("fp_level_1") the menu's Freeplay_link is made and can be set by <paramref name="freeplay"/>.</summary>
    protected void LoadLevel(string scene = "mission_1", int frames = 200, Action<Freeplay_link> freeplay = null)
    {
        Host.SetScenes("boot", "main_menu", "mission_1", "fp_level_1", "fp_level_2");
        Host.RegisterScene("mission_1", BuildScene);
        Host.RegisterScene("fp_level_1", BuildScene);
        AddPrefabs();
        Host.Build(() => MenuLeftovers(scene, freeplay));
        Frames(1);
        SceneManager.LoadScene(scene);
        Frames(frames);
    }

    // ---- what the main menu leaves: Advertisment.AD (controls.LoadUserPrefs reads AD.noadv), IAPManager and AddressablesManager
    // (Advertisment.Start), the dictionary (controls.Start), and in free play Freeplay_link and DataPersistenceManager (controls.Awake)
    static void MenuLeftovers(string scene, Action<Freeplay_link> freeplay)
    {
        var canvas = new GameObject("Canvas", typeof(RectTransform));   // menu canvas: LocalizeMain; Advertisment.Start hides the settings buttons
        canvas.AddComponent<LocalizeMain>();
        var settings = Ui(canvas.transform, "Panel_Settings_Menu").transform;
        Names(settings, "Button_Show_Privacy_Chinese Button_Show_Terms_Chinese Button_Privacy_Protection_Settings Button_Privacy_Settings");
        var adv = new GameObject("Adv");
        adv.AddComponent<IAPManager>();
        adv.AddComponent<AddressablesManager>();
        adv.AddComponent<Advertisment>();
        if (!scene.StartsWith("fp_")) return;
        var link = new GameObject("Freeplay_link").AddComponent<Freeplay_link>();
        link.task = "task_passenger_1";
        link.train = "train_electric";
        freeplay?.Invoke(link);
        UnityEngine.Object.DontDestroyOnLoad(link.gameObject);
        var dpm = new GameObject("DataPersistenceManager").AddComponent<DataPersistenceManager>();
        UnityEngine.Object.DontDestroyOnLoad(dpm.gameObject);
    }

    // ---- the scene: DataSettings -> PathAnalizer -> (interface: controls) -> ObjectsGenerator
    static void BuildScene()
    {
        new GameObject("DataSettings").AddComponent<DataSettings>();   // DataSettings.DS: controls.Awake, MainTrain.Awake
        var objects = new GameObject("objects");                       // PathAnalizer.Awake, controls.Awake, ObjectsGenerator.Awake (mainparent)
        new GameObject("path").AddComponent<PathAnalizer>();           // controls.Start, MainTrain.Awake
        var og = objects.AddComponent<ObjectsGenerator>();
        og.Level_name = "level_1";
        og.Material_sufix = "_summer";
        og.Main_train_name = "train_electric";
        og.Main_train_start_point = 17;
        og.Main_train_start_points = new[] { 17 };
        og.Main_train_start_increment = 1;
        objects.AddComponent<DisableFarObjects>().enabled = false;     // CreateObjs (unit), CreateSemaphores enables it, controls.Start

        var audio = new GameObject("AudioManager");                    // controls.Awake, MainTrain.Awake
        audio.AddComponent<AudioManager>();
        Child(audio.transform, "Main_train_sound").AddComponent<Main_train_sound_position>();   // AudioManager.Start
        Child(audio.transform, "Positional_sound_0");                  // AudioManager.CreateSources

        var camera = new GameObject("Main Camera") { tag = "MainCamera" };   // controls.Awake, Camera.main
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraControl>();
        camera.AddComponent<CameraPostProcess>();                      // controls.LoadUserPrefs switches it off
        new GameObject("Terrain");                                     // controls.Awake sets its layer
        new GameObject("Directional Light").AddComponent<Light>();     // controls.Awake
        new GameObject("tupiki");                                      // controls.Awake: the Blockers under it
    }

    // ---- prefabs from Resources
    static void AddPrefabs()
    {
        Host.AddResource("interface", Interface());
        Host.AddResource("train_electric", TrainElectric());
        Host.AddResource("level_1_scheme", Prefab("level_1_scheme", g => Rend(g)));   // controls.Awake (minimap), CameraMinimap.Start
        Host.AddResource("minimap_cube", Prefab("minimap_cube", g => Rend(g)));       // TrainCollisionMain.Awake
    }

    static GameObject Prefab(string name, Action<GameObject> fill)
    {
        var root = new GameObject(name);
        root.SetActive(false);
        fill(root);
        return root;
    }

    // the train of configurations.txt line 1: electric, wagon types 1, 2, 2, -1
    static GameObject TrainElectric() => Prefab("train_electric", root =>
    {
        var mt = root.AddComponent<MainTrain>();
        mt.is_electric = true;
        mt.electricity_type = 1;
        mt.max_speed = 56f;
        mt.min_derail_accel = 3000000f;
        mt.max_derail_accel = 250000000f;
        mt.engine_force = 10000f;
        mt.friction_force_at_max_speed = 20000f;
        mt.brake_force = 50000f;
        mt.koef_air_resistance = 0.4f;
        mt.koef_friction = 12f;
        mt.fuel_start = 300f;
        mt.engine_sound = "engine";
        mt.svistok_sound = "svistok_er2";
        mt.tifon_sound = "tifon_er2";
        mt.enginePitchMin = 1f;
        mt.enginePitchMax = 1f;
        mt.is_locomotive = true;
        mt.allow_connection = true;
        root.AddComponent<FreeTrain>();                                // ObjectsGenerator.Awake, MainTrain.Awake
        int[] types = { 1, 2, 2, -1 };
        for (int i = 0; i < types.Length; i++)
        {
            var wagon = Child(root.transform, "wagon_" + i);           // MainTrain: the children are the wagons
            wagon.AddComponent<Rigidbody>();
            wagon.AddComponent<BoxCollider>();
            var tc = wagon.AddComponent<TrainCollisionMain>();
            tc.trainType = 1;
            tc.wagonType = Math.Abs(types[i]);
            tc.first_axis = 4f;
            tc.second_axis = 15f;
            tc.third_axis = 4f;
            tc.mass = 60000f;
            tc.Bad_colliders = new BoxCollider[0];
            Rend(Child(wagon.transform, "model"));                     // GetChild(0): the body
            if (types[i] < 0) wagon.transform.GetChild(0).localPosition = new Vector3(0, 0, 15f);   // turned round (MainTrain.Start)
        }
    });

    // ---- the "interface" prefab
    static GameObject Interface() => Prefab("interface", root =>
    {
        var ic = Child(root.transform, "Interface Camera");            // PathAnalizer.Awake and everyone: controls
        ic.AddComponent<Camera>();
        ic.AddComponent<controls>();

        var canvas = Ui(root.transform, "Canvas");
        canvas.AddComponent<Canvas>();
        var c = canvas.transform;
        // controls.Awake
        Add<CanvasGroup>(c, "Panel_transparent_interface Panel_top_interface Image_SPEED_LIMIT TYPE_SET");
        Add<Text>(c, "Text_SPEED_LIMIT_TEXT Text_USE_ZOOM Text_SCORES_Add_Train Text_SCORES_FULL_Add_Train Text_WAGON_COUNT Text_REPAIR_NAME");
        Add<Image>(c, "Image_SIGNAL Image_OPEN_DOOR_door_1 Image_OPEN_DOOR_door_2 Image_OPEN_DOOR_lamp Image_CONNECT_lamp Image_SWITCH_ROTATION " +
            "Image_TYPE_SWITCH Image_DISCONNECT_lamp Image_CONNECT_FREE_lamp Image_CONNECT_FREE Image_FOLLOW_TRAIN_lamp Image_SHOW_ICONS_lamp " +
            "Image_HEADLIGHT_lamp Image_INSIDELIGHT_lamp Image_INSIDELIGHT Image_ALL_POWER Image_ALL_POWER_lamp Image_SNOWBLADE Image_SNOWBLADE_lamp " +
            "Image_TRACK_REPAIR_lamp Image_TRACK_REPAIR Image_TRACK_MEASURE_lamp Image_TRACK_MEASURE Image_CRUISE_CONTROL_lamp Image_CRUISE_CONTROL " +
            "Image_GRINDING_lamp Image_GRINDING Image_RAILDIRTCLEAN_lamp Image_RAILDIRTCLEAN Image_SETTINGS_lamp " +
            "Image_GO Image_REVERSE Image_STOP Image_SWITCH Image_HORN Image_CAMERA_v2 Image_CAMERA_POINT Image_MAP_OFF Image_MAP_OFF_lamp Image_SETTINGS " +
            "Image_OPEN_DOOR_HL Image_CONNECT_HL Image_DISCONNECT_HL Image_GO_HL Image_REVERSE_HL Image_STOP_HL Image_SWITCH_HL Image_SWITCH_ROTATION_HL " +
            "Image_TARGET_HL Image_CAMERA_HL Image_HORN_HL Image_MAP_HL Image_CRANE_HL Image_SETTINGS_HL Image_ALL_POWER_HL Image_SNOWBLADE_HL " +
            "Image_TRACK_REPAIR_HL Image_CRUISE_HL Image_MEASURE_HL Image_BUTTON_FOCUS Image_VINETKA " +
            // controls.Start
            "Image_OPEN_DOOR Image_PAUSE Image_FXSOUND Image_MUSIC Image_CRANE_MODE Image_CONNECT Image_DISCONNECT Image_MENU Image_SAVE " +
            "Image_OPEN_DOOR_PROGRESS Image_ADD_TRAIN Image_CRANE Image_CRANE_lamp Image_MESSAGES_lamp");
        Add<Text>(c, "Text_PATH_NUMBER Text_SPEED Text_SCORES Text_BEST_SCORES Text_BEST_SCORES_NAME Text_TIME Text_TIMELIMIT_NAME Text_TIMELIMIT Text_TARGET");
        Ui(c, "Banner").AddComponent<Button>();
        Names(c, "SETTINGS_PARENT");
        Add<Image>(Ui(c, "LOAD_INDICATOR").transform, "Image_LOAD_INDICATOR");     // its parent is the rect switched off
        Add<Image>(Ui(c, "BUSY_INDICATOR").transform, "Image_BUSY_INDICATOR");     // controls.Start: same
        Labelled(c, "Button_Minimap Button_Minimap_2 Button_Minimap_3");
        Bar(c, "FUEL_PARENT", "Slider_FUEL");
        Bar(c, "RECOVER_PARENT", "Slider_RECOVER");
        Bar(c, "REPAIR_PARENT", "Slider_REPAIR");
        Bar(c, "SHOCK_PARENT", "Slider_Speed_Shock_Time");
        Ui(c, "Image_TARGET_ARROW").AddComponent<Image>().gameObject.AddComponent<Signal_Arrow_on_screen>();
        var progress = Ui(c, "Image_MISSION_PROGRESS");
        progress.AddComponent<Image>();
        progress.AddComponent<MissionProgress>();
        Ui(c, "Panel_Minimap");

        var dialog = Ui(c, "Panel_Dialog");
        dialog.AddComponent<CanvasGroup>();
        dialog.AddComponent<BoxCollider>();
        Labelled(dialog.transform, ("Button_1", "Text_btn1"), ("Button_2", "Text_btn2"));
        Add<Text>(dialog.transform, "Text_Message");
        Add<Button>(dialog.transform, "Button_Close");
        var dialog2 = Ui(c, "Panel_Dialog_v2").transform;
        Labelled(dialog2, ("Button_1_v2", "Text_btn1_v2"), ("Button_2_v2", "Text_btn2_v2"), ("Button_3_v2", "Text_btn3_v2"));
        Add<Text>(dialog2, "Text_Message_v2");
        Add<Button>(dialog2, "Button_Close_v2");

        var messages = Ui(c, "Panel_Messages").transform;              // controls.Awake, Messages.Start
        Ui(messages, "Scroll View");
        var save = Ui(c, "Panel_Save").transform;                      // controls.Awake
        var add = Ui(c, "Panel_Add_Train").transform;                  // controls.Awake
        Add<Button>(add, "Button_Next_Train Button_Prev_Train Button_Add_Train Button_Add_Wagon Button_Remove_Wagon");
        for (int i = 1; i <= 10; i++) Names(Ui(add, "Button_Color_" + i, typeof(Button)).transform, "Image_Ruble_Sign Image_Download_Sign");
        Names(add, "Image_Button_Color_Select");

        // ObjectsGenerator.Awake: the loading bar
        Add<Slider>(Ui(c, "Panel_Progress").transform, "Slider_Progress");

        // 3-D helpers: PathAnalizer.Awake/Start, controls.Awake/Start
        var station = Child(root.transform, "display_target_station");
        var line = Child(station.transform, "signal_line");
        Rend(line).gameObject.AddComponent<Signal_Line>();
        Rend(Child(line.transform, "plane_minimap"));
        Rend(Child(root.transform, "display_target_direction"));
        var arrow = Child(Child(root.transform, "display_target_arrow").transform, "arrow");
        Rend(arrow).gameObject.AddComponent<Signal_Arrow>();
        Names(Child(root.transform, "switch_detect").transform, "arrows");
        Shock(root.transform, "ElectricShockAtSwitchTurn");
        Shock(root.transform, "ElectricShockAtSwitchTurn_2");
        var hill = Child(root.transform, "sorting_hill_arrow");
        hill.AddComponent<Sorting_Hill_Arrow>();
        Rend(Child(hill.transform, "arrow"));
        foreach (var name in new[] { "path_highlight_helper", "path_of_target_helper", "path_of_repair_highlight_helper", "path_route_helper" })
        {
            var h = Child(root.transform, name);
            h.AddComponent<LineRenderer>().sharedMaterial = Mat();
            h.AddComponent<path_highlight>();
        }
        var full = Child(root.transform, "target_wagons_indicator_full");
        full.AddComponent<Target_wagons_indicator_full>();
        Rend(Child(full.transform, "wagons_indicator"));
        var ukazatel = Child(root.transform, "ukazatel");
        ukazatel.AddComponent<Ukazatel_repair>();
        Rend(Child(Child(ukazatel.transform, "kluch_parent").transform, "ukazatel_kluch"));
        Child(ukazatel.transform, "Minimap_Icon").AddComponent<MinimapIconScaler>();
        var disc = Child(root.transform, "disconnect_indicator");
        disc.AddComponent<Disconnect_Indicator>();
        Rend(Child(disc.transform, "sign"));
        Child(root.transform, "locomotive_indicator").AddComponent<Locomotive_Indicator>();
        var twi = Child(root.transform, "target_wagons_indicator");
        twi.AddComponent<Target_wagons_indicator>();
        Names(twi.transform, "part_1 part_2");
        Names(root.transform, "cleaner");
        Rend(Child(Child(root.transform, "semaphore_line").transform, "line"));

        // minimap: controls.Awake switches these off
        var minimap = Child(root.transform, "Minimap").transform;
        var mc = Child(minimap, "Camera_minimap");
        mc.AddComponent<Camera>();
        mc.AddComponent<CameraMinimap>();
        Names(minimap, "minimap_target minimapMainTrain minimapTargetDummyTrain");
        Ui(Child(minimap, "minimap_freetrain_disp_target").transform, "number").AddComponent<TMPro.TextMeshPro>();
    });

    // ---- small builders
    static GameObject Child(Transform parent, string name)
    {
        var g = new GameObject(name);
        g.transform.SetParent(parent, false);
        return g;
    }

    static GameObject Ui(Transform parent, string name, params Type[] types)
    {
        var g = new GameObject(name, typeof(RectTransform));
        g.transform.SetParent(parent, false);
        foreach (var t in types) g.AddComponent(t);
        return g;
    }

    static void Names(Transform parent, string names) { foreach (var n in names.Split(' ')) Ui(parent, n); }
    static void Add<T>(Transform parent, string names) where T : Component { foreach (var n in names.Split(' ')) Ui(parent, n, typeof(T)); }
    static void Labelled(Transform parent, string names) { foreach (var n in names.Split(' ')) Ui(Ui(parent, n, typeof(Button)).transform, "Text", typeof(Text)); }
    static void Labelled(Transform parent, params (string button, string label)[] names)
    {
        foreach (var (button, label) in names) Ui(Ui(parent, button, typeof(Button)).transform, label, typeof(Text));
    }

    // a slider with its fill image (controls reads "Fill Area/Fill") inside a parent that is switched off
    static void Bar(Transform parent, string holder, string slider)
    {
        var s = Ui(Ui(parent, holder).transform, slider, typeof(Slider)).transform;
        Ui(Ui(s, "Fill Area").transform, "Fill", typeof(Image));
    }

    // ElectricShock at a switch (PathAnalizer.Awake): child 0 the sprite, child 1 switched off
    static void Shock(Transform parent, string name)
    {
        var shock = Child(Child(parent, name).transform, "shock");
        Rend(Child(shock.transform, "sprite"));
        Child(shock.transform, "extra");
        shock.AddComponent<ElectricShock>();
    }

    static Material Mat() => new Material(Shader.Find("Standard"));
    static Renderer Rend(GameObject g) { var r = g.AddComponent<MeshRenderer>(); r.sharedMaterial = Mat(); return r; }
}
