// Builder of level_1's scenes ("mission_1", and "fp_level_1", "fp_level_2" in free play, which run on level_1's files) and of
// the prefabs and assets they load from Resources ("interface", "train_electric", "level_1_scheme", "minimap_cube", the ground
// tiles "terrain/level_1/terrainXxZ", the material "MobileTerrainNoZWrite", the free-hunt pools "TrackDamageSign" and
// "TrackRoughnessObj", the doors' lit texture). Scene and prefab files are not part of the project.
// Each object is here because a line of the game looks it up (GameObject.Find, transform.Find, GetComponent, Resources.Load);
// the comments name the class that does. Components are added in the order Awake must run (jobs.md 1b).
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class LevelScene
{
    /// <summary>Registers the builder of level_1's scenes and gives Resources the level's prefabs.</summary>
    public static void Register()
    {
        Host.RegisterScene("mission_1", BuildScene);
        Host.RegisterScene("fp_level_1", () => { BuildScene(); FreePlay1(); });
        Host.RegisterScene("fp_level_2", () => { BuildScene(); FreePlay2(); });
        AddPrefabs();
        LevelParts.AddPrefabs();
    }

    // ---- what the free-play maps hold beyond the level
    // fp_level_1: a cut of two cisterns on station track 2 for the sorting hill (G5, G8); the repair train with the snowplough
    // and the track-repair wagon on the east main line at x 1100 (G12, G13); the road with its level crossing at x 600 (G16)
    static void FreePlay1()
    {
        FreeTrains(("cisterns", 169, 0f), ("repair_train", 41, 0f));
        var paths = new GameObject("RoadPaths");                       // terrain/level_1_roadpaths: a loop of two lanes over the railway at x 600
        paths.AddComponent<CarGenerator>().cars = new[] { new CarGenerator.CarToGen { obj = Resources.Load<GameObject>("vaz"), quantity = 1 } };
        paths.AddComponent<RoadPaths>();
        var crossing = new GameObject("pereezd");                      // guards road block 1, its arms raised
        crossing.transform.position = new Vector3(600f, 0f, 0f);
        foreach (var side in new[] { "1", "2" })
        {
            Child(Child(crossing.transform, "pereezd_shlagbaum_" + side).transform, "arm").transform.localRotation = new Quaternion(0f, 0f, 0.65f, 0.76f);
            var lights = Child(crossing.transform, "pereezd_svetofor_" + side).transform;
            Child(lights, "post");
            Child(lights, "lamp_1", typeof(MeshRenderer));
            Child(lights, "lamp_2", typeof(MeshRenderer));
        }
        crossing.AddComponent<Pereezd>().controlled_block = 1;
    }

    // fp_level_2: a diesel locomotive just ahead (G10); on station track 2 a cut of a flat and the crane wagon, and a flat
    // beyond it (G11); an AI train that comes from the east to its station, TrainChecker (G15)
    static void FreePlay2()
    {
        FreeTrains(("diesel", 18, -10f), ("crane", 168, 0f), ("flat", 170, 0f));
        var bots = new GameObject("DummyTrainGenerator").AddComponent<DummyTrainGenerator>();
        bots.objs = new[] { Resources.Load<GameObject>("prefab/bot") };
        bots.quantitys = new[] { 2 };                                  // places at points 0 and 41; the first is left out
        bots.points_in_main_line = 82;
        bots.ids_black_list = new[] { 1 };
        new GameObject("TrainChecker").AddComponent<TrainChecker>();
    }

    /// <summary>The scene's FreeTrainGenerator: trains "FreeTrain_1".. (ids 11001..) of the prefabs "prefab/NAME", each with its head
    /// at point <c>cur</c> (direction +1) moved by <c>shift</c> metres.</summary>
    public static void FreeTrains(params (string prefab, int cur, float shift)[] trains) =>
        new GameObject("FreeTrainGenerator").AddComponent<FreeTrainGenerator>().freetrains = trains.Select((t, n) =>
            new FreeTrainsToGenerate("FreeTrain_" + (n + 1), Resources.Load<GameObject>("prefab/" + t.prefab), 11001 + n, t.cur, 1, t.shift, 0)).ToArray();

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
        // controls.Awake; the mission-complete dialog's "Next mission" names the scene on it and keeps it for Main_menu.Awake
        new GameObject("return_in_menu_link").AddComponent<return_in_menu>();
        new GameObject("tupik").transform.position = new Vector3(-180, 0, 0);   // mission_1_help: the dead end by switch 0 (point 20)
        var fx = new GameObject("Crash_FX");                           // Crash_FX.FX: a crash's smoke (TrainCollisionMain), controls.quick_restart
        for (int i = 0; i < 4; i++) Child(fx.transform, "smoke_" + i, typeof(ParticleSystem), typeof(Smoke_Crash));   // its pool
        fx.AddComponent<Crash_FX>();
        new GameObject("ElectricShockGenerator").AddComponent<ElectricShockGenerator>();   // controls.quick_restart; quantity 0: no sparks
        // the sorting hill: controls.Awake loads terrain/level_1_brakers (braker 0 by point 19, working switch 0), so the level's
        // scenes hold its braker (controls.quick_restart restarts it)
        var b = new GameObject("braker");
        b.transform.position = new Vector3(-200, 0, 0);
        b.AddComponent<BoxCollider>().isTrigger = true;
        Child(b.transform, "retarder", typeof(MeshRenderer));
        b.AddComponent<braker>().nearpoint = 19;
        // beside it the post whose tap chooses how cuts are sorted (controls.click_train: a collider "post" without a body) and
        // SortTypeControl, which shows the chosen track over the uncoupling point (TYPE_SET) while a cut is coupled
        new GameObject("post", typeof(BoxCollider)).transform.position = new Vector3(-200, 0, 10);
        new GameObject("SortTypeControl").AddComponent<SortTypeControl>().transform.position = new Vector3(-200, 0, 0);
        LevelParts.Build(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    // ---- prefabs from Resources
    static void AddPrefabs()
    {
        Prefab("interface", Interface);
        Prefab("train_electric", TrainElectric);
        Prefab("train_diesel", g =>                                    // FreePlay.json's diesel: the electric's cars, configurations.txt line 2's values
        {
            TrainElectric(g);
            Locomotive(g.GetComponent<MainTrain>(), false);
        });
        var range = Resources.Load<TextAsset>("terrain/level_1_terrain").text.Split(':').Select(int.Parse).ToArray();   // xmin:xmax:zmin:zmax
        Prefab("level_1_scheme", g =>                                  // controls.Awake (minimap); CameraMinimap.Start frames its bounds, move keeps to them
        {
            Rend(g);
            g.AddComponent<MeshFilter>().sharedMesh = new Mesh   // the map over the ground tiles, 500 m each (DisableFarObjects.unit)
            {
                vertices = new[] { new Vector3(range[0] * 500, 0, range[2] * 500), new Vector3((range[1] + 1) * 500, 0, (range[3] + 1) * 500) }
            };
        });
        for (int x = range[0]; x <= range[1]; x++)                      // the ground tiles: CreateObjs, DisableFarObjects.Start
            for (int z = range[2]; z <= range[3]; z++)
                Prefab("terrain/level_1/terrain" + x + "x" + z, g => Rend(g));
        Host.AddResource("material/MobileTerrainNoZWrite", Mat());   // ObjectsGenerator.CreateObjs; not among the data files yet
        Prefab("minimap_cube", g => Rend(g));                          // TrainCollisionMain.Awake
        Prefab("semaphore_lights", g =>                                // ObjectsGenerator.CreateSemaphores: a signal and its lamp
        {
            Rend(g);                                                   // the mast, whose coming into sight starts the lamp (semaphore.OnBecameVisible)
            var s = g.AddComponent<semaphore>();
            s.light = Child(g.transform, "light", typeof(MeshRenderer));
            s.color_red_on = new Color(1, 0, 0, 1);
            s.color_green_on = new Color(0, 1, 0, 1);
            s.color_yellow_on = new Color(1, 1, 0, 1);
        });
        Host.AddResource("textures/trains/emission/doors_emission", new Texture2D(1, 1));   // TrainCollisionMain.SetEmissionTex (night): "doors" + _emission
        // free hunt: controls.Start adds TrackDamage and TrackRoughness, whose Awake fill their pools with these
        Prefab("TrackDamageSign", g =>
        {
            Child(g.transform, "Minimap_Icon", typeof(BoxCollider));
            Rend(Child(g.transform, "dirt"));
            g.AddComponent<TrackDamageObj>();
        });
        Prefab("TrackRoughnessObj", g =>
        {
            g.AddComponent<LineRenderer>().sharedMaterial = Mat();
            Child(g.transform, "Minimap_Icon");
            g.AddComponent<TrackRoughnessObj>();
        });
        // the trains of the free-play maps (FreeTrainGenerator, DummyTrainGenerator; a save reloads them by these names)
        Action<TrainCollisionMain> cistern = tc => tc.name = "vagon_cisterna";   // TrainCollisionMain gives the type by name
        TrainPrefab<FreeTrain>("cisterns", cistern, cistern);
        // FreePlay.json's freight train (type 3), which only the add-train panel offers: a diesel and a cistern, which
        // FreeTrain.Add_Wagons copies to the panel's wagon count (a name with "FreeTrain" is loaded from prefab/: controls.Add_Train)
        TrainPrefab<FreeTrain>("FreeTrain_freight", Diesel, cistern);
        // the repair train: a diesel (configurations.txt, line 2) pushing the snowplough sdpm2 and the track-repair wagon, a
        // train of its own (MainTrain) that the player takes over with a tap (MainTrain.switch_train)
        var repair = TrainPrefab<MainTrain>("repair_train", Plough, RepairTrack, Diesel).GetComponent<MainTrain>();
        Locomotive(repair, false);
        repair.gameObject.AddComponent<FreeTrain>();
        TrainPrefab<FreeTrain>("crane", Flat, Crane);
        TrainPrefab<FreeTrain>("flat", Flat);
        TrainPrefab<FreeTrain>("diesel", Diesel);
        var bot = TrainPrefab<DummyTrain>("bot", Flat, Flat).GetComponent<DummyTrain>();
        bot.station_type_to_use = 1;
        bot.start_increment = -1;
        // weather: Sediment.Start's rain and snow cells; Snowdrifts' drift (a mesh whose upper vertices the plough clears) and its map icon
        Prefab("rain", g => Child(g.transform, "drops", typeof(MeshRenderer)));
        Prefab("snow", g => Child(g.transform, "flakes", typeof(MeshRenderer)));
        Prefab("Snowdrifts_Icon", g => { });
        Prefab("sugrob", g =>
        {
            g.AddComponent<BoxCollider>();
            g.AddComponent<MeshRenderer>().sharedMaterial = Mat();
            g.AddComponent<MeshFilter>().sharedMesh = new Mesh
            {
                vertices = Enumerable.Range(0, 12).Select(i => new Vector3(0.5f * Mathf.Cos(i * 0.52f), 0.3f, 0.5f * Mathf.Sin(i * 0.52f))).ToArray()
            };
            Child(Child(g.transform, "top").transform, "mesh", typeof(MeshRenderer));
            g.AddComponent<Snowdrift>();
        });
        Prefab("vaz", g =>                                             // CarGenerator's car
        {
            g.AddComponent<Car>();
            var body = Child(g.transform, "vaz_body", typeof(Rigidbody), typeof(BoxCollider));
            Child(body.transform, "parent", typeof(MeshRenderer));
            body.AddComponent<CarCollision>();
        });
    }

    public static readonly Action<TrainCollisionMain> Flat = tc => { };
    static void Diesel(TrainCollisionMain tc) { tc.trainType = 2; tc.wagonType = 3; Lights(tc); }   // configurations.txt, type 2

    /// <summary>A locomotive's lamps under its body (TrainCollisionMain.Awake -> SetLights, which tells the ends apart by distance):
    /// the headlights "Light" at the front and "Light_2" at the back (child 0 the spot lighting the track, 1 its beam, 2 and 3 the
    /// left and right lamp, which LightShift moves), the red lights "Light_Red" and "Light_Red_2" (children 0 and 1 the lamps).</summary>
    public static void Lights(TrainCollisionMain tc)
    {
        var body = tc.transform.GetChild(0);
        foreach (var (name, z) in new[] { ("Light", -tc.first_axis), ("Light_2", tc.second_axis + tc.third_axis) })
        {
            var light = Child(body, name).transform;
            light.localPosition = new Vector3(0f, 2f, z);
            Child(light, "spot", typeof(Light));
            Child(light, "beam", typeof(MeshRenderer));
            Child(light, "lamp_left", typeof(MeshRenderer)).transform.localPosition = new Vector3(-0.8f, 0f, 0f);
            Child(light, "lamp_right", typeof(MeshRenderer)).transform.localPosition = new Vector3(0.8f, 0f, 0f);
        }
        foreach (var (name, z) in new[] { ("Light_Red", -tc.first_axis), ("Light_Red_2", tc.second_axis + tc.third_axis) })
        {
            var light = Child(body, name).transform;
            light.localPosition = new Vector3(0f, 1f, z);
            Child(light, "lamp_left", typeof(MeshRenderer)).transform.localPosition = new Vector3(-0.8f, 0f, 0f);
            Child(light, "lamp_right", typeof(MeshRenderer)).transform.localPosition = new Vector3(0.8f, 0f, 0f);
        }
    }

    // the crane wagon kmp65m, its arm animated
    static void Crane(TrainCollisionMain tc)
    {
        tc.trainType = 10001;
        tc.repair_wagon = true;
        tc.transform.GetChild(0).gameObject.AddComponent<Animation>();
    }

    // the track-repair wagon: its crane arm (Animator) plays a 2 s clip, then a reload clip
    static void RepairTrack(TrainCollisionMain tc)
    {
        tc.track_repair_wagon = true;
        // Unity's AnimationClip.length and RuntimeAnimatorController.animationClips are read-only
        // there and get their values from the clip and controller assets; the stub classes let
        // this line set a 2 s length and the clip list directly.
        var clips = new[] { new AnimationClip { length = 2f }, new AnimationClip { length = 2f } };
        tc.gameObject.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { animationClips = clips };
    }

    // the snowplough wagon sdpm2: at each end a plough (Plug_1, Plug_2) with its two animated blades and its cleaning box
    static void Plough(TrainCollisionMain tc)
    {
        tc.name = "vagon_sdpm2";
        tc.snowplow_wagon = true;
        foreach (var end in new[] { "Plug_1", "Plug_2" })
        {
            var plug = Child(tc.transform.GetChild(0), end).transform;
            var blade = Child(plug, "sdpm2_plug", typeof(Animator)).transform;
            Child(blade, "PL_14_low", typeof(BoxCollider));
            Child(blade, "PL_21_low", typeof(BoxCollider));
            Child(plug, "sdpm2_plug_niz", typeof(Animator));
            var system = Child(plug, "Dynamic_System");
            Child(system.transform, "Spray Particle System", typeof(ParticleSystem));
            Child(system.transform, "Foggy Particle System", typeof(ParticleSystem));
            var box = Child(system.transform, "clean_cube", typeof(BoxCollider));
            box.tag = "snowplow";
            box.SetActive(false);
            system.AddComponent<Snowplow>();
        }
    }

    /// <summary>A train prefab as the generators get it ("prefab/<paramref name="name"/>", where saves reload it): tagged "train", the
    /// train class on the root, one wagon per <paramref name="wagons"/> entry (a flat wagon "vagon_platforma_N": Rigidbody, BoxCollider,
    /// TrainCollisionMain, the body "parent" as child 0), which that entry then sets.</summary>
    public static GameObject TrainPrefab<T>(string name, params Action<TrainCollisionMain>[] wagons) where T : Component => Prefab("prefab/" + name, root =>
    {
        root.tag = "train";                                            // controls.Start: the trains whose wagons get ids
        root.AddComponent<T>();
        for (int i = 0; i < wagons.Length; i++)
        {
            var tc = Child(root.transform, "vagon_platforma", typeof(Rigidbody), typeof(BoxCollider)).AddComponent<TrainCollisionMain>();
            tc.first_axis = 3f; tc.second_axis = 12f; tc.third_axis = 3f;
            Child(tc.transform, "parent", typeof(MeshRenderer));
            wagons[i](tc);
            tc.name += "_" + i;                                        // the kind (TrainCollisionMain reads it) and the place in the train
        }
    });

    /// <summary>A prefab in Resources at <paramref name="resource"/> (named as its last part): an inactive root that
    /// <paramref name="fill"/> builds, an asset outside the scene.</summary>
    public static GameObject Prefab(string resource, Action<GameObject> fill)
    {
        var root = new GameObject(resource.Substring(resource.LastIndexOf('/') + 1));
        root.SetActive(false);
        fill(root);
        Host.AddResource(resource, root);
        return root;
    }

    // the train of configurations.txt line 1: electric, wagon types 1, 2, 2, -1
    static void TrainElectric(GameObject root)
    {
        root.tag = "train";                                            // controls.Start: the trains whose wagons get ids (saves)
        var mt = root.AddComponent<MainTrain>();
        Locomotive(mt, true);
        mt.allow_door_open = true;                                     // a passenger train: MainTrain.Awake inits the doors of each wagon
        root.AddComponent<FreeTrain>();                                // ObjectsGenerator.Awake, MainTrain.Awake
        int[] types = { 1, 2, 2, -1 };
        for (int i = 0; i < types.Length; i++)
        {
            var wagon = Child(root.transform, "wagon_" + i);           // MainTrain: the children are the wagons
            wagon.AddComponent<Rigidbody>();
            wagon.AddComponent<BoxCollider>();
            var tc = wagon.AddComponent<TrainCollisionMain>();
            tc.trainType = 1;
            tc.wagonType = types[i];
            tc.first_axis = 4f;
            tc.second_axis = 15f;
            tc.third_axis = 4f;
            var body = Child(wagon.transform, "parent");               // GetChild(0): the body; TrainCollisionMain.init_doors: parent/doors/dver0NN
            Rend(body);
            var doors = Child(body.transform, "doors").transform;      // meshes: SetEmissionTex lights them at night
            foreach (var door in "dver001 dver002 dver003 dver004".Split(' ')) Child(doors, door, typeof(MeshRenderer));
            if (i == 0) Child(body.transform, "pantograf", typeof(BoxCollider));   // ElectricShock.OnTriggerEnter: what meets a spark
            if (i == 0) Lights(tc);
            if (types[i] < 0) wagon.transform.GetChild(0).localPosition = new Vector3(0, 0, 15f);   // turned round (MainTrain.Start)
        }
    }

    /// <summary>A locomotive's MainTrain with the values of configurations.txt, line 1 (electric) or line 2 (diesel), as
    /// TrainConfigurationManager.SetMainTrainParams sets them for a type below 100.</summary>
    public static void Locomotive(MainTrain mt, bool electric)
    {
        mt.is_electric = electric; mt.electricity_type = (byte)(electric ? 1 : 0); mt.max_speed = electric ? 56f : 33f;
        mt.min_derail_accel = 3000000f; mt.max_derail_accel = 250000000f; mt.engine_force = electric ? 10000f : 12000f;
        mt.friction_force_at_max_speed = 20000f; mt.brake_force = electric ? 50000f : 60000f; mt.koef_air_resistance = electric ? 0.4f : 0.5f;
        mt.koef_friction = 12f; mt.fuel_start = 300f;
        mt.engine_sound = electric ? "engine" : "engine_diesel"; mt.svistok_sound = electric ? "svistok_er2" : "svistok"; mt.tifon_sound = electric ? "tifon_er2" : "tifon";
        mt.enginePitchMin = electric ? 1f : 0.8f; mt.enginePitchMax = electric ? 1f : 1.6f;
        mt.is_locomotive = mt.allow_connection = true;
    }

    // ---- the "interface" prefab
    static void Interface(GameObject root)
    {
        // minimap, before the Interface Camera: CameraMinimap.Awake finds minimapTargetDummyTrain before controls.Awake switches them off
        var minimap = Child(root.transform, "Minimap").transform;
        var mc = Child(minimap, "Camera_minimap");
        mc.AddComponent<Camera>();
        mc.AddComponent<CameraMinimap>();
        Names(minimap, "minimap_target minimapMainTrain minimapTargetDummyTrain");
        Ui(Child(minimap, "minimap_freetrain_disp_target").transform, "number").AddComponent<TMPro.TextMeshPro>();

        // the canvas before the Interface Camera: Messages.Start sets Messages.MES, to which controls.Start adds (free hunt)
        var canvas = Ui(root.transform, "Canvas");
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<ScreenMessages>();                         // ScreenMessages.SM: controls' toasts
        var c = canvas.transform;
        Add<Text>(Add<Image>(Ui(c, "Panel_Plashka").transform, "Image_SCREEN_MESSAGE"), "Text_SCREEN_MESSAGE_1 Text_SCREEN_MESSAGE_2");
        // controls.Awake
        Add<CanvasGroup>(c, "Panel_top_interface Image_SPEED_LIMIT TYPE_SET");
        Add<CanvasGroup, BoxCollider>(c, "Panel_transparent_interface");   // controls.Update: a touch of the screen where nothing else lies
        Add<Text>(c, "Text_SPEED_LIMIT_TEXT Text_USE_ZOOM Text_SCORES_Add_Train Text_SCORES_FULL_Add_Train Text_WAGON_COUNT Text_REPAIR_NAME");
        // the buttons: controls.Update raycasts them by name; controls.Start moves some and switches their colliders off
        Add<Image, BoxCollider>(c, "Image_ADD_TRAIN Image_ALL_POWER Image_CAMERA_POINT Image_CAMERA_v2 Image_CONNECT Image_CRANE Image_CRANE_MODE " +
            "Image_CRUISE_CONTROL Image_DISCONNECT Image_FXSOUND Image_GO Image_GRINDING Image_HORN Image_INSIDELIGHT " +
            "Image_MAP Image_MAP_OFF Image_MENU Image_MESSAGES Image_MUSIC Image_OPEN_DOOR Image_PAUSE Image_RAILDIRTCLEAN " +
            "Image_REVERSE Image_SAVE Image_SETTINGS Image_SIGNAL Image_SNOWBLADE Image_STOP Image_SWITCH Image_SWITCH_ROTATION " +
            "Image_TRACK_MEASURE Image_TRACK_REPAIR Image_TYPE_SWITCH");
        Add<Image, BoxCollider>(Ui(c, "SETTINGS_PARENT").transform, "Image_HEADLIGHT");   // controls.Start: settings_parent.Find
        // lamps and highlights: controls.Awake/Start
        Add<Image>(c, "Image_OPEN_DOOR_door_1 Image_OPEN_DOOR_door_2 Image_OPEN_DOOR_lamp Image_CONNECT_lamp Image_DISCONNECT_lamp " +
            "Image_CONNECT_FREE_lamp Image_CONNECT_FREE Image_FOLLOW_TRAIN_lamp Image_SHOW_ICONS_lamp Image_HEADLIGHT_lamp Image_INSIDELIGHT_lamp " +
            "Image_ALL_POWER_lamp Image_SNOWBLADE_lamp Image_TRACK_REPAIR_lamp Image_TRACK_MEASURE_lamp Image_CRUISE_CONTROL_lamp Image_GRINDING_lamp " +
            "Image_RAILDIRTCLEAN_lamp Image_SETTINGS_lamp Image_MAP_OFF_lamp Image_CRANE_lamp Image_MESSAGES_lamp Image_OPEN_DOOR_PROGRESS Image_VINETKA " +
            "Image_OPEN_DOOR_HL Image_CONNECT_HL Image_DISCONNECT_HL Image_GO_HL Image_REVERSE_HL Image_STOP_HL Image_SWITCH_HL Image_SWITCH_ROTATION_HL " +
            "Image_TARGET_HL Image_CAMERA_HL Image_HORN_HL Image_MAP_HL Image_CRANE_HL Image_SETTINGS_HL Image_ALL_POWER_HL Image_SNOWBLADE_HL " +
            "Image_TRACK_REPAIR_HL Image_CRUISE_HL Image_MEASURE_HL Image_BUTTON_FOCUS");
        Add<Text>(c, "Text_PATH_NUMBER Text_SPEED Text_SCORES Text_BEST_SCORES Text_BEST_SCORES_NAME Text_TIME Text_TIMELIMIT_NAME Text_TIMELIMIT Text_TARGET");
        Ui(c, "Banner").AddComponent<Button>();
        Add<Image>(Ui(c, "LOAD_INDICATOR").transform, "Image_LOAD_INDICATOR");     // its parent is the rect switched off
        Add<Image>(Ui(c, "BUSY_INDICATOR").transform, "Image_BUSY_INDICATOR");     // controls.Start: same
        Labelled(c, "Button_Minimap Button_Minimap_2 Button_Minimap_3");
        Bar(Ui(c, "FUEL_PARENT").transform, "Slider_FUEL");           // the parents are switched off by controls
        Bar(Ui(c, "RECOVER_PARENT").transform, "Slider_RECOVER");
        Bar(Ui(c, "REPAIR_PARENT").transform, "Slider_REPAIR");
        Bar(c, "Slider_Speed_Shock_Time");
        Ui(c, "Image_TARGET_ARROW").AddComponent<Image>().gameObject.AddComponent<Signal_Arrow_on_screen>();
        var progress = Ui(c, "Image_MISSION_PROGRESS");
        progress.AddComponent<Image>();
        progress.AddComponent<MissionProgress>();
        Ui(c, "Panel_Minimap", typeof(BoxCollider));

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

        canvas.AddComponent<Messages>();                               // Messages.MES: the message log (ScreenMessages adds to it)
        var messages = Ui(c, "Panel_Messages").transform;              // controls.Awake, Messages.Start
        var message = Ui(Ui(Ui(messages, "Scroll View").transform, "Viewport").transform, "Content").transform;
        message = Add<Text>(Ui(message, "Message").transform, "Text_Time Text_Text").parent;   // children 0-3: time, text, two buttons
        Labelled(message, "Button_Action_1 Button_Action_2");
        foreach (var mode in new[] { "DELETE_MESSAGES", "TRACK_DAMAGE_MODE", "CRANE_MODE_v2", "AI_BREAKDOWN_MODE", "BREAKDOWN_MODE" })
        {
            var image = Ui(messages, "Image_" + mode, typeof(Button)).transform;   // Messages.Start: the Button, found on the closed panel
            Ui(image, "Image_" + mode.Replace("_v2", "") + "_lamp");
        }
        var save = Ui(c, "Panel_Save", typeof(SavePanel)).transform;    // controls.Awake; SavePanel.Start when the panel first opens
        Labelled(save, "Button_Close_Save");
        var edit = Ui(Ui(save, "File_Edit_Parent").transform, "File_Edit").transform;
        Ui(edit, "File_Edit_name_InputField", typeof(InputField));
        Labelled(edit, "File_Edit_Button_1");
        var file = Ui(Ui(Ui(Ui(Ui(save, "Scroll Parent").transform, "Scroll View").transform, "Viewport").transform, "Content").transform, "File").transform;
        Add<Text>(file, "Text_Date Text_Name");                        // children 0-3: date, name, delete, select
        Labelled(file, "Button_Delete_File Button_Select_File");
        var add = Ui(c, "Panel_Add_Train").transform;                  // controls.Awake
        Add<Button>(add, "Button_Next_Train Button_Prev_Train Button_Add_Train Button_Add_Wagon Button_Remove_Wagon");
        for (int i = 1; i <= 10; i++)                                  // controls.Set_Train_Buttons colours their Image
            Names(Ui(add, "Button_Color_" + i, typeof(Image), typeof(Button)).transform, "Image_Ruble_Sign Image_Download_Sign");
        Names(add, "Image_Button_Color_Select");

        // ObjectsGenerator.Awake: the loading bar
        Add<Slider>(Ui(c, "Panel_Progress").transform, "Slider_Progress");

        var ic = Child(root.transform, "Interface Camera");            // PathAnalizer.Awake and everyone: controls
        ic.AddComponent<Camera>();
        var ctrl = ic.AddComponent<controls>();
        ctrl.freetrainpool = new FreeTrain[100];                       // inspector: the pool that controls.Start fills
        // inspector: the icons that controls puts on the Images of the signal in the cab (Image_SIGNAL), pause, sound, music and
        // crane mode; blank placeholders named after their fields. The scene's Image_PAUSE, _FXSOUND and _MUSIC show the first
        foreach (var field in ("red_sprite yellow_sprite green_sprite pause_sprite unpause_sprite fxsound_sprite fxsound_sprite_disabled " +
            "music_sprite music_sprite_disabled crane_mode_sprite crane_mode_sprite_disabled").Split(' '))
        {
            var sprite = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
            sprite.name = field;
            typeof(controls).GetField(field).SetValue(ctrl, sprite);
        }
        c.Find("Image_PAUSE").GetComponent<Image>().sprite = ctrl.pause_sprite;
        c.Find("Image_FXSOUND").GetComponent<Image>().sprite = ctrl.fxsound_sprite;
        c.Find("Image_MUSIC").GetComponent<Image>().sprite = ctrl.music_sprite;

        // 3-D helpers: PathAnalizer.Awake/Start, controls.Awake/Start
        var station = Child(root.transform, "display_target_station");
        var line = Child(station.transform, "signal_line");
        Rend(line).gameObject.AddComponent<Signal_Line>();
        Rend(Child(line.transform, "plane_minimap"));
        Rend(Child(root.transform, "display_target_direction"));
        var arrow = Child(Child(root.transform, "display_target_arrow").transform, "arrow");
        Rend(arrow).gameObject.AddComponent<Signal_Arrow>();
        // the switch marker: the arrows over the switch ahead and "no_electricity" (switch_detect.Start); its OnTriggerEnter with the
        // first wagon moves it to the next switch (PathAnalizer.switch_detect_shift)
        var detect = Child(root.transform, "switch_detect");
        var arrows = Child(detect.transform, "arrows").transform;
        Child(arrows, "forward", typeof(MeshRenderer));
        Child(arrows, "turn", typeof(MeshRenderer));
        Child(detect.transform, "no_electricity");
        detect.AddComponent<BoxCollider>().isTrigger = true;
        detect.AddComponent<switch_detect>();
        Shock(root.transform, "ElectricShockAtSwitchTurn");
        Shock(root.transform, "ElectricShockAtSwitchTurn_2");
        var hill = Child(root.transform, "sorting_hill_arrow");
        hill.AddComponent<Sorting_Hill_Arrow>();
        Child(hill.transform, "arrow").AddComponent<SpriteRenderer>().sharedMaterial = Mat();   // Renderer and SpriteRenderer in one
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
    }

    // ---- small builders
    /// <summary>A child object with these components; a renderer gets a material.</summary>
    public static GameObject Child(Transform parent, string name, params Type[] types)
    {
        var g = new GameObject(name);
        g.transform.SetParent(parent, false);
        foreach (var t in types) g.AddComponent(t);
        foreach (var r in g.GetComponents<Renderer>()) r.sharedMaterial = Mat();
        return g;
    }

    // an object of a canvas, on the "UI" layer as in the game (controls.Update raycasts the interface on it)
    public static GameObject Ui(Transform parent, string name, params Type[] types)
    {
        var g = new GameObject(name, typeof(RectTransform)) { layer = 5 };
        g.transform.SetParent(parent, false);
        foreach (var t in types) g.AddComponent(t);
        return g;
    }

    public static void Names(Transform parent, string names) { foreach (var n in names.Split(' ')) Ui(parent, n); }
    static Transform Add<T>(Transform parent, string names) where T : Component
    {
        GameObject last = null;
        foreach (var n in names.Split(' ')) last = Ui(parent, n, typeof(T));
        return last.transform;
    }
    static void Add<T, U>(Transform parent, string names) where T : Component where U : Component { foreach (var n in names.Split(' ')) Ui(parent, n, typeof(T), typeof(U)); }
    static void Labelled(Transform parent, string names) { foreach (var n in names.Split(' ')) Ui(Ui(parent, n, typeof(Button)).transform, "Text", typeof(Text)); }
    static void Labelled(Transform parent, params (string button, string label)[] names)
    {
        foreach (var (button, label) in names) Ui(Ui(parent, button, typeof(Button)).transform, label, typeof(Text));
    }

    // a slider with its fill image: controls reads "Fill Area/Fill"
    static void Bar(Transform parent, string slider) => Ui(Ui(Ui(parent, slider, typeof(Slider)).transform, "Fill Area").transform, "Fill", typeof(Image));

    // ElectricShock at a switch (PathAnalizer.Awake): child 0 the sprite, child 1 switched off
    static void Shock(Transform parent, string name)
    {
        var shock = Child(Child(parent, name).transform, "shock");
        Rend(Child(shock.transform, "sprite"));
        Child(shock.transform, "extra");
        shock.AddComponent<ElectricShock>();
    }

    public static Material Mat() => new Material(Shader.Find("Standard"));
    static Renderer Rend(GameObject g) { var r = g.AddComponent<MeshRenderer>(); r.sharedMaterial = Mat(); return r; }
}
