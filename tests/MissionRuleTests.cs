// The rules that G6 (missions) and G9 (adding a train) rest on: targets in their order, the mission's time limit and its
// fail window, no points for a mission under a minute (jobs.md §3), and the add-train gates: 20 missions, a cargo station,
// enough points.

public class MissionRuleTests : MissionTest
{
    // ---------------------------------------------------------------- missions

    [Fact]
    public void TheSecondTargetDoesNotCountBeforeTheFirst()
    {
        LoadLevel();
        Press("SwitchTrack");                      // switch 0 to the diverging track: straight into track 2
        DriveTo(() => Train.pos.x > 40);
        // z 5 is track 2. Track 1 lies at z 0.
        Assert.Equal(5f, Train.pos.z, 2);
        Press("Opendoors");
        Frames(400);

        // A stop at the second target while the first is still current neither advances the
        // mission nor scores.
        Assert.Equal(0, Ctrl.currentTarget);
        Assert.Equal(0, Ctrl.score_add + (int)Ctrl.score);
        Assert.Null(GameObject.Find("Panel_Dialog"));
        AssertNoErrors();
    }

    [Fact]
    public void MissingTheArrivalTimeFailsTheMission()
    {
        // mission_1 with its first stop timed (targets file: time|departure|arrive before it|tolerance): arrive by 10 s, +5
        LevelData("targets/mission_1_targets", "0:1:1:none:time|30|20|5\n0:1:2:none");
        LoadLevel(frames: 600);
        Assert.Equal("00:10", TextOf("Text_TIMELIMIT"));
        Assert.Null(GameObject.Find("Panel_Dialog"));
        // These frames must carry the clock past the limit and its tolerance.
        Frames(400);

        Assert.Equal(Word("mission_fail"), TextOf("Text_Message"));
        Assert.Equal(0, PlayerPrefs.GetInt("MissionComplete"));
        AssertNoErrors();
    }

    [Fact]
    public void AMissionUnderAMinuteCountsButEarnsNoPoints()
    {
        LevelData("targets/mission_1_targets", "0:1:1:none");   // one stop, done in half a minute
        LoadLevel();
        DriveTo(() => Train.pos.x > 60);
        Press("Opendoors");
        Frames(400);

        Assert.Equal(Word("mission_done"), TextOf("Text_Message"));
        Assert.Equal(1, PlayerPrefs.GetInt("MissionComplete"));
        // One stop scores about 500. The best score is saved even without points.
        Assert.InRange(PlayerPrefs.GetInt("mission_1"), 500, 600);   // the best score is kept
        // Under a minute no points are added, although the mission counts.
        Assert.Equal(0, PlayerPrefs.GetInt("Available_Points"));
        AssertNoErrors();
    }

    // ---------------------------------------------------------------- adding a train (free play)

    [Fact]
    public void AddTrainKeyDoesNothingBeforeTwentyMissions()
    {
        CargoStation();
        // 18 plus the extra one makes 19, one short of the twenty missions needed.
        AddTrainInTrack1(18, 5000);                // 19 with the no-ads build's extra one

        Assert.Null(GameObject.Find("Panel_Add_Train"));
        // Time scale 1 means no panel paused the game.
        Assert.Equal(1f, Time.timeScale);
        AssertNoErrors();
    }

    [Fact]
    public void AddTrainIsRefusedAtAPassengerStation()
    {
        // 19 plus the extra one passes the mission gate, so only the station type refuses.
        AddTrainInTrack1(19, 5000);                // level_1 as it is: station 1 is a passenger station

        Assert.Null(GameObject.Find("Panel_Add_Train"));
        Assert.True(Logged("message_cargostationfunc"));
        AssertNoErrors();
    }

    [Fact]
    public void AddTrainIsRefusedWithoutPoints()
    {
        CargoStation();
        AddTrainInTrack1(19, 0);
        Click("Button_Add_Train");
        Assert.Equal(Word("add_train_points_not_enough"), TextOf("Text_Message"));
        Click("Button_1");

        // No custom train appears and the points stay at 0.
        Assert.Null(GameObject.Find("train_electric_custom_000"));
        Assert.Equal(0, PlayerPrefs.GetInt("Available_Points"));
        AssertNoErrors();
    }
}
