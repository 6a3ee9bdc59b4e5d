// G15 AI rail traffic on fp_level_2: a free train (FreeTrainGenerator) and a bot (DummyTrainGenerator) run along PathAnalizer's
// points, follow the switches, stop behind occupied blocks and at stations; TrainChecker breaks a bot down; both come back from a save.

// what the traffic and save tests share: the bot, a hit, a save
public abstract class TrafficTest : LevelTest
{
    /// <summary>
    /// Single() throws when the scene holds no DummyTrain or more than one, so every test that
    /// reads Bot needs exactly one. It searches again on each read, so after a load it finds the
    /// new bot.
    /// </summary>
    protected static DummyTrain Bot => UnityEngine.Object.FindObjectsOfType<DummyTrain>().Single();
    protected static PathAnalizer PA => PathAnalizer.PA;

    // what the physics step sends when a locomotive (the player's collider) hits a wagon of the free train: the wagon's Rigidbody
    // leaves with the velocity of the hit, and the two get the contact
    protected static void Hit(FreeTrain ft, int wagon, float velocity, float impulse)
    {
        // The velocity lies along the wagon's own direction. For example, 10 along a wagon_dir of
        // (3, 0, 4) gives (6, 0, 8).
        ft.wagon[wagon].velocity = ft.wagon_dir[wagon].normalized * velocity;
        Touch(ft.wagon_tc[wagon], Train.wagon_tc[0], impulse);
    }

    // Image_SAVE on the pause overlay (the game stays paused), then the name typed and the panel's save button clicked
    protected static void SaveAs(string name)
    {
        // Pause toggles, so it is pressed only while time runs; a press while paused would resume
        // the game.
        if (Time.timeScale > 0f) Press("Pause");
        // A tap is needed only when the save panel is not open yet.
        if (GameObject.Find("Panel_Save") == null) Tap("Image_SAVE");
        GameObject.Find("File_Edit_name_InputField").GetComponent<InputField>().text = name;
        Click("File_Edit_Button_1");
        Frames(8);
    }

    /// <summary>
    /// Strict comparison: a distance of exactly `within` does not count as near.
    /// </summary>
    protected static bool Near(Vector3 a, Vector3 b, float within = 0.01f) => Vector3.Distance(a, b) < within;
}

public class TrafficTests : TrafficTest
{
    [Fact]
    public void FreeTrainFollowsTheSwitchStopsBehindOccupiedBlocksAndReverses()
    {
        LoadLevel("fp_level_2", 100);
        var ft = Free();                                           // the diesel ahead; the cut on track 2 (block 3) holds it
        // Set before the hit, so the switch already points to 163 when the diesel reaches point
        // 20.
        Input.Press("SwitchTrack");                                // the player sets switch 0 (point 20, ahead) to the siding 163
        Frames(1);

        Hit(ft, 0, 10f, 5f);
        Frames(2000);
        Assert.Equal(164, ft.cur);                                 // through 163: the switch as set
        Assert.Equal(0f, ft.speed);
        // A stop_gap of about 2 units, with 0.1 of slack either way.
        Assert.InRange(Vector3.Distance(PA.points[164], ft.pos), 1.9f, 2.1f);   // stop_gap before semaphore 4

        // Read before reverse(), which moves the train's position to this tail; the Near check
        // below compares the two.
        var tail = ft.pos_for_reverse;
        ft.reverse();
        // -1 runs towards lower point indices, back towards point 20.
        Assert.Equal(-1, ft.increment);
        Assert.True(Near(tail, ft.pos));
        Hit(ft, 0, 10f, 5f);
        Frames(500);
        Assert.Equal(0f, ft.speed);                                // the player's train holds block 0 behind semaphore 0
        Assert.InRange(Vector3.Distance(PA.points[19], ft.pos), 1.9f, 2.1f);
        AssertNoErrors();
    }

    // fp_level_2's AI train comes from the east (point 41, direction -1) to its station (type 1), loads there, then waits before
    // block 0, which the player's train and the diesel hold
    [Fact]
    public void BotStopsAtItsStationThenWaitsBehindAnOccupiedBlock()
    {
        LoadLevel("fp_level_2", 20, l => l.difficulty = 2);        // hard: every bot of the generator is made
        var dt = Bot;
        // Until can end at its frame limit with the wait unmet; the assert below turns that into a
        // failure.
        Until(() => dt.station_loading, 2500);
        Assert.True(dt.station_loading);                           // station 1, track 1, at its exit signal westwards
        Assert.Equal(0f, dt.speed);
        Assert.InRange(Vector3.Distance(PA.points[22], dt.pos), 4f, 5f);

        // Enough frames for the loading to end and the bot to run up to block 0.
        Frames(1400);
        Assert.False(dt.station);
        Assert.Equal(0f, dt.speed);
        Assert.InRange(Vector3.Distance(PA.points[19], dt.pos), 4f, 5f);   // dist_to_semaphore before semaphore 0
        AssertNoErrors();
    }

    [Fact]
    public void ThePlayerTellsABotToStopAndToGoBack()
    {
        LoadLevel("fp_level_2", 200, l => l.difficulty = 2);
        var dt = Bot;
        // Already moving fast, so the standstill below comes from the player's order.
        Assert.True(dt.speed > 10f);

        Tap(dt.wagon[1]);
        Assert.Equal(Word("ask_bot"), TextOf("Text_Message"));
        Click("Button_1");                                         // stop
        Frames(700);                                               // brakes at brake_accel, stands for emergency_stop_time
        Assert.Equal(0f, dt.speed);
        Assert.True(dt.cur > 31);                                  // on the main line, short of the station's signals

        // Read before the order to go back, which puts the train's position on this tail.
        var tail = dt.pos_for_reverse;
        Tap(dt.wagon[0]);
        Click("Button_2");                                         // go back
        Frames(5);
        Assert.Equal(1, dt.increment);                             // turned round: the tail leads
        Assert.True(Near(tail, dt.pos));
        Assert.True(dt.going_from_trafic_jam);
        AssertNoErrors();
    }

    [Fact]
    public void TrainCheckerBreaksABotDown()
    {
        LoadLevel("fp_level_2", 300, l => l.difficulty = 2);
        var dt = Bot;
        // Running before the breakdown, so the zero speed below comes from TrainChecker.
        Assert.True(dt.speed > 20f && !dt.near_main_status);

        // the free-hunt messages panel switches AI breakdowns on (Messages.toggle_ai_breakdown_mode); fp_level_2 has no free-hunt
        // task, so the switch is hidden and the test sets what it sets. Then 20 minutes of play pass (TrainChecker.Update :368),
        // with draws that choose the breakdown over the crash (TrainChecker: Random.value > 0.5f)
        Ctrl.AI_trains_breakdown = true;
        // 20 minutes are 20 × 60 = 1200 seconds, added at once.
        Ctrl.timerDouble += 1200;
        // A fixed seed makes the draws repeat on every run; another seed may choose the crash,
        // which the first assert reports.
        UnityEngine.Random.InitState(2);
        Frames(200);

        Assert.False(dt.train_collided, "the draws chose the crash");
        Assert.Equal(0f, dt.speed);
        Assert.False(dt.enabled);                                  // stands, waits for the depot
        Assert.True(dt.wagon_tc[0].need_to_station);
        Assert.Contains(Enumerable.Range(0, Ctrl.GetRepairSignCount()), j => Ctrl.CompareRepairSignTCWithGiven(j, dt.wagon_tc[0]));
        AssertNoErrors();
    }

    [Fact]
    public void TheAiTrainsComeBackFromASave()
    {
        LoadLevel("fp_level_2", 20, l => l.difficulty = 2);
        Press("SwitchTrack");
        Hit(Free(1), 0, 10f, 5f);                                  // the diesel rolls into the west throat, up to track 2 (held)
        Frames(2000);                                              // the bot loads at its station
        // Read before the save. The load brings new objects, so Free() and Bot are looked up again
        // afterwards.
        var (ftPos, ftCur, dtPos) = (Free().pos, Free().cur, Bot.pos);
        Assert.Equal(164, ftCur);
        Assert.Equal(0f, Free().speed);
        Assert.True(Bot.station_loading);

        SaveAs("traffic");
        LoadSave("traffic");

        Assert.True(Near(ftPos, Free().pos));
        Assert.Equal(ftCur, Free().cur);
        Assert.True(Near(dtPos, Bot.pos));
        Assert.True(Bot.station_loading);
        Assert.Equal(0f, Bot.speed);
        AssertNoErrors();
    }
}
