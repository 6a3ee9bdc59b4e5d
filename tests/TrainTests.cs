// G5 couple/uncouple, G10 take control of another train, G11 crashes and crane recovery, G14 power, lights and shocks;
// then the rules they rest on. The free trains stand in level_1 as a scene's FreeTrainGenerator would place them.
// The stand-in runs no physics: where a job starts with a physics message (two wagons touching, a pantograph entering a
// shock's trigger) or a raycast (a tap on a wagon), the test hands the game's own handler what the engine would.
public class TrainTests : LevelTest
{
    // mission_1 with a cut of two flat wagons standing just ahead of the train (the mission's uncoupling limit)
    FreeTrain TwoFlatsAhead()
    {
        // Two Flat wagons make the cut that the scene then places.
        TrainPrefab<FreeTrain>("two_flats", Flat, Flat);
        InScene(() => FreeTrains(("two_flats", 18, -10f)));
        LoadLevel();
        return Free();
    }

    // fp_level_2 with the missions done that forming a train needs (24; this build, without ads, counts one more); its
    // FreeTrain_1 is the diesel locomotive just ahead
    FreeTrain DieselAhead(int missionComplete = 23)
    {
        // Written before the level loads, like the other preferences these tests set.
        PlayerPrefs.SetInt(Menu.mission_complete, missionComplete);
        LoadLevel("fp_level_2");
        return Free(1);
    }

    // ---------------------------------------------------------------- G5

    [Fact]
    public void CouplingTakesTheWagonsAlongAndUncouplingLeavesThem()
    {
        LoadLevel("fp_level_1");
        var ft = Free(1);                                              // two cisterns on station track 2
        // The cut's first wagon, tracked while it belongs to the player's train and after it is
        // left behind.
        var wagon = ft.wagon_tc[0].transform;

        Press("SwitchTrack");
        DriveTo(() => Train.pos.x > -100f);
        CreepTo(ft);
        Press("Couple");
        // The player's four wagons and the cut's two.
        Assert.Equal(6, Train.Real_wagon_count);
        // The free train stops running while its wagons are the player's.
        Assert.False(ft.enabled);
        Assert.NotNull(GameObject.Find("disconnect_indicator"));

        Frames(200);                                                   // the coupled wagons close up
        Press("Reverse");
        // Forward, then back: the second drive pulls the coupled wagons west of x 90.
        Drive(1f, 100);
        Drive(-1f, 100);
        float pulled = wagon.position.x;
        Assert.True(pulled < 90f, "the coupled wagons move with the train: " + pulled);

        Press("Decouple");
        // 6 − 2 = 4: the cut's two wagons go back to ft.
        Assert.Equal(4, Train.Real_wagon_count);
        Assert.True(ft.enabled);
        Assert.Equal(2, ft.Real_wagon_count);
        Input.SetAxis("Vertical", 1f);
        Frames(100);
        Assert.True(Train.speed > 1f);
        // Equal to two decimal places: the wagon has not moved since the uncoupling.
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
        // A hidden spark counts as not red; only a red channel of exactly 1 counts as red.
        return r.enabled && block.GetColor("_TintColor").r == 1f;
    }

    [Fact]
    public void LightsSwitchAtNightAndARedSparkSlowsTheTrain()
    {
        PlayerPrefs.SetInt(Menu.time_of_day_missions, 2);              // night missions (Mission_Menu)
        LoadLevel();
        Press("Headlights");
        Press("Insidelights");
        Assert.True(Train.headlight_status && Train.insidelight_status);
        Assert.True(InUi("Image_HEADLIGHT_lamp").activeSelf && InUi("Image_INSIDELIGHT_lamp").activeSelf);
        var body = Train.wagon_tc[0].transform.GetChild(0);             // the locomotive's headlight ahead is on, the one behind off
        Assert.True(body.Find("Light").gameObject.activeSelf);
        Assert.False(body.Find("Light_2").gameObject.activeSelf);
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
        // Waiting for the change to red starts the run at the start of a red phase, with the most
        // time left before the next change.
        Until(() => !Red(spark));
        Until(() => Red(spark));
        Input.SetAxis("Vertical", 1f);
        Until(() => loco.position.x > spark.transform.position.x);
        Assert.True(Red(spark));
        float speed = Train.speed;
        // The speed is read just before, so the comparison below measures only the shock.
        Host.Trigger("OnTriggerEnter", spark.gameObject, pantograph.gameObject);
        Frames(30);
        Assert.True(Train.speed < speed, speed + " -> " + Train.speed);  // slowed down, full throttle on
        Assert.Equal(1f, InUi("Slider_Speed_Shock_Time").GetComponent<Slider>().value, 1);
        // The shock leaves 80% of the engine's force: 1000 would give 800.
        Assert.Equal(Train.engine_force * 0.8f, Train.engine_force_cur, 1);
        // A second press switches the headlights off again.
        Press("Headlights");
        Assert.False(body.Find("Light").gameObject.activeSelf);
        AssertNoErrors();
    }

    // ---------------------------------------------------------------- G10

    [Fact]
    public void AFreeLocomotiveBecomesThePlayersTrain()
    {
        var loco = DieselAhead().wagon_tc[0];
        var old = Train;

        Tap(loco, held: true);
        var form = InUi("Button_Minimap_2");
        Assert.True(form.activeSelf);
        // Clicked through onClick once the held tap has shown the button.
        form.GetComponent<Button>().onClick.Invoke();
        Frames(5);
        // A plain tap on the formed locomotive hands it the controls.
        Tap(loco);
        Assert.Same(loco.mtcur, Train);                                // the game's main train now: controls, camera, path, sound
        Assert.Same(Train, Ctrl.train);
        Assert.Same(Train, Ctrl.cameracontrol.train);
        Assert.True(old.freetrainMirror.enabled && !old.enabled);      // the old one stands as a free train
        Input.SetAxis("Vertical", 1f);
        Frames(200);
        Assert.True(Train.speed > 1f && loco.transform.position.x > -250f, "the loco drives: " + loco.transform.position.x);
        // The old train stays where it stood, at x -300.
        Assert.Equal(-300f, old.pos.x, 1);
        AssertNoErrors();
    }

    // ---------------------------------------------------------------- G11

    [Fact]
    public void ACutRunningIntoATrainCrashesAndTheCraneLiftsItBack()
    {
        var diesel = DieselAhead(1);
        var cut = Free(2);                                              // on track 2: a flat and the crane wagon, and a flat beyond
        var flat = cut.wagon_tc[0];
        var standing = Free(3);
        CreepTo(diesel);                                                // the diesel ahead goes along
        Press("Couple");
        Frames(200);
        Press("SwitchTrack");
        DriveTo(() => Train.pos.x > -100f);
        CreepTo(cut);
        Press("Couple");                                                // the crane wagon and a flat wagon ahead of the locos
        Frames(200);
        Tap(flat);                                                     // uncouple in front of the crane
        Input.SetAxis("Vertical", 1f);
        Frames(300);
        Press("Decouple");                                              // in free play the cut runs on
        Input.SetAxis("Vertical", -1f);
        // Backs off until the gap between the standing train's tail and the cut's head is within
        // one wagon spacing. That is where the Touch below belongs.
        Until(() => standing.pos_for_reverse.x - cut.pos.x <= cut.between_wagon_distance);
        Assert.True(cut.speed > 2f);
        // 5000 is the hard hit's impulse; the same value wrecks the player's train in
        // AHardHitWrecksThePlayersTrain.
        Touch(flat, standing.wagon_tc[0], 5000f);                      // a hard hit
        Assert.True(cut.train_collided && standing.train_collided && !Train.train_collided);
        Assert.True(flat.GetComponentInChildren<Smoke_Crash>() != null); // smoke from the wreck
        Assert.NotNull(GameObject.Find("CrashCollider_" + cut.train_id));

        Frames(50);
        Tap(flat);
        Assert.False(InUi("RECOVER_PARENT").activeSelf);               // not with the crane stowed
        Press("Crane");                                                 // the crane swings out
        Frames(250);
        // Read before the recovery, so the rise below is the recovery's score.
        int score = Ctrl.score_add;
        Tap(flat);
        Frames(100);
        Assert.True(InUi("RECOVER_PARENT").activeSelf);                // the recovery bar fills
        // Partway: after 100 frames the bar is neither empty nor full.
        Assert.InRange(InUi("Slider_RECOVER").GetComponent<Slider>().value, 0.2f, 0.8f);
        Frames(300);
        Assert.False(cut.train_collided);
        Assert.False(flat.collided);
        // Exact equality: the flat is set back on its own slot.
        Assert.Equal(cut.wagon_pos[0], flat.transform.position);       // back on the rails
        Assert.True(Ctrl.score_add > score);
        AssertNoErrors();
    }

    // ---------------------------------------------------------------- rules

    [Fact]
    public void CouplingNeedsTheBuffersTouchingAndUncouplingAStandstill()
    {
        var ft = TwoFlatsAhead();
        CreepTo(ft);
        Press("Reverse");
        // After the touch the buffers have parted again, so the coupling below is refused and the
        // count stays 4.
        Drive(1f, 60);                                                 // parted again after the touch
        Drive(-1f, 100);
        Press("Couple");
        Assert.Equal(4, Train.Real_wagon_count);

        Press("Reverse");
        CreepTo(ft);
        Press("Couple");
        Assert.Equal(6, Train.Real_wagon_count);
        Frames(200);
        Press("Reverse");
        Drive(1f, 50);
        // Faster than the limit, so the uncoupling is refused and the count stays 6.
        Assert.True(Train.speed > Ctrl.decouple_speed_limit);          // 0.5 m/s in a mission
        Press("Decouple");
        Assert.Equal(6, Train.Real_wagon_count);
        AssertNoErrors();
    }

    [Fact]
    public void AHardHitWrecksThePlayersTrain()
    {
        CreepTo(DieselAhead(0), impulse: 5000f);
        Assert.True(Train.train_collided && Train.wagon_collided[0]);
        Assert.NotNull(GameObject.Find("CrashCollider_" + Train.train_id));   // the track is taken
        Press("Couple");
        // A wrecked train couples to nothing and keeps its four wagons.
        Assert.Equal(4, Train.Real_wagon_count);
        Drive(1f, 200);
        // The wreck does not move under full throttle.
        Assert.True(Train.speed < 0.1f);
        AssertNoErrors();
    }

    [Fact]
    public void FormingALocomotiveNeeds24Missions()
    {
        // 22 is one short of the 23 that DieselAhead gives by default.
        Tap(DieselAhead(22).wagon_tc[0], held: true);
        Assert.False(InUi("Button_Minimap_2").activeSelf);
        AssertNoErrors();
    }

    [Fact]
    public void NoChangeOfTrainWhileMoving()
    {
        var loco = DieselAhead().wagon_tc[0];
        var old = Train;
        Tap(loco, held: true);
        InUi("Button_Minimap_2").GetComponent<Button>().onClick.Invoke();
        Frames(5);
        // Still moving when the tap comes, so the main train stays the old one.
        Drive(1f, 50);
        Tap(loco);
        Assert.Same(old, Ctrl.train);
        AssertNoErrors();
    }

    [Fact]
    public void NoLightsByDay()
    {
        LoadLevel();
        Press("Headlights");
        Press("Insidelights");
        Assert.False(Train.headlight_status || Train.insidelight_status);
        Assert.False(InUi("Image_HEADLIGHT_lamp").activeSelf);
        AssertNoErrors();
    }

    [Fact]   // G14: the power of every locomotive in the train
    public void ACoupledLocomotivePullsAlongWithAllPower()
    {
        var loco = DieselAhead().wagon_tc[0];                          // all power from 16 missions, forming a train from 24
        Tap(loco, held: true);
        InUi("Button_Minimap_2").GetComponent<Button>().onClick.Invoke();   // a locomotive of its own
        Frames(5);
        CreepTo(Free(1));
        Press("Couple");
        Frames(200);
        Press("AllPower");
        Frames(10);
        Assert.True(Train.all_power_status && InUi("Image_ALL_POWER_lamp").activeSelf);
        Drive(1f, 20);
        Assert.True(Train.engine_force_ext > 0f);                      // the diesel's force added to the train's
        AssertNoErrors();
    }
}
