// In-game jobs G6-G8 (shared/gaps/jobs.md §2) on level_1, driven as a player drives: missions and their score, the free-hunt
// message log and the sorting hill (G9, adding a train at the depot, is in LevelPartsTests). The gates and branches they rest on are in MissionRuleTests.cs.

// the driver's eyes on missions, shared with the rule tests
public abstract class MissionTest : LevelTest
{
    /// <summary>
    /// Compares with the current language's word, so it holds in any language.
    /// </summary>
    protected static bool Logged(string key) => Messages.MES.Messages_list.Any(m => m.text == Word(key));   // a toast also goes to the log

    // free play for a player with these missions done and points, stopped with room ahead in track 1: the AddTrain key
    protected void AddTrainInTrack1(int missionComplete, int points)
    {
        // Set before LoadLevel, because the level reads them at start.
        PlayerPrefs.SetInt("MissionComplete", missionComplete);
        PlayerPrefs.SetInt("Available_Points", points);
        LoadLevel("fp_level_1");
        DriveTo(() => Train.pos.x > -60);
        Press("AddTrain");
    }

    // level_1 with station 1 track 1 as a cargo station: station type (field 12 of a border point of the path file) 3
    protected static void CargoStation()
    {
        var lines = Resources.Load<TextAsset>("terrain/level_1_path").text.Split('\n');
        // Points 22 and 28 are the two ends of track 1. Point n is on line n+1 of the path file,
        // so one line comes before point 0.
        foreach (int point in new[] { 22, 28 })
        {
            var fields = lines[point + 1].Split(':');
            // Field 12 is counted from zero in the colon-split line.
            fields[12] = "3";
            lines[point + 1] = string.Join(":", fields);
        }
        LevelData("terrain/level_1_path", string.Join("\n", lines));
    }
}

public class MissionTests : MissionTest
{
    // G6: mission_1 asks for a stop at station 1 track 1, then at track 2; each stop is an objective, the last one the mission
    [Fact]
    public void Mission1CompletesAfterBothStopsAndSavesItsScore()
    {
        PlayerPrefs.SetFloat("Version", 0.915f);                // the menu has run before (MenuPlayerPrefs keeps the progress only then)
        LoadLevel();
        var progress = GameObject.Find("Image_MISSION_PROGRESS").GetComponent<Image>();
        DriveTo(() => Train.pos.x > 60);           // into track 1 (points 22-28)
        Press("Opendoors");
        Frames(400);                               // passengers board in 3 s; the bar catches up once a second
        Assert.Equal(1, Ctrl.currentTarget);
        Assert.InRange(progress.fillAmount, 0.5f, 0.95f);
        Assert.Equal(0, PlayerPrefs.GetInt("MissionComplete"));

        Press("Opendoors");                        // doors shut; back out west of switch 0, set it, run into track 2 (164-170)
        Frames(100);
        Press("Reverse");
        DriveTo(() => Train.pos.x < -290);
        Press("Reverse");
        Press("SwitchTrack");
        DriveTo(() => Train.pos.x > 40);
        Press("Opendoors");
        Frames(250);

        AssertNoErrors();
        Assert.Equal(Word("mission_done"), TextOf("Text_Message"));
        Assert.Equal(1f, progress.fillAmount);
        Assert.Equal(1, PlayerPrefs.GetInt("MissionComplete"));
        int best = PlayerPrefs.GetInt("mission_1");
        Assert.InRange(best, 1000, 1100);          // 500 a stop, and a little for speed
        Assert.Equal(best.ToString("00000"), TextOf("Text_BEST_SCORES"));
        // Available_Points takes the score cut and the best score takes it rounded, so the two
        // differ by at most one.
        Assert.InRange(PlayerPrefs.GetInt("Available_Points"), best - 1, best);   // the same score, cut (best: rounded)

        // the dialog's "Next mission": the scene's return_in_menu_link goes along to the menu, whose mission list opens at the
        // next mission (in a build with a mission 2)
        Host.RegisterScene("main_menu", MainMenuScene.Build);
        Host.SetScenes("boot", "main_menu", "mission_1", "mission_2");
        Click("Button_2");
        Frames(3);
        Assert.Equal("main_menu", SceneManager.GetActiveScene().name);
        Assert.Equal("2", TextOf("Text_Mission_Number"));
        // The menu skips its main panel and opens the mission list. The link object does not
        // outlive the hand-over.
        Assert.Null(GameObject.Find("Panel_Menu"));
        Assert.Null(GameObject.Find("return_in_menu_link"));
        AssertNoErrors();
    }

    // G7: free hunt starts with a random-task message in the log; the Messages key opens the log, its button offers the task
    // kinds, and the passenger task is drawn among level_1's stations
    [Fact]
    public void FreeHuntLogOffersARandomTaskAndReportsTheDraw()
    {
        LoadLevel("fp_level_1", freeplay: link => link.task = "task_free_hunt");   // one passenger target
        Press("Messages");
        Assert.True(GameObject.Find("Panel_Messages").activeSelf);
        // Opening the log pauses the game.
        Assert.Equal(0f, Time.timeScale);
        var message = GameObject.Find("Message").transform;            // the first line of the log
        Assert.Equal(Word("random_task"), message.Find("Text_Text").GetComponent<Text>().text);
        Assert.Equal(Word("new"), message.Find("Button_Action_1").GetComponentInChildren<Text>().text);

        Click("Button_Action_1");
        Assert.Equal(Word("target_type_question"), TextOf("Text_Message_v2"));
        Assert.Equal(Word("target_passenger"), TextOf("Text_btn1_v2"));
        Click("Button_1_v2");
        Frames(250);

        // two stops at different stations of level_1 are drawn, and the toast says so
        Assert.True(Logged("task_is_generated"));
        Assert.Contains(Word("task_is_generated"), new[] { TextOf("Text_SCREEN_MESSAGE_1"), TextOf("Text_SCREEN_MESSAGE_2") });
        Assert.False(InUi("Panel_Messages").activeSelf);
        AssertNoErrors();
    }

    // free hunt whose targets the level makes from its trains (first target -1234), the trains placed at random: level_1's
    // one cargo track (the depot, station 4) is in use, so the placement stops looking instead of drawing for ever
    [Fact]
    public void GeneratedFreeHuntWithRandomPlacement()
    {
        PlayerPrefs.SetInt(Menu.random_placement, 1);
        LevelData("Freeplay/fp_level_1_task_free_hunt_all", "17:1\n-1234:-1:-1:none");
        LoadLevel("fp_level_1", freeplay: link => link.task = "task_free_hunt_all");
        // Every target of the generated task is built, so the placement loop ended.
        Assert.Equal(32, Ctrl.targets.Length);
        AssertNoErrors();
    }

    // the log's random tasks once a freight task's cut is coupled: a passenger task releases the depot track that the freight
    // target held, and a freight task that finds no free cargo track says so
    [Fact]
    public void RandomTasksAfterACoupledFreightTask()
    {
        LoadLevel("fp_level_1", freeplay: link => link.task = "task_free_hunt");
        Tap(Free(1).wagon_tc[0], held: true);
        InUi("Button_Minimap").GetComponent<Button>().onClick.Invoke();
        Click("Button_2_v2");                                          // freight: the cisterns to the depot, station 4
        Frames(300);
        Press("SwitchTrack");
        DriveTo(() => Train.pos.x > -100f);
        CreepTo(Free(1));
        Press("Couple");
        Frames(300);
        // The coupled freight target holds station 4 track 1 for this train.
        Assert.True(PathAnalizer.PA.check_reserve_station_path(4, 1, Train.train_id));

        Press("Messages");
        Click("Button_Action_1");
        Click("Button_1_v2");
        Frames(300);
        AssertNoErrors();
        Assert.Equal(1, Ctrl.currentTarget);
        // The passenger task releases that track.
        Assert.False(PathAnalizer.PA.check_reserve_station_path(4, 1, Train.train_id));

        Press("Messages");
        Click("Button_Action_1");
        Click("Button_2_v2");
        // Waits up to 1000 frames. The assertion after it fails if the message never came.
        Until(() => Logged("task_is_not_generated"), 1000);
        Assert.True(Logged("task_is_not_generated"));
    }

    // G8: a cut pushed towards the hump and uncoupled rolls over the braker, which sets the switch beyond it to the track of
    // the cut's wagon type and, as a retarder, slows the cut to its limit
    [Fact]
    public void SortingHillSendsACutToTheTrackOfItsTypeAndBrakesIt()
    {
        // terrain/level_1_brakers: a cistern is sort type 1, track 2
        LoadLevel("fp_level_1");
        var ft = FetchTheCisterns();
        // From point 20 in direction 1 the next point is 21, the switch's track 1 side.
        Assert.Equal(21, PathAnalizer.PA.get_next_point(20, 1));       // the switch, run through from track 2, lies for track 1
        PushOverTheHump();

        Assert.True(ft.enabled);
        Assert.InRange(ft.cur, 164, 170);                              // in track 2
        Assert.Equal(5f, ft.pos.z, 2);
        Assert.InRange(ft.speed, 0.5f, 3f);                            // slowed from 6 m/s by the retarder, still rolling
        Assert.True(Train.pos.x < -250f);                              // the engine stayed behind
        AssertNoErrors();
    }

    // G8 by destination: a tap on the post by the hump chooses it; the track of the cut at the uncoupling point is then the
    // player's (PathDecrement/PathIncrement, shown over it in TYPE_SET)
    [Fact]
    public void SortingByDestinationSendsTheCutToTheChosenTrack()
    {
        LoadLevel("fp_level_1");
        Host.Tap(1, InUi("Panel_transparent_interface"), GameObject.Find("post"));
        Frames(2);
        Assert.Equal(Word("sorttypesel"), TextOf("Text_Message"));
        Click("Button_2");
        var ft = FetchTheCisterns();
        Tap(ft.wagon_tc[0]);                                           // the first cistern alone is uncoupled
        Assert.True(InUi("TYPE_SET").activeSelf);
        while (TextOf("Text_PATH_NUMBER") != "1") Press("PathDecrement");
        PushOverTheHump();

        // Only the uncoupled first cistern rolls.
        Assert.Equal(1, ft.Real_wagon_count);
        Assert.InRange(ft.cur, 22, 28);                                // in track 1, not the cisterns' track 2
        Assert.Equal(0f, ft.pos.z, 2);
        AssertNoErrors();
    }

    // fp_level_1: the two cisterns on track 2 fetched (the switch thrown, the buffers touch, coupled) and pulled out west of
    // the hump, the braker by point 19 working switch 0
    FreeTrain FetchTheCisterns()
    {
        var ft = Free(1);
        Press("SwitchTrack");
        DriveTo(() => Train.pos.x > -100f);
        CreepTo(ft);
        Press("Couple");
        // Six vehicles: the train's own plus the two cisterns.
        Assert.Equal(6, Train.Real_wagon_count);
        Frames(100);
        Press("Reverse");
        // The rear cistern west of -260 leaves room to gather speed before the hump.
        DriveTo(() => ft.wagon[1].position.x < -260f);
        Press("Reverse");
        return ft;
    }

    // pushed at 8 m/s and uncoupled before the hump; each frame, what the physics step reports: a wagon that reaches the
    // braker's trigger enters it
    static void PushOverTheHump()
    {
        var retarder = GameObject.Find("braker");
        // Taken before decoupling. A wagon leaves the list when triggered, so each enters the
        // braker once.
        var wagons = Train.wagon_tc.Take(6).ToList();
        void Step()
        {
            Frames(1);
            // ToArray copies the matches, so removing from the list does not disturb the
            // enumeration.
            foreach (var w in wagons.Where(w => w.transform.position.x > retarder.transform.position.x).ToArray())
            {
                wagons.Remove(w);
                Host.Trigger("OnTriggerEnter", retarder, w.gameObject);
            }
        }
        Input.SetAxis("Vertical", 1f);
        while (Train.speed < 8f) Step();
        Input.SetAxis("Vertical", 0f);
        while (Train.pos.x < -230f) Step();
        Input.Press("Decouple");
        Input.SetAxis("Vertical", -1f);
        for (int f = 0; f < 1500; f++) Step();
    }
}
