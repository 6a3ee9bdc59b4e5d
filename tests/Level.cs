// The level tests' fixture: they come into level_1's scenes, which the player's LevelScene builds, from what the main menu
// leaves alive (the DontDestroyOnLoad "Adv" and the language that LocalizeMain loads). Below: the helpers the level tests share
// (the driver's hands and eyes, what a test adds to the scene, and the physics messages and taps that the stand-in sends).
using System.Collections.Generic;

public abstract class LevelTest : GameTest, IDisposable
{
    /// <summary>Errors and exceptions logged while the log is on.</summary>
    protected readonly List<string> Errors = new List<string>();
    /// <summary>
    /// The handler is kept in a field so that Dispose removes the same delegate. Debug.Logged is
    /// static, so a handler left attached would keep collecting later tests' errors into this list.
    /// </summary>
    readonly Action<LogType, string> collect;

    protected LevelTest()
    {
        collect = (type, text) => { if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert) Errors.Add(text); };
        Debug.Logged += collect;
    }

    /// <summary>
    /// Because LevelTest lists IDisposable again, the interface maps to this method rather than the
    /// hidden base one. It detaches the handler first, then runs the base cleanup.
    /// </summary>
    public new void Dispose() { Debug.Logged -= collect; base.Dispose(); }

    /// <summary>
    /// Distinct and Take keep the message short when an error repeats every frame.
    /// </summary>
    protected void AssertNoErrors() => Xunit.Assert.True(Errors.Count == 0, string.Join("\n\n", Errors.Distinct().Take(6)));

    protected static controls Ctrl => controls.CTRL;
    protected static MainTrain Train => ObjectsGenerator.OG.maintrain;

    /// <summary>Comes into the level as the game does: from what the main menu leaves alive, through SceneManager.LoadScene, then runs
    /// frames. For free play ("fp_level_1") the menu's Freeplay_link is made (set it with <paramref name="freeplay"/>) and a new game begun.</summary>
    protected void LoadLevel(string scene = "mission_1", int frames = 200, Action<Freeplay_link> freeplay = null)
    {
        Menu(scene.StartsWith("fp_"), freeplay);
        if (scene.StartsWith("fp_")) DataPersistenceManager.DPM.NewGame(scene);   // Main_menu, Button_Start_FreePlay
        SceneManager.LoadScene(scene);
        Frames(frames);
    }

    /// <summary>Loads the save persistentDataPath/<paramref name="name"/>.ets as the menu's LoadPanel does (DataPersistenceManager.LoadInit).</summary>
    protected void LoadSave(string name, int frames = 200)
    {
        Menu(true, null);
        DataPersistenceManager.DPM.LoadInit(name);
        Frames(frames);
    }

    /// <summary>
    /// Set on the first Menu call of this test instance. Later loads in the same test do not add
    /// the sceneLoaded handler a second time.
    /// </summary>
    bool registered;

    // back in the menu (a level that is running is left as the game leaves it), with the objects the menu keeps for the level
    void Menu(bool freeplay, Action<Freeplay_link> set)
    {
        if (!registered)
        {
            Host.SetScenes("boot", "main_menu", "mission_1", "fp_level_1", "fp_level_2");
            LevelScene.Register();
            SceneManager.sceneLoaded += (s, m) => Debug.unityLogger.logEnabled = true;   // ObjectsGenerator.Awake switched it off (jobs.md 1b)
            registered = true;
        }
        // A running level is left by loading main_menu and giving it one frame, so the level's
        // objects go the way the game sends them before the leftovers are built.
        if (SceneManager.GetActiveScene().IsValid()) { SceneManager.LoadScene("main_menu"); Frames(1); }
        Host.Build(() => MenuLeftovers(freeplay, set));
        Frames(1);
        Errors.Clear();   // the menu's own log (no Addressables catalogue in this player) is not the level's
    }

    // ---- what the main menu leaves: Advertisment.AD (controls.LoadUserPrefs reads AD.noadv), IAPManager and AddressablesManager
    // (Advertisment.Start), DataSettings, the dictionary (controls.Start), and in free play Freeplay_link and DataPersistenceManager (controls.Awake, G21)
    static void MenuLeftovers(bool freeplay, Action<Freeplay_link> set)
    {
        var canvas = new GameObject("Canvas", typeof(RectTransform));   // menu canvas: LocalizeMain; Advertisment.Start hides the settings buttons
        canvas.AddComponent<LocalizeMain>();
        var settings = Ui(canvas.transform, "Panel_Settings_Menu").transform;
        Names(settings, "Button_Show_Privacy_Chinese Button_Show_Terms_Chinese Button_Privacy_Protection_Settings Button_Privacy_Settings");
        Ui(canvas.transform, "Button_Back_from_Load", typeof(Button));   // DataPersistenceManager.LoadInit
        var adv = new GameObject("Adv");
        adv.AddComponent<IAPManager>();
        adv.AddComponent<AddressablesManager>();
        adv.AddComponent<Advertisment>();
        adv.AddComponent<DataSettings>();                              // DataSettings.DS, kept for the level (MainMenuScene)
        // In missions only the canvas and Adv are left; Freeplay_link and DataPersistenceManager
        // exist only in free play.
        if (!freeplay) return;
        var link = new GameObject("Freeplay_link").AddComponent<Freeplay_link>();   // Main_menu keeps it (DontDestroyOnLoad)
        link.task = "task_passenger_1";
        link.train = "train_electric";
        // The test's changes go in after the defaults and before the level reads the link.
        set?.Invoke(link);
        UnityEngine.Object.DontDestroyOnLoad(link.gameObject);
        new GameObject("DataPersistenceManager").AddComponent<DataPersistenceManager>();   // NewGame or LoadInit keeps it
    }


    // ==== what the level tests share

    // ---- the driver's hands and eyes
    /// <summary>An Input button held for <paramref name="hold"/> frames, up in the frame after; and the frame after its action.</summary>
    protected static void Press(string button, int hold = 1)
    {
        // The button is pressed again in each of the `hold` frames. The two frames after give one
        // frame with it up and one for its action.
        for (int i = 0; i < hold; i++) { Input.Press(button); Frames(1); }
        Frames(2);
    }

    /// <summary>The throttle (1 full, -1 the brake) set for <paramref name="frames"/> frames, and left so.</summary>
    protected static void Drive(float vertical, int frames) { Input.SetAxis("Vertical", vertical); Frames(frames); }

    /// <summary>Full throttle until <paramref name="until"/> holds, then <see cref="Stop"/>.</summary>
    protected static void DriveTo(Func<bool> until) { Input.SetAxis("Vertical", 1f); Until(until); Stop(); }

    /// <summary>The brake until the train stands, then the throttle off.</summary>
    protected static void Stop()
    {
        Input.SetAxis("Vertical", -1f);
        // Capped at 2000 frames, so Stop can return with the train still moving.
        Until(() => Train.speed <= 0.01f, 2000);
        Drive(0f, 5);
    }

    /// <summary>
    /// Until gives up silently after `most` frames without failing. When `done` already holds, no
    /// frame is run. Callers check the outcome with their own asserts.
    /// </summary>
    protected static void Until(Func<bool> done, int most = 5000) { for (int f = 0; f < most && !done(); f++) Frames(1); }
    /// <summary>
    /// GameObject.Find sees active objects only, so clicking a hidden button throws.
    /// </summary>
    protected static void Click(string button) { GameObject.Find(button).GetComponent<Button>().onClick.Invoke(); Frames(2); }
    protected static string TextOf(string name) => GameObject.Find(name).GetComponent<Text>().text;
    protected static string Word(string key) => LocalDictionary.dictionary[key];
    /// <summary>An object of the interface, also one switched off.</summary>
    protected static GameObject InUi(string name) => Ctrl.transform.root.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;

    // ---- what a test adds to the level
    /// <summary>Level data that level_1's files do not hold, in the form the game reads it (a Resources text).</summary>
    protected static void LevelData(string resource, string text) => Host.AddResource(resource, new TextAsset(text));

    /// <summary>What the level's scene holds beyond the fixture: built with it each time it loads (also from a save), before the first Start.</summary>
    protected static void InScene(Action build) => SceneManager.sceneLoaded += (s, m) => { if (s.name != "main_menu") Host.Build(build); };

    protected static FreeTrain Free(int n = 1) => GameObject.Find("FreeTrain_" + n).GetComponent<FreeTrain>();

    // ---- what the physics engine would send (the stand-in sends nothing), handed to the game's own handlers
    /// <summary>Creeps up to the free train ahead until the buffers touch (see <see cref="Touch"/>), and stops.</summary>
    protected static void CreepTo(FreeTrain ft, float impulse = 50f)
    {
        Drive(1f, 20);
        Input.SetAxis("Vertical", 0f);
        // This reads the gap as the free train's x minus the player's, so it only works with the
        // free train on the +x side.
        Until(() => ft.pos_for_reverse.x - Train.pos.x <= ft.between_wagon_distance);
        // The player's first wagon meets the free train's last real wagon, at index
        // Real_wagon_count - 1.
        Touch(Train.wagon_tc[0], ft.wagon_tc[ft.Real_wagon_count - 1], impulse);
        Drive(-1f, 10);
        Input.SetAxis("Vertical", 0f);
    }

    /// <summary>Two wagons' buffers touch (the contact that the stand-in sends for the physics engine).</summary>
    protected static void Touch(Component a, Component b, float impulse = 50f) => Host.Touch(a.gameObject, b.gameObject, impulse);

    /// <summary>A tap on the screen over a wagon: controls.Update raycasts from the camera and hands the hit to click_train (a short
    /// tap) or click_train_long (held over half a second).</summary>
    protected static void Tap(Component wagon, bool held = false)
    {
        // 30 frames stands for the long hold and 1 for a short tap. The tap goes through
        // Panel_transparent_interface onto the wagon.
        Host.Tap(held ? 30 : 1, InUi("Panel_transparent_interface"), wagon.gameObject);
        Frames(2);
    }

    /// <summary>A tap on a button of the interface (an Image that controls.Update raycasts by name).</summary>
    protected static void Tap(string image) { Host.Tap(1, InUi(image)); Frames(2); }
}
