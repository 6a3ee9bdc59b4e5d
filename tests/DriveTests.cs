// G2 drive the locomotive, G3 switches and blocks, G4 signals and target guidance; then the rules of PathAnalizer's switches
// and blocks that these jobs rest on. Level_1: ring 0-161, switch 0 at point 20 (straight 21, diverging 163), track 1 = block 2
// (points 22-28), track 2 = block 3 (164-170), block 1 the west throat, block 4 the east throat with switch 1 at point 30.

public class DriveTests : LevelTest
{
    [Fact]   // G2
    public void ThrottleBrakeReverseAndDoorsDriveTheTrainAndItsTexts()
    {
        LoadLevel();

        // Full throttle long enough to pass the end of track 1, point 22.
        Drive(1f, 1000);
        Assert.True(Train.speed > 30f && Train.cur > 22, Train.speed + " at " + Train.cur);
        // The speed is shown as speed times 1.8, cut to a whole number, in three digits: 40.5
        // gives 72.9, shown "072".
        Assert.Equal(((int)(Train.speed * 1.8f)).ToString("000"), TextOf("Text_SPEED"));
        // The timer is shown as minutes and seconds, both cut to whole numbers: 125.7 gives
        // "02:05".
        Assert.Equal(((int)Ctrl.timer / 60).ToString("00") + ":" + ((int)Ctrl.timer % 60).ToString("00"), TextOf("Text_TIME"));
        Assert.True(Ctrl.score > 0f);
        // A float formatted with "00000" is rounded, not cut: 123.6 gives "00124".
        Assert.Equal(Ctrl.score.ToString("00000"), TextOf("Text_SCORES"));

        Drive(-1f, 300);
        Assert.Equal(0f, Train.speed);
        Assert.Equal("000", TextOf("Text_SPEED"));

        Drive(0f, 1);
        // The stop point is taken after a frame at zero throttle, so the backward run is measured
        // from where the train stands.
        int stop = Train.cur;
        Press("Reverse");
        Assert.True(Train.reversed);
        Drive(1f, 400);
        // Backing up runs towards lower point numbers.
        Assert.True(Train.cur < stop, "backs from " + stop + " to " + Train.cur);

        Drive(-1f, 300);
        Drive(0f, 1);
        Press("Opendoors");
        Frames(80);
        Assert.True(Train.doors_status);
        // An alpha of 1 is the lit lamp.
        Assert.Equal(1f, GameObject.Find("Image_OPEN_DOOR_lamp").GetComponent<Image>().color.a);
        AssertNoErrors();
    }

    [Fact]   // G3
    public void ThrowingTheSwitchSendsTheTrainToTrack2AndTheBlocksFollowIt()
    {
        LoadLevel();
        var pa = PathAnalizer.PA;
        var turn = InUi("turn").transform;                            // the arrows over the switch ahead (switch_detect)
        // After one frame switch_num names the switch ahead, switch 0 at point 20.
        Frames(1);
        Assert.Equal(0, pa.switch_num);

        Press("SwitchTrack");
        // 1 is the diverging state, so the point after 20 becomes 163 instead of 21.
        Assert.Equal(1, pa.switch_info[0]);
        Assert.Equal(163, pa.get_next_point(20, 1));
        Assert.Equal(new Vector3(1.2f, 1.2f, 2f), turn.localScale);   // the diverging arrow is the big one

        Drive(1f, 400);
        // Train id 0 reserves block 1, the west throat, before it enters it.
        Assert.Equal(0, pa.blocks_reserve[1]);    // the throat ahead is reserved while running towards it
        Drive(1f, 350);
        Drive(-1f, 300);
        // Points 164-170 are track 2, block 3; -1 below marks a block that is free or not
        // reserved.
        Assert.InRange(Train.cur, 164, 170);
        Assert.Equal(0, pa.blocks[3]);            // track 2 held by the train (id 0)
        Assert.Equal(-1, pa.blocks[2]);           // track 1 never taken
        Assert.Equal(-1, pa.blocks_reserve[2]);
        Assert.Equal(-1, pa.blocks[0]);           // the ring and the throat behind are freed
        Assert.Equal(-1, pa.blocks[1]);
        AssertNoErrors();
    }

    [Fact]   // G4
    public void SignalsFollowTheBlocksAndTheTargetIsShown()
    {
        LoadLevel();
        var entry = Signal(19);             // before the west throat
        var home = Signal(22);              // at the entry of track 1
        var station = GameObject.Find("display_target_station").transform.position;
        // The distance is shown in km with one decimal.
        Assert.Equal("0.3", TextOf("Text_TARGET"));   // km to the first target, station 1 track 1
        Assert.InRange(station.x, -150f, 150f);
        // Lamp gives the lamp colour as r, g, b: (0, 1, 0) is green.
        Assert.Equal(new Vector3(0, 1, 0), Lamp(entry));
        Assert.Equal(new Vector3(0, 1, 0), Lamp(home));

        Drive(1f, 680);
        Drive(-1f, 300);                    // the whole train stands on track 1
        Assert.InRange(Train.cur, 24, 27);
        // The west throat is freed once the whole train has passed it.
        Assert.Equal(-1, PathAnalizer.PA.blocks[1]);
        Assert.Equal(new Vector3(1, 0, 0), Lamp(home));    // red: its block is occupied
        Assert.Equal(new Vector3(1, 1, 0), Lamp(entry));   // yellow: free, but the next one is occupied
        Assert.Equal("0.0", TextOf("Text_TARGET"));

        Drive(1f, 900);                     // gone on beyond the station
        Assert.Equal(new Vector3(0, 1, 0), Lamp(home));
        AssertNoErrors();
    }

    [Theory]   // G2 cruise control: only from MissionComplete 21 in free play (Advertisment forces noadv, which adds one: 22)
    [InlineData(20, false)]
    [InlineData(21, true)]
    public void CruiseControlHoldsTheSpeedOnlyWhenUnlocked(int missionComplete, bool holds)
    {
        // The count is set before LoadLevel, so the level starts with it.
        PlayerPrefs.SetInt("MissionComplete", missionComplete);
        LoadLevel("fp_level_1");
        Drive(1f, 250);
        Drive(0f, 1);
        float speed = Train.speed;
        Press("CruiseControl");
        Frames(400);
        // If the control holds, the speed may drop by at most 0.1 over 400 frames; if it does not,
        // coasting must lose more than 0.3.
        Assert.True(holds ? Train.speed > speed - 0.1f : Train.speed < speed - 0.3f, speed + " -> " + Train.speed);
    }

    [Fact]   // G2 fuel
    public void DieselBurnsFuelShowsItAndPullsNoMoreWhenEmpty()
    {
        LoadLevel("fp_level_1", freeplay: link =>
        {
            link.train = "train_diesel";
            // The prefab is changed inside the freeplay callback, before the train is made from
            // it.
            Resources.Load<GameObject>("train_diesel").GetComponent<MainTrain>().fuel_set_at_start = 1f;   // one litre of 300 in the tank
        });
        var bar = GameObject.Find("Slider_FUEL").GetComponent<Slider>();
        Assert.False(Train.is_electric);
        // 1 litre of 300 is below 20 %, so the fill is red.
        Assert.Equal(new Color(1, 0, 0, 1), bar.transform.Find("Fill Area").Find("Fill").GetComponent<Image>().color);   // below 20 %
        Drive(1f, 100);
        // After 100 frames at full throttle, some fuel is burnt but the tank is not yet empty.
        Assert.InRange(Train.fuel, 0.01f, 0.6f);
        Assert.True(Train.speed > 1f);

        Drive(1f, 200);
        float speed = Train.speed;
        Drive(1f, 100);
        Assert.Equal(0f, Train.fuel);
        Assert.Equal(0f, bar.value);
        // At the start of the empty tank the throttle no longer pulls, so the speed falls.
        Assert.True(Train.speed < speed, "full throttle on an empty tank: " + speed + " -> " + Train.speed);
    }

    // ---- the rules of PathAnalizer

    [Fact]
    public void TheSwitchStateDecidesTheNextPointAndTheSideKeysThrowItOnlyTowardsTheirSide()
    {
        LoadLevel();
        var pa = PathAnalizer.PA;
        Assert.Equal(21, pa.get_next_point(20, 1));

        // switch 0 is thrown from its straight side (switch_side 0): left turns off, right goes straight
        Input.SetAxis("Horizontal", -1f);
        // The side key is read through the Horizontal axis, so the axis is set before the press.
        Press("Horizontal");
        Assert.Equal(163, pa.get_next_point(20, 1));
        Press("Horizontal");                       // left again: stays diverging
        Assert.Equal(163, pa.get_next_point(20, 1));
        Input.SetAxis("Horizontal", 1f);
        Press("Horizontal");
        Assert.Equal(21, pa.get_next_point(20, 1));

        // switch 1 faces the other way (direction -1): its state sets the point before, not after
        pa.switch_switch_to_state(1, 1, -1);
        // With the switch thrown, the point before 30 is 171 instead of 29, while the point after
        // stays 31.
        Assert.Equal(171, pa.get_next_point(30, -1));
        Assert.Equal(31, pa.get_next_point(30, 1));
        pa.switch_switch_to_state(1, 0, -1);
        Assert.Equal(29, pa.get_next_point(30, -1));
    }

    [Fact]
    public void AnOccupiedBlockIsNotReservedAndTheSignalInTheCabShowsRed()
    {
        LoadLevel();
        var pa = PathAnalizer.PA;
        pa.reserve(25, 7);                         // another train's reservation: closed to us, open to itself
        // True means closed: point 25 is reserved for train 7, not for train 0.
        Assert.True(pa.checkoccupation_and_reservation(25, 0));
        Assert.False(pa.checkoccupation_and_reservation(25, 7));
        pa.occupy(25, 7);                          // and now it stands on track 1
        Assert.Equal(7, pa.blocks[2]);
        Assert.Equal(-1, pa.blocks_reserve[2]);    // occupying ends its reservation

        Drive(1f, 470);                            // past signal 0 (point 19), where a free run reserves track 1 (G4)
        Assert.InRange(Train.cur, 20, 21);
        Assert.Equal(-1, pa.blocks_reserve[2]);
        Assert.Equal(7, pa.blocks[2]);
        // The cab signal shows red while track 1 is held by train 7.
        Assert.Same(Ctrl.red_sprite, GameObject.Find("Image_SIGNAL").GetComponent<Image>().sprite);
    }

    [Fact]
    public void LeavingABlockFreesItAndSetsBackTheSwitchesTheTrainThrewButNotThePlayersNorOneUnderATrain()
    {
        LoadLevel();
        var pa = PathAnalizer.PA;

        pa.switch_switch_to_state(1, 1, 0);        // switch 1 (block 4) thrown for train 0
        pa.occupy(29, 0);
        // A thrown switch makes the whole block 4 the train's, not only point 29.
        Assert.Equal(0, pa.blocks[4]);             // a thrown switch: the whole block is the train's
        pa.deoccupy_and_switch(29, 0, false);
        Assert.Equal(-1, pa.blocks[4]);
        Assert.Equal(29, pa.get_next_point(30, -1));   // set back

        pa.switch_switch(0, 1, 0);                 // the player's own switch (switch_num 0, block 1)
        pa.occupy(20, 0);
        pa.deoccupy_and_switch(20, 0, false);
        Assert.Equal(-1, pa.blocks[1]);
        Assert.Equal(163, pa.get_next_point(20, 1));   // kept

        // the per-frame reset to default passes over a block with a train in it
        pa.switch_switch_to_state(1, 1, -1);
        pa.occupy(29, 7);
        // Called once per block, as the frame loop would over that many frames.
        for (int i = 0; i < pa.blocks.Length; i++) pa.switch_switches_to_default();
        Assert.Equal(171, pa.get_next_point(30, -1));
        pa.deoccupy(29);
        for (int i = 0; i < pa.blocks.Length; i++) pa.switch_switches_to_default();
        Assert.Equal(29, pa.get_next_point(30, -1));
        Assert.Equal(163, pa.get_next_point(20, 1));   // but never the player's switch
    }

    // the light signal by a point (level_1_coords_semaphores): its lamp runs while the camera sees it
    static semaphore Signal(int point) => UnityEngine.Object.FindObjectsOfType<semaphore>().Single(x => x.point == point);

    static Vector3 Lamp(semaphore s)
    {
        // The lamp colour is set per renderer through a property block, not on the material, so it
        // is read from there.
        var block = new MaterialPropertyBlock();
        s.light.GetComponent<Renderer>().GetPropertyBlock(block);
        var c = block.GetColor("_Color");
        return new Vector3(c.r, c.g, c.b);
    }
}
