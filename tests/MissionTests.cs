// In-game jobs G6-G9 (shared/gaps/jobs.md §2) on level_1, driven as a player drives: missions and their score, the free-hunt
// message log, the sorting hill and adding a train in free play. The gates and branches they rest on are in MissionRuleTests.cs.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// the driver's hands and eyes, shared with the rule tests
public abstract class MissionTest : LevelTest
{
    // full throttle until the condition holds, then the brake until the train stands
    protected static void Drive(Func<bool> until)
    {
        Input.SetAxis("Vertical", 1f);
        for (int i = 0; i < 5000 && !until(); i++) Frames(1);
        Input.SetAxis("Vertical", -1f);
        for (int i = 0; i < 2000 && Train.speed > 0.01f; i++) Frames(1);
        Input.SetAxis("Vertical", 0f);
        Frames(5);
    }

    // a key pressed and let go; the frame after its action has run too
    protected static void Press(string button) { Input.Press(button); Frames(3); }
    protected static void Click(string name) { Object.FindObjectsOfType<Button>().First(b => b.name == name).onClick.Invoke(); Frames(3); }
    protected static string TextOf(string name) => GameObject.Find(name).GetComponent<Text>().text;
    protected static string Word(string key) => LocalDictionary.dictionary[key];
    protected static bool Logged(string key) => Messages.MES.Messages_list.Any(m => m.text == Word(key));   // a toast also goes to the log

    protected static void Player(int missionComplete, int points)
    {
        PlayerPrefs.SetInt("MissionComplete", missionComplete);
        PlayerPrefs.SetInt("Available_Points", points);
    }

    // level data that level_1's files do not hold, in the form the game reads it (Resources text)
    protected static void LevelData(string resource, string text) => Host.AddResource(resource, new TextAsset(text));

    // level_1 with station 1 track 1 as a cargo station: station type (field 12 of a border point of the path file) 3
    protected static void CargoStation()
    {
        var lines = Resources.Load<TextAsset>("terrain/level_1_path").text.Split('\n');
        foreach (int point in new[] { 22, 28 })
        {
            var fields = lines[point + 1].Split(':');
            fields[12] = "3";
            lines[point + 1] = string.Join(":", fields);
        }
        LevelData("terrain/level_1_path", string.Join("\n", lines));
    }

    // what a free-hunt scene has that the fixture's lacks: the prefabs TrackDamage and TrackRoughness pool, and the project's
    // script order, in which Messages.Start (it sets Messages.MES) runs before controls.Start (which adds the random task to
    // it): the interface's canvas first. Called from the menu's Freeplay_link set-up, after the fixture gave its prefabs.
    protected static void FreeHuntScene()
    {
        Resources.Load<GameObject>("interface").transform.Find("Canvas").SetSiblingIndex(0);
        var sign = Inactive("TrackDamageSign");                        // TrackDamage.Awake: its pool
        Child(sign, "Minimap_Icon").AddComponent<BoxCollider>();
        Child(sign, "dirt").AddComponent<MeshRenderer>().sharedMaterial = Mat();
        sign.AddComponent<TrackDamageObj>();
        Host.AddResource("TrackDamageSign", sign);
        var rough = Inactive("TrackRoughnessObj");                     // TrackRoughness.Awake: its pool
        rough.AddComponent<LineRenderer>().sharedMaterial = Mat();
        Child(rough, "Minimap_Icon");
        rough.AddComponent<TrackRoughnessObj>();
        Host.AddResource("TrackRoughnessObj", rough);
    }

    protected static GameObject Inactive(string name)
    {
        var g = new GameObject(name);
        g.SetActive(false);
        return g;
    }

    protected static GameObject Child(GameObject parent, string name)
    {
        var g = new GameObject(name);
        g.transform.SetParent(parent.transform, false);
        return g;
    }

    protected static Material Mat() => new Material(Shader.Find("Standard"));

    // the colour buttons of Panel_Add_Train carry their Image (controls.Set_Train_Buttons colours it); the fixture's lack it
    protected static void ColourButtonImages()
    {
        foreach (var b in Object.FindObjectsOfType<Button>(true).Where(b => b.name.StartsWith("Button_Color_") && !b.GetComponent<Image>()))
            b.gameObject.AddComponent<Image>();
    }
}

public class MissionTests : MissionTest
{
    // G6: mission_1 asks for a stop at station 1 track 1, then at track 2; each stop is an objective, the last one the mission
    [Fact]
    public void Mission1CompletesAfterBothStopsAndSavesItsScore()
    {
        LoadLevel();
        var progress = GameObject.Find("Image_MISSION_PROGRESS").GetComponent<Image>();
        Drive(() => Train.pos.x > 60);             // into track 1 (points 22-28)
        Press("Opendoors");
        Frames(400);                               // passengers board in 3 s; the bar catches up once a second
        Assert.Equal(1, Ctrl.currentTarget);
        Assert.InRange(progress.fillAmount, 0.5f, 0.95f);
        Assert.Equal(0, PlayerPrefs.GetInt("MissionComplete"));

        Press("Opendoors");                        // doors shut; back out west of switch 0, set it, run into track 2 (164-170)
        Frames(100);
        Press("Reverse");
        Drive(() => Train.pos.x < -290);
        Press("Reverse");
        Press("SwitchTrack");
        Drive(() => Train.pos.x > 40);
        Press("Opendoors");
        Frames(250);

        AssertNoErrors();
        Assert.Equal(Word("mission_done"), TextOf("Text_Message"));
        Assert.Equal(1f, progress.fillAmount);
        Assert.Equal(1, PlayerPrefs.GetInt("MissionComplete"));
        int best = PlayerPrefs.GetInt("mission_1");
        Assert.InRange(best, 1000, 1100);          // 500 a stop, and a little for speed
        Assert.Equal(best.ToString("00000"), TextOf("Text_BEST_SCORES"));
        Assert.InRange(PlayerPrefs.GetInt("Available_Points"), best - 1, best);   // the same score, cut (best: rounded)
    }

    // G7: free hunt starts with a random-task message in the log; the Messages key opens the log, its button offers the task
    // kinds, and the passenger task is drawn among level_1's stations
    [Fact]
    public void FreeHuntLogOffersARandomTaskAndReportsTheDraw()
    {
        LevelData("Freeplay/fp_level_1_task_free_hunt", "17:1\n0:-1:-1:none");   // a free-hunt task: start point, one passenger target
        LoadLevel("fp_level_1", freeplay: link => { link.task = "task_free_hunt"; FreeHuntScene(); });
        Press("Messages");
        Assert.True(GameObject.Find("Panel_Messages").activeSelf);
        Assert.Equal(0f, Time.timeScale);
        var message = GameObject.Find("Message").transform;            // the first line of the log
        Assert.Equal(Word("random_task"), message.Find("Text_Text").GetComponent<Text>().text);
        Assert.Equal(Word("new"), message.Find("Button_Action_1").GetComponentInChildren<Text>().text);

        Click("Button_Action_1");
        Assert.Equal(Word("target_type_question"), TextOf("Text_Message_v2"));
        Assert.Equal(Word("target_passenger"), TextOf("Text_btn1_v2"));
        Click("Button_1_v2");
        Frames(250);

        // level_1 has one station: two stops at different stations cannot be drawn, and the toast says so
        Assert.True(Logged("task_is_not_generated"));
        Assert.Contains(Word("task_is_not_generated"), new[] { TextOf("Text_SCREEN_MESSAGE_1"), TextOf("Text_SCREEN_MESSAGE_2") });
        Assert.False(GameObject.Find("Canvas").transform.Find("Panel_Messages").gameObject.activeSelf);
        AssertNoErrors();
    }

    // G8: a cut pushed towards the hump and uncoupled rolls over the braker, which sets the switch beyond it to the track of
    // the cut's wagon type and, as a retarder, slows the cut to its limit
    [Fact]
    public void SortingHillSendsACutToTheTrackOfItsTypeAndBrakesIt()
    {
        // terrain/level_1_brakers as braker.Awake reads it: one braker, by point 19, working switch 0, speed limit no. 0;
        // per sort type the switch state (2: not routed here, so it also brakes); wagon types to sort types (a cistern, 2,
        // is sort type 1: track 2); station 1 and its tracks by sort type; the speed limits
        LevelData("terrain/level_1_brakers", "1\n19:0:0:0:1:2:2:2:2:2:2\n0:0:1:0:0:0:0:0\n1:1:2\n3");
        braker retarder = null;
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name != "fp_level_1") return;
            Host.Build(() =>                                           // the scene's: after controls.Awake, which loads the brakers
            {
                var cut = Inactive("cut");
                cut.tag = "train";
                cut.AddComponent<FreeTrain>();
                for (int i = 0; i < 2; i++)
                {
                    var wagon = Child(cut, "vagon_cisterna");          // TrainCollisionMain gives the type by name
                    wagon.tag = "wagon";
                    wagon.AddComponent<Rigidbody>();
                    wagon.AddComponent<BoxCollider>();
                    var tc = wagon.AddComponent<TrainCollisionMain>();
                    tc.first_axis = 3f; tc.second_axis = 12f; tc.third_axis = 3f;
                    Child(wagon, "parent").AddComponent<MeshRenderer>().sharedMaterial = Mat();
                }
                Host.AddResource("cut", cut);
                new GameObject("FreeTrainGenerator").AddComponent<FreeTrainGenerator>().freevrera =
                    new[] { new FreevreRaToGenerate("cut_1", cut, 11001, 18, 1, -10f, 0) };   // standing ahead of the train
                var b = new GameObject("braker");
                b.transform.position = PathAnalizer.PA.points[19];
                b.AddComponent<BoxCollider>().isTrigger = true;
                Child(b, "retarder").AddComponent<MeshRenderer>().sharedMaterial = Mat();
                retarder = b.AddComponent<braker>();
                retarder.nearpoint = 19;
            });
        };
        LoadLevel("fp_level_1");
        foreach (var tc in Train.wagon_tc.Take(Train.Real_wagon_count)) tc.gameObject.tag = "wagon";   // as the train's prefab tags them
        var ft = GameObject.Find("cut_1").GetComponent<FreeTrain>();

        Input.SetAxis("Vertical", 1f);                                 // creep up to the cut; the buffers touch and couple
        Frames(20);
        Input.SetAxis("Vertical", 0f);
        for (int f = 0; f < 3000 && ft.pos_for_reverse.x - Train.pos.x > ft.between_wagon_distance; f++) Frames(1);
        Touch(Train.wagon_tc[0], ft.wagon_tc[1]);
        Press("Couple");
        Assert.Equal(6, Train.Real_wagon_count);

        var wagons = Train.wagon_tc.Take(6).ToList();
        void Step()                                                    // a frame, then what the physics step reports: a wagon
        {                                                              // that reaches the braker's trigger enters it
            Frames(1);
            foreach (var w in wagons.Where(w => w.transform.position.x > retarder.transform.position.x).ToArray())
            {
                wagons.Remove(w);
                typeof(braker).GetMethod("OnTriggerEnter", Private).Invoke(retarder, new object[] { w.GetComponent<Collider>() });
            }
        }
        Input.SetAxis("Vertical", 1f);                                 // push at 8 m/s and uncouple before the hump
        while (Train.speed < 8f) Step();
        Input.SetAxis("Vertical", 0f);
        while (Train.pos.x < -230f) Step();
        Input.Press("Decouple");
        Input.SetAxis("Vertical", -1f);
        for (int f = 0; f < 1500; f++) Step();

        Assert.True(ft.enabled);
        Assert.InRange(ft.cur, 164, 170);                              // in track 2
        Assert.Equal(5f, ft.pos.z, 2);
        Assert.InRange(ft.speed, 0.5f, 3f);                            // slowed from 6 m/s by the retarder, still rolling
        Assert.True(Train.pos.x < -250f);                              // the engine stayed behind
        AssertNoErrors();
    }

    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    // what the physics step sends when two wagons' buffers touch: OnCollisionEnter to each, with the other's collider
    static void Touch(TrainCollisionMain a, TrainCollisionMain b)
    {
        foreach (var (to, other) in new[] { (a, b), (b, a) })
        {
            object contact = new ContactPoint();
            Set(contact, "point", (a.transform.position + b.transform.position) / 2);
            Set(contact, "normal", (to.transform.position - other.transform.position).normalized);
            var c = (Collision)Activator.CreateInstance(typeof(Collision), true);
            Set(c, "collider", other.GetComponent<BoxCollider>());
            Set(c, "impulse", (to.transform.position - other.transform.position).normalized * 50f);
            Set(c, "contacts", new[] { (ContactPoint)contact });
            typeof(TrainCollisionMain).GetMethod("OnCollisionEnter", Private).Invoke(to, new object[] { c });
        }
    }

    static void Set(object o, string property, object value) => o.GetType().GetProperty(property).SetValue(o, value);

    // G9: in free play, after 20 missions, stopped at a cargo station: the AddTrain key opens the panel, Add asks the price,
    // and the train appears ahead of the player's, paid with points
    [Fact]
    public void AddTrainAtACargoStationSpawnsItAheadForPoints()
    {
        CargoStation();
        Player(19, 5000);                          // + 1 for the forced no-ads build (controls.LoadUserPrefs): 20 missions
        LoadLevel("fp_level_1");
        ColourButtonImages();
        Drive(() => Train.pos.x > -60);            // stopped with room ahead in track 1
        Press("AddTrain");
        Assert.True(GameObject.Find("Panel_Add_Train").activeSelf);
        Click("Button_Add_Train");
        Assert.Equal(Word("add_train_points_needed").Replace("3000", "100"), TextOf("Text_Message"));
        Click("Button_1");

        var added = GameObject.Find("train_electric_custom_000").GetComponent<FreeTrain>();
        Assert.Equal(12000, added.train_id);
        Assert.Equal(4, added.Real_wagon_count);
        Assert.InRange(added.pos_for_reverse.x - Train.pos.x, 0f, 1f);   // its last wagon begins at the player's front
        Assert.Equal(4900, PlayerPrefs.GetInt("Available_Points"));
        Assert.Null(GameObject.Find("Panel_Add_Train"));
        Assert.Equal(1f, Time.timeScale);
        AssertNoErrors();
    }
}
