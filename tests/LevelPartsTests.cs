// The parts of jobs that level_1's own files and the player's LevelParts give (issue 14): more stations and a depot on a
// loop off the north line (points 173-190), played as the player plays them.
public class LevelPartsTests : MissionTest
{
    // what the physics engine sends when the first wagon runs into the switch marker (switch_detect, at the next switch)
    static void Step()
    {
        Frames(1);
        var detect = GameObject.Find("switch_detect").transform;
        bool touches = Vector3.Distance(detect.position, Train.wagon[0].transform.position) < 8f;
        if (touches && !touching) Host.Trigger("OnTriggerEnter", detect.gameObject, Train.wagon[0].gameObject);
        touching = touches;
    }
    static bool touching;

    // on through the ring to the middle of station `station`'s track (1: station 1 track 1; 2, 3: the loop, whose switch at
    // point 106 the driver sets when it is the next), stopped there
    static void DriveToStation(int station)
    {
        var middle = new[] { 0, 26, 177, 182, 187 }[station];
        Input.SetAxis("Vertical", 1f);
        for (int f = 0; f < 20000 && Train.cur != middle; f++)
        {
            Step();
            if (PathAnalizer.PA.cur_switch == 106 && (PathAnalizer.PA.next_point[106] == 174) != (station > 1)) Press("SwitchTrack");
        }
        Stop();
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
        foreach (var (station, next) in new[] { (first, 2), (second, 1) })
        {
            int score = int.Parse(TextOf("Text_SCORES"));
            DriveToStation(station);
            Assert.Equal(station, Train.station_number_cur);
            Press("Opendoors");
            Frames(400);                                       // passengers board in 3 s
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
        Assert.True(PathAnalizer.PA.station_usage[3] == 1);
        AssertNoErrors();
    }

    // G3: the loop's switch at point 106 sits in a simple block of two switches (block 5), the kind whose route
    // PathAnalizer.highlight_path draws: when the marker moves to it, path_highlight_helper shows the way to the next signal
    [Fact]
    public void TheRouteOverTheLoopSwitchIsHighlighted()
    {
        LoadLevel("fp_level_1");
        Input.SetAxis("Vertical", 1f);
        for (int f = 0; f < 3000 && PathAnalizer.PA.cur_switch != 106; f++) Step();
        Stop();
        var line = GameObject.Find("path_highlight_helper").GetComponent<LineRenderer>();
        Assert.Equal(56 + 20, line.positionCount);             // straight on: points 106-161 and 0-19, to signal 0
        Press("SwitchTrack");
        Assert.Equal(3, line.positionCount);                   // into the loop: 106, 174 and signal 6 at 175
        AssertNoErrors();
    }
}
