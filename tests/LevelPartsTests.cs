// The parts of jobs that level_1's own files and the player's LevelParts give, played as the player plays them:
// stations 2 and 3 and a depot on a loop off the north line (points 173-190), a turntable at the end of a spur off the loop
// (points 191-210), and free play's service train, which measures, grinds and washes the track.
public class LevelPartsTests : MissionTest
{
    // what the physics engine sends when the first wagon runs into the switch marker (switch_detect, at the next switch)
    static void Step()
    {
        Frames(1);
        // The marker is looked up every step because it moves on to the next switch.
        var detect = GameObject.Find("switch_detect").transform;
        bool touches = Vector3.Distance(detect.position, Train.wagon[0].transform.position) < 8f;
        // OnTriggerEnter is sent only on the frame the wagon comes within 8 m. `touching`
        // remembers the previous frame, so each approach sends it once.
        if (touches && !touching) Host.Trigger("OnTriggerEnter", detect.gameObject, Train.wagon[0].gameObject);
        touching = touches;
    }
    static bool touching;

    // The runs keep off the ring's east side (another issue's cut stands there in fp_level_1): the line from station 1 west,
    // round the west curve and the north line to the loop's far switch (point 118), then back along the loop: station 1 (0),
    // the depot (1), station 3 (2), station 2 (3). The train starts west of station 1, facing it.
    float at = 0.5f;
    bool down;

    // to the middle of the track of station `station`, reversing first if it lies behind; the driver throws the loop's far
    // switch when it is the next; stopped there
    void DriveToStation(int station)
    {
        // This is the position along the run for each station number: station 1 is 0, station 4
        // (the depot) 1, station 3 is 2 and station 2 is 3. Index 0 is unused.
        float to = new[] { 0f, 0f, 3f, 2f, 1f }[station];
        // `down` means the train is heading towards larger positions. It reverses when the target
        // lies the other way; starting at 0.5 facing station 1, only stations 2-4 need a reverse.
        if ((to > at) != down) { Press("Reverse"); down = !down; }
        int middle = new[] { 0, 26, 176, down ? 181 : 182, down ? 186 : 187 }[station];   // the whole train in by the stop
        Input.SetAxis("Vertical", 1f);
        // The loop is capped at 20000 frames and ends silently; the caller's station assert
        // catches a run that never arrived.
        for (int f = 0; f < 20000 && Train.cur != middle; f++)
        {
            Step();
            // Heading down, the far switch is thrown only while it does not lead into the loop
            // (the point before 118 is not 189). Press runs three frames, so the check holds again
            // before it repeats.
            if (down && PathAnalizer.PA.cur_switch == 118 && PathAnalizer.PA.prev_point[118] != 189) Press("SwitchTrack");
        }
        Stop();
        at = to;
    }

    // G7: free hunt's passenger task is drawn among stations 1-3 (never the last one, the depot), two stops at different
    // stations; each stop completes one (points for it) and draws the next
    [Fact]
    public void FreeHuntPassengerTaskIsMadeAndCompletedAtTheLoopStations()
    {
        LoadLevel("fp_level_1", freeplay: link => link.task = "task_free_hunt");
        Press("Messages");
        Click("Button_Action_1");
        Click("Button_1_v2");                                  // a passenger task
        Frames(250);
        Assert.True(Logged("task_is_generated"));
        int first = Ctrl.targets[1].station, second = Ctrl.targets[2].station;
        Assert.NotEqual(first, second);
        Assert.InRange(first, 1, 3);
        Assert.InRange(second, 1, 3);
        // Each pair holds a stop and the target index expected after it. The second stop sends the
        // target back to 1, with a new task drawn.
        foreach (var (station, next) in new[] { (first, 2), (second, 1) })
        {
            // The score is read before each stop, so each stop on its own must raise it.
            int score = int.Parse(TextOf("Text_SCORES"));
            DriveToStation(station);
            Assert.Equal(station, Train.station_number_cur);
            Press("Opendoors");
            Frames(400);                                       // passengers board in 3 s
            // The second press closes the doors.
            Press("Opendoors");
            Frames(100);
            Assert.Equal(next, Ctrl.currentTarget);
            Assert.True(int.Parse(TextOf("Text_SCORES")) > score);
        }
        AssertNoErrors();
    }

    // G11: a train with a broken wheelset (what controls.BreakWheelsOnBrake does on a hard brake, once Breakdown_Coroutine has
    // drawn it after long wear) is taken to a depot: the loop's last station, station 4 (points 185-188, type 3, usage 1);
    // stopped there, it is repaired
    [Fact]
    public void ABrokenDownTrainIsRepairedInTheDepot()
    {
        LoadLevel("fp_level_1", freeplay: link => link.task = "task_free_hunt");
        Train.BrakedownTrainWheels();
        Assert.True(Train.contains_broken_wheels_wagon);
        DriveToStation(4);
        Frames(1800);                                          // 30 s of repair
        Assert.False(Train.contains_broken_wheels_wagon);
        Assert.Equal(1f, Train.resource);
        Assert.Equal(1, PathAnalizer.PA.station_usage[3]);    // a depot, as check_target_in_depot reads it
        AssertNoErrors();
    }

    // G9: in free play, after 20 missions, stopped at a cargo station (the depot, type 3): the AddTrain key opens the panel; Add
    // asks the price; for the freight train (FreePlay.json's type 3) the panel offers the wagon count, the price is 10 points a
    // car, and the train with that many cars appears ahead of the player's, paid with points
    [Fact]
    public void AddTrainAtTheDepotSpawnsItAheadForPoints()
    {
        PlayerPrefs.SetInt("MissionComplete", 19);             // + 1 for the forced no-ads build (controls.LoadUserPrefs): 20 missions
        PlayerPrefs.SetInt("Available_Points", 5000);
        LoadLevel("fp_level_1");
        DriveToStation(4);
        Press("AddTrain");
        Assert.True(GameObject.Find("Panel_Add_Train").activeSelf);
        Assert.Null(GameObject.Find("Button_Add_Wagon"));       // the electric: its own four cars, 100 points (turned down here)
        Assert.Equal("4", TextOf("Text_WAGON_COUNT"));
        Click("Button_Add_Train");
        // The expected text is the dictionary's own word with its 3000 replaced by the price, so
        // the assert does not depend on the language.
        Assert.Equal(Word("add_train_points_needed").Replace("3000", "100"), TextOf("Text_Message"));
        Click("Button_2");
        // Three steps on from the electric reach the freight train.
        for (int i = 0; i < 3; i++) Click("Button_Next_Train");
        Click("Button_Add_Wagon");
        Click("Button_Add_Wagon");
        Click("Button_Add_Wagon");
        Click("Button_Remove_Wagon");
        // Three added and one removed leaves 3 cars; at 10 points a car the price is 30.
        Assert.Equal("3", TextOf("Text_WAGON_COUNT"));
        Click("Button_Add_Train");
        Assert.Equal(Word("add_train_points_needed").Replace("3000", "30"), TextOf("Text_Message"));
        // Accepted, 30 points are taken: 5000 - 30 = 4970.
        Click("Button_1");

        var added = GameObject.Find("FreeTrain_freight_custom_000").GetComponent<FreeTrain>();
        Assert.Equal(12000, added.train_id);
        Assert.Equal(4, added.Real_wagon_count);               // the diesel and three cisterns
        Assert.InRange(Vector3.Distance(added.pos_for_reverse, Train.pos), 0f, 1f);   // its last wagon begins at the player's front
        Assert.Equal(4970, PlayerPrefs.GetInt("Available_Points"));
        Assert.Null(GameObject.Find("Panel_Add_Train"));
        Assert.Equal(1f, Time.timeScale);
        AssertNoErrors();
    }

    // G3: the loop's far switch at point 118 sits in a simple block of two switches (block 11), the kind whose route
    // PathAnalizer.highlight_path draws: backing off west from the start, the marker goes to it and path_highlight_helper
    // shows the way to the next signal
    [Fact]
    public void TheRouteOverTheLoopSwitchIsHighlighted()
    {
        LoadLevel("fp_level_1");
        Press("Reverse");
        Assert.Equal(118, PathAnalizer.PA.cur_switch);
        var line = GameObject.Find("path_highlight_helper").GetComponent<LineRenderer>();
        Assert.Equal(118 - 31 + 1, line.positionCount);        // straight on: points 118 down to signal 3 at 31
        Press("SwitchTrack");
        Assert.Equal(3, line.positionCount);                   // into the loop: 118, 189 and signal 11 at 188
        AssertNoErrors();
    }

    // free hunt with the service train of free play (FreePlay.json, opened at 22 missions), for a player with these missions done
    void LoadServiceTrain(int missionComplete)
    {
        PlayerPrefs.SetInt("MissionComplete", missionComplete);
        LoadLevel("fp_level_1", freeplay: link => { link.task = "task_free_hunt"; link.train = "train_service"; });
    }

    // G12: rough track on the north line west of the loop (x -1300 to -1800: laid by the game's own generator on the third
    // line of level_1_snow_clusters, as mission 23 lays it); the TrackMeasure key switches the measuring car on, and running
    // over the rough track finds it; back over it at a crawl with the grinding cars lowered (the RepairTrack key) grinds it away
    [Fact]
    public void TheServiceTrainMeasuresAndGrindsRoughTrack()
    {
        LoadServiceTrain(23);
        TrackRoughness.TR.SetTrackRoughness(0, 2, 0, 2800f, false, 1);
        Frames(150);
        var rough = TrackRoughness.TR.trackRoughnessPool[0];
        Assert.True(rough.gameObject.activeSelf);
        // Before measuring, the check gives -1. After the run over the rough track it gives 0.
        Assert.Equal(-1, TrackRoughness.TR.CheckIfSomeRougnessObjIsFound());

        Press("TrackMeasure");
        Assert.True(Train.GetTrackMeasureWagonStatus());
        Press("Reverse");                                      // west, round the curve, east along the north line
        // Only the real wagons count. The run ends when all of them are on the north line east of
        // x -1250, past the rough stretch that ends at -1300.
        DriveTo(() => Train.wagon.Take(Train.Real_wagon_count).All(w => w.transform.position.z > 599 && w.transform.position.x > -1250));
        Frames(400);                                           // found 5 s after the last rough spot
        Assert.Equal(0, TrackRoughness.TR.CheckIfSomeRougnessObjIsFound());

        Press("Reverse");
        Press("RepairTrack");
        Assert.True(Train.GetGrinderStatus());
        // The run ends when every real wagon is west of x -1850, past the rough stretch's west end
        // at -1800.
        for (int f = 0; f < 20000 && Train.wagon.Take(Train.Real_wagon_count).Any(w => w.transform.position.x > -1850); f++)   // a crawl, 2-4 m/s (the grinder works below 8)
        {
            // The train coasts above 4 m/s and gets 0.2 throttle below 2. In between it keeps the
            // last setting, so the speed swings inside the band.
            Input.SetAxis("Vertical", Train.speed > 4 ? 0f : Train.speed < 2 ? 0.2f : Input.GetAxis("Vertical"));
            Frames(1);
        }
        Stop();
        Frames(400);
        Assert.False(rough.gameObject.activeSelf);             // ground away
        AssertNoErrors();
    }

    // G13: rail dirt from station track 1 east (the pool's 100 spots from point 22 on, 4-7 m apart: laid by the game's own
    // generator, with the task that free hunt gives for it); the RepairTrack key starts the washing car, fed from the cistern
    // behind it. Crawling over the dirt washes all of it off on one tank and the task gives its points; above 5 m/s (the
    // washing car's body's velocity) the box washes nothing. In each physics step the physics engine sends OnTriggerStay to
    // each spot that the washing box meets (within 3 m of it)
    [Fact]
    public void TheServiceTrainWashesRailDirtOffOnOneTankBelow5MetresASecond()
    {
        LoadServiceTrain(27);                                  // + 1 for the forced no-ads build: 28, where free hunt's rail dirt begins
        RailDirtGenerator.RDG.StopAllCoroutines();             // the random draw (180-480 s on, far off) made here: the spots
        Ctrl.StartCoroutine(RailDirtGenerator.RDG.GenerateRaildirt(22, 1, 0f, 100, 0f));   // laid by its GenerateRaildirt,
        Frames(120);
        Ctrl.generate_raildirt_clean_task();                   // then its task
        var dirt = UnityEngine.Object.FindObjectsOfType<RailDirt>();
        Assert.Equal(100, dirt.Length);
        // wagon[3] is the washing car and wagon_tc[4] the cistern behind it that feeds it.
        var car = Train.wagon[3].transform;
        var tank = Train.wagon_tc[4];
        Assert.Equal(1f, tank.cargoLoaded);
        DriveTo(() => car.position.x > -250f);                 // short of the first spot (x -146 to -142)

        Press("RepairTrack");
        Assert.True(Train.GetRailCleanStatus());
        var box = GameObject.Find("clean_cube");
        // This stands in for OnTriggerStay and is handed to Frames, so it runs in every physics
        // step for each spot within 3 m of the box.
        void Wash(RailDirt[] spots)
        {
            foreach (var d in spots.Where(d => Vector3.Distance(d.transform.position, box.transform.position) < 3f)) Host.Stay(d.gameObject, box);
        }
        int score = int.Parse(TextOf("Text_SCORES"));
        for (int f = 0; f < 40000 && !dirt.All(d => d.IsClear()); f++)   // a crawl, 2-4 m/s
        {
            Input.SetAxis("Vertical", Train.speed > 4 ? 0f : Train.speed < 2 ? 0.2f : Input.GetAxis("Vertical"));
            Frames(1, () => Wash(dirt));
        }
        Stop();
        Assert.All(dirt, d => Assert.True(d.IsClear()));
        Assert.InRange(tank.cargoLoaded, 0.01f, 1f);          // still water in the first tank
        Frames(800);                                           // the check finds all clean (1 s on); the points are counted in, one a frame
        // The failure message shows the score reached.
        Assert.True(int.Parse(TextOf("Text_SCORES")) >= score + 500, TextOf("Text_SCORES"));

        // ten new spots ahead (the pool's first ten again, once the next draw has put the old away), passed at full speed
        Ctrl.StartCoroutine(RailDirtGenerator.RDG.GenerateRaildirt(35, 1, 0f, 10, 0f));
        Frames(30);
        // The pool reuses its objects, so the old array already holds the new spots; only the
        // active ones are the ten just laid.
        var ahead = dirt.Where(d => d.gameObject.activeSelf).ToArray();
        Assert.Equal(10, ahead.Length);
        // The spots lie over 80 m ahead, which gives the train room to pass 5 m/s before the first
        // one.
        Assert.True(ahead.All(d => d.transform.position.x > car.position.x + 80f));
        Input.SetAxis("Vertical", 1f);
        Until(() => ahead.Any(d => Vector3.Distance(d.transform.position, box.transform.position) < 3f));
        Assert.True(Train.wagon[3].velocity.magnitude > 5f);  // the washing car's body, which RailDirt reads
        Assert.True(Train.GetRailCleanStatus());
        // This runs on 5 m past the last spot, washing in every step, so each spot gets its chance
        // to be cleaned.
        for (int f = 0; f < 1000 && car.position.x < ahead.Max(d => d.transform.position.x) + 5f; f++) Frames(1, () => Wash(ahead));
        Stop();
        // No spot may be cleared, and none may have faded below 0.75 opacity.
        Assert.DoesNotContain(ahead, d => d.IsClear() || d.GetOpacity() < 0.75f);
        AssertNoErrors();
    }

    // G3: the turntable at the end of the spur off the loop (switch 9 at point 179; terrain/level_1_rotation_switch): its
    // bridge (points 196-199) joins the spur (end point 195) and the north stall (200) at angle 0; the Horizontal key, within
    // 70 m, turns it a quarter to the east stall (203), which leaves the spur's end a dead end (the turntable's point 208)
    [Fact]
    public void TheTurntableTurnsItsBridgeToAnotherStall()
    {
        LoadLevel("fp_level_1");
        var table = rotation_switch.RS;
        var pa = PathAnalizer.PA;
        Assert.Equal(197, pa.next_point[195]);                 // spur -> bridge -> north stall
        Assert.Equal(201, pa.next_point[199]);
        DriveToStation(2);                                     // back into the loop, past the spur's switch
        Press("Reverse");                                      // the marker goes to the spur's switch, which the driver throws
        Assert.Equal(179, pa.cur_switch);
        Press("SwitchTrack");
        // Up the spur the train brakes above 3 m/s and gets 0.2 throttle below 1, so it stops at
        // 194 short of the bridge.
        for (int f = 0; f < 20000 && Train.cur != 194; f++)    // up the spur, slowing to a crawl
        {
            Input.SetAxis("Vertical", Train.speed > 3 ? -1f : Train.speed < 1 ? 0.2f : 0f);
            Step();
        }
        Stop();
        // The Horizontal key only turns the table within 70 m.
        Assert.InRange(Vector3.Distance(Train.pos, table.transform.position), 30f, 70f);

        // The axis gives the direction of the turn and is cleared after the press, so later frames
        // send no second command.
        Input.SetAxis("Horizontal", 1f);
        Press("Horizontal");
        Input.SetAxis("Horizontal", 0f);
        // A quarter turn at 3 degrees a second takes 30 s, and these frames must cover it.
        Frames(2000);                                          // 3 degrees a second
        // The angle is compared to one decimal place.
        Assert.Equal(90f, table.curAngle, 1);
        Assert.Equal(208, pa.next_point[195]);                 // the spur ends at the turntable's pit
        Assert.Equal(204, pa.prev_point[196]);                 // the bridge (turned end for end past 55 degrees) leads into the east stall

        // The opposite direction turns the bridge back to angle 0 and the north stall.
        Input.SetAxis("Horizontal", -1f);
        Press("Horizontal");
        Input.SetAxis("Horizontal", 0f);
        Frames(2000);
        Assert.Equal(197, pa.next_point[195]);                 // back: spur -> bridge -> north stall
        Assert.Equal(201, pa.next_point[199]);
        AssertNoErrors();
    }
}
