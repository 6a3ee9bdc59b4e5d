// G5 couple/uncouple, G10 take control of another train, G11 crashes and crane recovery, G14 power, lights and shocks;
// then the rules they rest on. The free trains stand in level_1 as a scene's FreeTrainGenerator would place them.
// The stand-in runs no physics: where a job starts with a physics message (two wagons touching, a pantograph entering a
// shock's trigger) or a raycast (a tap on a wagon), the test hands the game's own handler what the engine would.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class TrainTests : LevelTest
{
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    // wagons of the free trains' prefabs (TrainCollisionMain as the prefab sets it)
    static readonly Action<TrainCollisionMain> Flat = tc => { };
    static readonly Action<TrainCollisionMain> Crane = tc => { tc.trainType = 10001; tc.repair_wagon = true; };   // kmp65m
    static readonly Action<TrainCollisionMain> Diesel = tc => { tc.trainType = 2; tc.wagonType = 3; };         // configurations.txt, type 2

    /// <summary>The scene's FreeTrainGenerator with one prefab per train ("freetrain_1".. ): tagged "train", FreeTrain, the
    /// wagons as children (Rigidbody, BoxCollider, TrainCollisionMain, the body as child 0); each stands with its head at
    /// point <c>cur</c> (direction +1) moved by <c>shift</c> metres. Also what else such a scene holds: the crash smoke pool.</summary>
    static void Scene(string scene, params (int cur, float shift, Action<TrainCollisionMain>[] wagons)[] trains)
    {
        SceneManager.sceneLoaded += (s, m) =>
        {
            if (s.name != scene) return;
            // the wagon count stays the one the menu set before loading (Main_menu Button_Start); the scene's DataSettings.Start
            // would set 100 after the player's train sized its arrays by it, and MainTrain.switch_train copies them whole
            DataSettings.DS.enabled = false;
            Model(GameObject.Find("train"));
            Host.Build(() =>
            {
                var fx = new GameObject("Crash_FX");
                for (int i = 0; i < 4; i++)
                {
                    var smoke = new GameObject("smoke_" + i);
                    smoke.transform.SetParent(fx.transform, false);
                    smoke.AddComponent<ParticleSystem>();
                    smoke.AddComponent<Smoke_Crash>();
                }
                fx.AddComponent<Crash_FX>();
                var gen = new GameObject("FreeTrainGenerator").AddComponent<FreeTrainGenerator>();
                gen.freevrera = trains.Select((t, n) => new FreevreRaToGenerate("freetrain_" + (n + 1), Prefab(t.wagons), 11001 + n, t.cur, 1, t.shift, 0)).ToArray();
            });
        };
    }

    // what the model of the player's train has and the fixture's lacks (before MainTrain.Start reads it): door meshes, whose
    // emission texture (art) lights the cab at night, and the loco's pantograph collider
    static void Model(GameObject train)
    {
        foreach (var door in train.GetComponentsInChildren<Transform>(true).Where(t => t.name.StartsWith("dver")))
            door.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        Host.AddResource("textures/trains/emission/doors_emission", new Texture2D(1, 1));
        var pantograph = new GameObject("pantograf");
        pantograph.transform.SetParent(train.transform.GetChild(0).GetChild(0), false);
        pantograph.AddComponent<BoxCollider>();
    }

    static GameObject Prefab(Action<TrainCollisionMain>[] wagons)
    {
        var root = new GameObject("freetrain");
        root.SetActive(false);
        root.tag = "train";
        root.AddComponent<FreeTrain>();
        foreach (var set in wagons)
        {
            var w = new GameObject("vagon_platforma");
            w.transform.SetParent(root.transform, false);
            w.AddComponent<Rigidbody>();
            w.AddComponent<BoxCollider>();
            var tc = w.AddComponent<TrainCollisionMain>();
            tc.first_axis = 3f; tc.second_axis = 12f; tc.third_axis = 3f;
            set(tc);
            var body = new GameObject("parent");
            body.transform.SetParent(w.transform, false);
            body.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            if (tc.repair_wagon) body.AddComponent<Animation>();
        }
        Host.AddResource("freetrain_" + root.GetInstanceID(), root);   // a prefab asset, outside the scene
        return root;
    }

    static FreeTrain Free(int n) => GameObject.Find("freetrain_" + n).GetComponent<FreeTrain>();

    // the gap between the player's leading end and the rear end of a free train standing ahead (both heading +x)
    static float Gap(FreeTrain ft) => ft.pos_for_reverse.x - Train.pos.x;

    /// <summary>Creeps up to the free train ahead and stops when the buffers touch: the physics step then reports the contact.</summary>
    static void CreepTo(FreeTrain ft, float impulse = 50f)
    {
        Input.SetAxis("Vertical", 1f);
        Frames(20);
        Input.SetAxis("Vertical", 0f);
        Until(() => Gap(ft) <= ft.between_wagon_distance);
        Touch(Train.wagon_tc[0], ft.wagon_tc[ft.Real_wagon_count - 1], impulse);
        Input.SetAxis("Vertical", -1f);
        Frames(10);
        Input.SetAxis("Vertical", 0f);
    }

    /// <summary>What the physics step sends when two wagons touch: OnCollisionEnter to each, with the other's collider, the
    /// contact point between them, the normal pointing at the receiver and the impulse of the contact.</summary>
    static void Touch(TrainCollisionMain a, TrainCollisionMain b, float impulse)
    {
        var point = (a.transform.position + b.transform.position) / 2;
        Deliver(a, b, point, (a.transform.position - b.transform.position).normalized, impulse);
        Deliver(b, a, point, (b.transform.position - a.transform.position).normalized, impulse);
    }

    static void Deliver(TrainCollisionMain to, TrainCollisionMain other, Vector3 point, Vector3 normal, float impulse)
    {
        object contact = new ContactPoint();
        Set(contact, "point", point);
        Set(contact, "normal", normal);
        var c = (Collision)Activator.CreateInstance(typeof(Collision), true);
        Set(c, "collider", other.GetComponent<BoxCollider>());
        Set(c, "impulse", normal * impulse);
        Set(c, "contacts", new[] { (ContactPoint)contact });
        typeof(TrainCollisionMain).GetMethod("OnCollisionEnter", Private).Invoke(to, new object[] { c });
    }

    static void Set(object o, string property, object value) => o.GetType().GetProperty(property).SetValue(o, value);

    static void Until(Func<bool> done, int most = 5000)
    {
        for (int f = 0; f < most && !done(); f++) Frames(1);
    }

    // a key pressed for one frame and let go
    static void Hold(string button)
    {
        Input.Press(button);
        Frames(2);
    }

    static GameObject InUi(string name) => Ctrl.transform.root.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;

    static void Drive(float axis, int frames)
    {
        Input.SetAxis("Vertical", axis);
        Frames(frames);
        Input.SetAxis("Vertical", 0f);
    }

    // ---------------------------------------------------------------- G5

    [Fact]
    public void CouplingTakesTheWagonsAlongAndUncouplingLeavesThem()
    {
        Scene("mission_1", (18, -10f, new[] { Flat, Flat }));
        LoadLevel();
        var ft = Free(1);
        var wagon = ft.wagon_tc[0].transform;

        CreepTo(ft);
        Hold("Couple");
        Assert.Equal(6, Train.Real_wagon_count);
        Assert.False(ft.enabled);
        Assert.NotNull(GameObject.Find("disconnect_indicator"));

        Frames(200);                                                   // the coupled wagons close up
        Hold("Reverse");
        Drive(1f, 100);
        Drive(-1f, 100);
        float pulled = wagon.position.x;
        Assert.True(pulled < -270f, "the coupled wagons move with the train: " + pulled);

        Hold("Decouple");
        Assert.Equal(4, Train.Real_wagon_count);
        Assert.True(ft.enabled);
        Assert.Equal(2, ft.Real_wagon_count);
        Input.SetAxis("Vertical", 1f);
        Frames(100);
        Assert.True(Train.speed > 1f);
        Assert.Equal(pulled, wagon.position.x, 2);                     // left behind
        Assert.Null(GameObject.Find("disconnect_indicator"));
        AssertNoErrors();
    }

    // ---------------------------------------------------------------- G14

    static bool Red(ElectricShock spark)
    {
        var r = spark.transform.GetChild(0).GetComponent<Renderer>();
        var block = new MaterialPropertyBlock();
        r.GetPropertyBlock(block);
        return r.enabled && block.GetColor("_TintColor").r == 1f;
    }

    [Fact]
    public void LightsSwitchAtNightAndARedSparkSlowsTheTrain()
    {
        PlayerPrefs.SetInt(Menu.time_of_day_missions, 2);              // night missions (Mission_Menu)
        Scene("mission_1");
        LoadLevel();
        Hold("Headlights");
        Hold("Insidelights");
        Assert.True(Train.headlight_status && Train.insidelight_status);
        Assert.True(InUi("Image_HEADLIGHT_lamp").activeSelf && InUi("Image_INSIDELIGHT_lamp").activeSelf);
        var door = Train.wagon_tc[1].GetComponentsInChildren<MeshRenderer>().First(r => r.name.StartsWith("dver"));
        var light = new MaterialPropertyBlock();
        door.GetPropertyBlock(light);
        Assert.NotEqual(Color.black, light.GetColor("_Emission"));     // the cab is lit

        // a spark on switch 0 (point 20), where ElectricShockGenerator puts its first one
        var spark = GameObject.Find("ElectricShockAtSwitchTurn").GetComponentInChildren<ElectricShock>();
        spark.transform.position = PathAnalizer.PA.points[20];
        var pantograph = Train.wagon_tc[0].GetComponentsInChildren<BoxCollider>().First(c => c.name == "pantograf");
        var loco = Train.wagon_tc[0].transform;
        Input.SetAxis("Vertical", 1f);
        Until(() => loco.position.x > spark.transform.position.x - 40f);
        Input.SetAxis("Vertical", -1f);                                // stop before it and wait until it turns red
        Until(() => Train.speed == 0f);                                // (it changes colour every 7 s)
        Until(() => !Red(spark));
        Until(() => Red(spark));
        Input.SetAxis("Vertical", 1f);
        Until(() => loco.position.x > spark.transform.position.x);
        Assert.True(Red(spark));
        float speed = Train.speed;
        typeof(ElectricShock).GetMethod("OnTriggerEnter", Private).Invoke(spark, new object[] { pantograph });
        Frames(30);
        Assert.True(Train.speed < speed, speed + " -> " + Train.speed);  // slowed down, full throttle on
        Assert.Equal(1f, InUi("Slider_Speed_Shock_Time").GetComponent<Slider>().value, 1);
        Assert.Equal(Train.engine_force * 0.8f, Train.engine_force_cur, 1);
        AssertNoErrors();
    }

    // ---------------------------------------------------------------- G10

    /// <summary>A tap on a wagon: controls.Update raycasts from the camera and hands the hit to click_train (a short tap) or
    /// click_train_long (held); the stand-in's raycasts hit nothing, so the hit is the wagon's collider, as Unity would return it.</summary>
    static void Tap(TrainCollisionMain wagon, bool held = false)
    {
        object hit = new RaycastHit();
        Set(hit, "collider", wagon.GetComponent<BoxCollider>());
        typeof(controls).GetField("hit", Private).SetValue(Ctrl, hit);
        typeof(controls).GetMethod(held ? "click_train_long" : "click_train", Private).Invoke(Ctrl, null);
        Frames(2);
    }

    [Fact]
    public void AFreeLocomotiveBecomesThePlayersTrain()
    {
        PlayerPrefs.SetInt(Menu.mission_complete, 23);                 // forming a train needs 24 (this build, without ads, counts one more)
        Scene("fp_level_1", (18, -10f, new[] { Diesel }));
        LoadLevel("fp_level_1");
        var old = Train;
        var loco = Free(1).wagon_tc[0];

        Tap(loco, held: true);
        var form = InUi("Button_Minimap_2");
        Assert.True(form.activeSelf);
        form.GetComponent<Button>().onClick.Invoke();
        Frames(5);
        Tap(loco);
        Assert.Same(loco.mtcur, Train);                                // the game's main train now: controls, camera, path, sound
        Assert.Same(Train, Ctrl.train);
        Assert.Same(Train, Ctrl.cameracontrol.train);
        Assert.True(old.freetrainMirror.enabled && !old.enabled);      // the old one stands as a free train
        Input.SetAxis("Vertical", 1f);
        Frames(200);
        Assert.True(Train.speed > 1f && loco.transform.position.x > -250f, "the loco drives: " + loco.transform.position.x);
        Assert.Equal(-300f, old.pos.x, 1);
        AssertNoErrors();
    }

    // ---------------------------------------------------------------- G11

    [Fact]
    public void ACutRunningIntoATrainCrashesAndTheCraneLiftsItBack()
    {
        Scene("fp_level_1", (18, -10f, new[] { Flat, Crane }), (19, -5f, new[] { Flat }));
        LoadLevel("fp_level_1");
        var cut = Free(1);
        var flat = cut.wagon_tc[0];
        var standing = Free(2);
        CreepTo(cut);
        Hold("Couple");                                                // the crane wagon and a flat wagon ahead of the loco
        Frames(200);
        Tap(flat);                                                     // uncouple in front of the crane
        Input.SetAxis("Vertical", 1f);
        Frames(100);
        Hold("Decouple");                                              // in free play the cut runs on
        Input.SetAxis("Vertical", -1f);
        Until(() => standing.pos_for_reverse.x - cut.pos.x <= cut.between_wagon_distance);
        Assert.True(cut.speed > 2f);
        Touch(flat, standing.wagon_tc[0], 5000f);                      // a hard hit
        Assert.True(cut.train_collided && standing.train_collided && !Train.train_collided);
        Assert.True(flat.GetComponentInChildren<Smoke_Crash>() != null); // smoke from the wreck
        Assert.NotNull(GameObject.Find("CrashCollider_" + cut.train_id));

        Frames(50);
        Tap(flat);
        Assert.False(InUi("RECOVER_PARENT").activeSelf);               // not with the crane stowed
        Hold("Crane");                                                 // the crane swings out
        Frames(250);
        int score = Ctrl.score_add;
        Tap(flat);
        Frames(100);
        Assert.True(InUi("RECOVER_PARENT").activeSelf);                // the recovery bar fills
        Assert.InRange(InUi("Slider_RECOVER").GetComponent<Slider>().value, 0.2f, 0.8f);
        Frames(300);
        Assert.False(cut.train_collided);
        Assert.False(flat.collided);
        Assert.Equal(cut.wagon_pos[0], flat.transform.position);       // back on the rails
        Assert.True(Ctrl.score_add > score);
        AssertNoErrors();
    }

    // ---------------------------------------------------------------- rules

    [Fact]
    public void CouplingNeedsTheBuffersTouchingAndUncouplingAStandstill()
    {
        Scene("mission_1", (18, -10f, new[] { Flat, Flat }));
        LoadLevel();
        var ft = Free(1);
        CreepTo(ft);
        Hold("Reverse");
        Drive(1f, 60);                                                 // parted again after the touch
        Drive(-1f, 100);
        Hold("Couple");
        Assert.Equal(4, Train.Real_wagon_count);

        Hold("Reverse");
        CreepTo(ft);
        Hold("Couple");
        Assert.Equal(6, Train.Real_wagon_count);
        Frames(200);
        Hold("Reverse");
        Drive(1f, 50);
        Assert.True(Train.speed > Ctrl.decouple_speed_limit);          // 0.5 m/s in a mission
        Hold("Decouple");
        Assert.Equal(6, Train.Real_wagon_count);
        AssertNoErrors();
    }

    [Fact]
    public void AHardHitWrecksThePlayersTrain()
    {
        Scene("mission_1", (18, -10f, new[] { Flat, Flat }));
        LoadLevel();
        var ft = Free(1);
        CreepTo(ft, impulse: 5000f);
        Assert.True(Train.train_collided && Train.wagon_collided[0]);
        Assert.NotNull(GameObject.Find("CrashCollider_" + Train.train_id));   // the track is taken
        Hold("Couple");
        Assert.Equal(4, Train.Real_wagon_count);
        Drive(1f, 200);
        Assert.True(Train.speed < 0.1f);
        AssertNoErrors();
    }

    [Fact]
    public void FormingALocomotiveNeeds24Missions()
    {
        PlayerPrefs.SetInt(Menu.mission_complete, 22);                 // + 1 without ads: 23
        Scene("fp_level_1", (18, -10f, new[] { Diesel }));
        LoadLevel("fp_level_1");
        Tap(Free(1).wagon_tc[0], held: true);
        Assert.False(InUi("Button_Minimap_2").activeSelf);
        AssertNoErrors();
    }

    [Fact]
    public void NoChangeOfTrainWhileMoving()
    {
        PlayerPrefs.SetInt(Menu.mission_complete, 23);
        Scene("fp_level_1", (25, 0f, new[] { Diesel }));
        LoadLevel("fp_level_1");
        var old = Train;
        var loco = Free(1).wagon_tc[0];
        Tap(loco, held: true);
        InUi("Button_Minimap_2").GetComponent<Button>().onClick.Invoke();
        Frames(5);
        Drive(1f, 50);
        Tap(loco);
        Assert.Same(old, Ctrl.train);
        AssertNoErrors();
    }

    [Fact]
    public void NoLightsByDay()
    {
        Scene("mission_1");
        LoadLevel();
        Hold("Headlights");
        Hold("Insidelights");
        Assert.False(Train.headlight_status || Train.insidelight_status);
        Assert.False(InUi("Image_HEADLIGHT_lamp").activeSelf);
        AssertNoErrors();
    }

    [Fact]   // G14: the power of every locomotive in the train
    public void ACoupledLocomotivePullsAlongWithAllPower()
    {
        PlayerPrefs.SetInt(Menu.mission_complete, 23);                 // all power from 16 missions, forming a train from 24
        Scene("fp_level_1", (18, -10f, new[] { Diesel }));
        LoadLevel("fp_level_1");
        var loco = Free(1).wagon_tc[0];
        Tap(loco, held: true);
        InUi("Button_Minimap_2").GetComponent<Button>().onClick.Invoke();   // a locomotive of its own
        Frames(5);
        CreepTo(Free(1));
        Hold("Couple");
        Frames(200);
        Hold("AllPower");
        Frames(10);
        Assert.True(Train.all_power_status && InUi("Image_ALL_POWER_lamp").activeSelf);
        Drive(1f, 20);
        Assert.True(Train.engine_force_ext > 0f);                      // the diesel's force added to the train's
        AssertNoErrors();
    }
}
