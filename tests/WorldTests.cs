// G12 track repair, G13 snow clearing, G16 road traffic and level crossings, G17 camera and minimap, G18 time of day and
// weather, G19 audio, G20 pause, restart and quit; then the rules they rest on. The stand-in runs no physics: where a job
// goes through a trigger message, the test sends it through the stand-in with the collider that would touch.
public class WorldTests : LevelTest
{
    // ---------------------------------------------------------------- G12

    // a damage sign on the straight of points 0-39 (y = z = 0) at x, put down by the game's own generator, as mission 21 does
    static void DamageAt(float x)
    {
        var p = PathAnalizer.PA.points;
        // Walks to the segment p[i]..p[i + 1] that holds x. This needs x at or beyond p[0].x, with
        // x rising from point to point along the straight.
        int i = 0;
        while (p[i + 1].x <= x) i++;
        // The fraction along the segment: with p[i].x 100, p[i + 1].x 150 and x 120, it is 0.4.
        TrackDamage.TD.GenerateTrackDamage(i, (x - p[i].x) / (p[i + 1].x - p[i].x));
    }

    static float RepairWagonX => Train.GetTrackRepairWagonPos(out _).x;
    /// <summary>
    /// The first limit of block 19, the block that signal 0 guards.
    /// </summary>
    static int SignalLimit => PathAnalizer.PA.speed_limit_in_block[19][0];   // signal 0, ahead of the start

    // free hunt on fp_level_1 (its season and weather set by `set`): a tap on the repair train (the snowplough, the
    // track-repair wagon and a diesel, at x 1100) makes it the player's
    void TakeTheRepairTrain(int missionComplete, Action<Freeplay_link> set = null)
    {
        PlayerPrefs.SetInt("MissionComplete", missionComplete);
        LoadLevel("fp_level_1", 200, link => { link.task = "task_free_hunt"; set?.Invoke(link); });
        // Wagon 2 of FreeTrain_2; a tap on it makes the repair train the player's.
        Tap(Free(2).wagon_tc[2]);
    }

    void LoadRepairTrain(int missionComplete) => TakeTheRepairTrain(missionComplete);

    [Fact]
    public void RepairingTrackDamageLiftsItsSpeedLimit()
    {
        LoadRepairTrain(20);
        // Right under the repair wagon, so the repair below may start.
        DamageAt(RepairWagonX);
        Frames(50);
        var sign = GameObject.Find("TrackDamageSign_0");
        Assert.True(sign.activeSelf);
        // The damage drops the signal's limit to 28.
        Assert.Equal(28, SignalLimit);

        Press("RepairTrack");
        Frames(200);
        Assert.False(sign.activeSelf);
        // Back to the block's initial limit once the sign is gone.
        Assert.Equal(PathAnalizer.PA.speed_limit_in_block_init[19][0], SignalLimit);
        Assert.False(Ctrl.track_repair_in_progress);
        AssertNoErrors();
    }

    /// <summary>
    /// Each row breaks one of the three conditions, so the damage and the limit of 28 must stay.
    /// </summary>
    [Theory]
    [InlineData(18, 0f, 0f)]    // track repair opens at 20 missions
    [InlineData(20, 1f, 0f)]    // the train must stand
    [InlineData(20, 0f, 100f)]  // the damage must be under the repair wagon
    public void RepairTrackKeyLeavesTheDamageUnlessAllowedStoppedAndNear(int missionComplete, float throttle, float ahead)
    {
        LoadRepairTrain(missionComplete);
        DamageAt(RepairWagonX + ahead);
        Frames(50);
        Input.SetAxis("Vertical", throttle);
        Frames(10);
        Press("RepairTrack");
        Frames(200);
        // Damage 0, the one just laid, is still there.
        Assert.True(TrackDamage.TD.GetTrackDamageState(0));
        Assert.Equal(28, SignalLimit);
        Assert.False(Ctrl.track_repair_in_progress);
    }

    [Fact]
    public void RepairingOneDamageKeepsTheLimitOfAnotherNearby()
    {
        LoadRepairTrain(20);
        DamageAt(RepairWagonX);
        Frames(50);
        DamageAt(RepairWagonX + 400f);   // on station track 1: it limits signal 0 as well
        Frames(50);

        Press("RepairTrack");
        Frames(400);
        Assert.False(TrackDamage.TD.GetTrackDamageState(0));
        Assert.True(TrackDamage.TD.GetTrackDamageState(1));
        // The second damage still limits signal 0.
        Assert.Equal(28, SignalLimit);
    }

    // ---------------------------------------------------------------- G13

    // winter free hunt with weather (controls.Start adds Snowdrifts)
    static void Winter(Freeplay_link link)
    {
        link.task = "task_free_hunt";
        link.season = 2;
        link.sediment = 1;
    }

    // drives on to x; each physics step, every drift near a collider in `touching` gets OnTriggerStay with it
    static void DriveThroughDrifts(float x, Func<Collider[]> touching)
    {
        Input.SetAxis("Vertical", 1f);
        // At most 2000 frames, so a train that never reaches x still ends the loop.
        for (int f = 0; f < 2000 && Train.pos.x < x; f++)
        {
            Frames(1);
            foreach (var c in touching())
                foreach (var d in UnityEngine.Object.FindObjectsOfType<Snowdrift>().Where(d => Vector3.Distance(d.transform.position, c.transform.position) < 3f))
                    Host.Trigger("OnTriggerStay", d.gameObject, c.gameObject);
        }
        // The throttle is released, so the caller starts from zero.
        Input.SetAxis("Vertical", 0f);
    }

    // ten drifts on station track 1 from point 22 (x -150) on: the first line of level_1_snow_clusters, laid by the game's
    // own generator as mission 18 lays its drifts
    static Snowdrift[] DriftsOnTrack1()
    {
        // Ten drifts from the first point of cluster 0.
        Ctrl.StartCoroutine(Snowdrifts.SD.GenerateSnowdrifts(Snowdrifts.SD.clusters[0].points[0], 1, 0f, 10));
        Frames(30);
        return UnityEngine.Object.FindObjectsOfType<Snowdrift>();
    }

    [Fact]
    public void ThePloughClearsTheDriftsItPasses()
    {
        TakeTheRepairTrain(0, Winter);
        Assert.True(Train.contains_snowplow_wagon);
        // ten drifts on the east main line beyond the cut: the second line of level_1_snow_clusters (from point 33, x 300), 900 m on
        Ctrl.StartCoroutine(Snowdrifts.SD.GenerateSnowdrifts(Snowdrifts.SD.clusters[1].points[0], 1, 0f, 10, 900f));
        Frames(30);
        var drifts = UnityEngine.Object.FindObjectsOfType<Snowdrift>();
        // All ten are laid, and none is clear before the plough passes.
        Assert.Equal(10, drifts.Length);
        Assert.DoesNotContain(drifts, d => d.IsClear());

        Press("Snowplow", 15);   // held: the full width
        Frames(200);
        // 1 is the full width that the held key sets.
        Assert.Equal(1f, Train.snowplow_mode);
        DriveThroughDrifts(1400f, () => GameObject.FindGameObjectsWithTag("snowplow").Select(g => g.GetComponent<Collider>()).ToArray());
        Assert.All(drifts, d => Assert.True(d.IsClear()));
        // -1 means no drift is left uncleared.
        Assert.Equal(-1, Snowdrifts.SD.GetFirstSnowdriftNotClear());
        AssertNoErrors();
    }

    [Fact]
    public void WithoutAPloughTheKeyDoesNothingAndWagonsLeaveTheSnow()
    {
        LoadLevel("fp_level_1", 200, Winter);
        var drifts = DriftsOnTrack1();
        Press("Snowplow", 15);
        Frames(200);
        Assert.Equal(0f, Train.snowplow_mode);
        // Only the real wagons, not the whole wagon array.
        DriveThroughDrifts(-50f, () => Train.wagon.Take(Train.Real_wagon_count).Select(w => w.GetComponent<Collider>()).ToArray());
        Assert.DoesNotContain(drifts, d => d.IsClear());
    }

    // ---------------------------------------------------------------- G16

    // runs frames (until `until`); each physics step, the crossing's 600 m trigger box gets OnTriggerEnter, then
    // OnTriggerStay, with each wagon inside it
    static void Crossing(int frames, Func<bool> until = null)
    {
        var box = GameObject.Find("Pereezd_external_control").GetComponent<PereezdExternalControl>();
        var inside = new System.Collections.Generic.HashSet<Rigidbody>();
        // With no `until` the loop runs every frame; a true result stops it before the next frame.
        for (int f = 0; f < frames && until?.Invoke() != true; f++)
        {
            Frames(1);
            foreach (var w in Train.wagon.Take(Train.Real_wagon_count))
                if (Mathf.Abs(w.position.x - 600f) < 300f) Host.Trigger(inside.Add(w) ? "OnTriggerEnter" : "OnTriggerStay", box.gameObject, w.gameObject);
                else inside.Remove(w);
        }
    }

    [Fact]
    public void TheCrossingClosesForTheTrainAndTheCarWaits()
    {
        LoadLevel("fp_level_1");                                        // the road crosses the railway at x 600
        var car = UnityEngine.Object.FindObjectOfType<Car>();
        var arm = GameObject.Find("pereezd").transform.Find("pereezd_shlagbaum_1").GetChild(0);
        float z = car.pos.z;
        Input.SetAxis("Vertical", 1f);
        Crossing(3000, () => Train.pos.x > 450f);
        Assert.True(car.pos.z > z + 50f, "the car drives: " + z + " -> " + car.pos.z);

        Input.SetAxis("Vertical", -1f);   // the train stands by the crossing until the car has come up to it
        // Stops once the car stands past z -40, at its stop line.
        Crossing(5000, () => car.pos.z > -40f && car.speed < 0.01f);
        // A z rotation of 0 to two decimals: the arms are down.
        Assert.Equal(0f, arm.localRotation.z, 2);   // the arms are down
        Assert.True(RoadPaths.RP.checkoccupation(3));
        Assert.True(car.pos.z > -30f && car.pos.z < -10f && car.speed < 0.01f, "waits at the stop line: " + car.pos + " " + car.speed);

        Input.SetAxis("Vertical", 1f);   // the train leaves, the arms rise, the car goes on
        Crossing(5000, () => car.pos.z > 30f);
        // More than 300 from the crossing, so outside the trigger box.
        Assert.True(Vector3.Distance(Train.pos, new Vector3(600f, 0f, 0f)) > 300f, "the train left: " + Train.pos);
        Assert.False(RoadPaths.RP.checkoccupation(3));
        Assert.True(arm.localRotation.z > 0.6f, "arms up: " + arm.localRotation.z);
        Assert.True(car.pos.z > 30f, "the car crossed: " + car.pos);
        AssertNoErrors();
    }

    // ---------------------------------------------------------------- G17

    [Fact]
    public void CameraViewsPointsAndTheMinimap()
    {
        LoadLevel();
        var cam = GameObject.Find("Main Camera");
        float x = cam.transform.position.x;
        Press("CameraPosition");
        Frames(100);
        Assert.True(cam.transform.position.x > x + 30f, "from the middle of the train to its head: " + x + " -> " + cam.transform.position.x);

        Press("CameraView");
        Frames(10);
        // The second view draws out to 1200.
        Assert.Equal(1200f, cam.GetComponent<Camera>().farClipPlane);
        Press("CameraView");
        Press("CameraView");
        // Three presses give views 1, 2 and then 0 again, which draws to 600.
        Assert.Equal(0, Ctrl.cameracur);   // three views, then the first again
        Assert.Equal(600f, cam.GetComponent<Camera>().farClipPlane);
        float view = cam.GetComponent<Camera>().fieldOfView;
        // The scroll delta lasts one frame; the Frames call below reads it.
        Input.mouseScrollDelta = new Vector2(0f, 1f);   // the wheel, for one frame
        Frames(1);
        Assert.True(cam.GetComponent<Camera>().fieldOfView < view, "the wheel zooms in: " + view + " -> " + cam.GetComponent<Camera>().fieldOfView);

        Press("Map");
        var map = GameObject.Find("Camera_minimap").GetComponent<Camera>();
        // The map pauses the game.
        Assert.Equal(0f, Time.timeScale);
        Assert.True(GameObject.Find("minimapMainTrain").activeSelf);
        float size = map.orthographicSize;
        Input.mouseScrollDelta = new Vector2(0f, 1f);
        Frames(1);
        Assert.True(map.orthographicSize < size, "zoomed in: " + size + " -> " + map.orthographicSize);
        var at = map.transform.position;
        // 192 px in 10 steps; 192 is a tenth of a 1920 px width.
        Host.Drag(InUi("Panel_Minimap"), new Vector2(-192f, 0f), 10);   // a tenth of the screen's width to the left
        Assert.True(map.transform.position.x < at.x - 100f, "the map's camera follows the drag: " + at + " -> " + map.transform.position);

        Press("Map");
        Assert.Null(GameObject.Find("Camera_minimap"));
        // Closing the map resumes time.
        Assert.Equal(1f, Time.timeScale);
        AssertNoErrors();
    }

    // ---------------------------------------------------------------- G18

    [Fact]
    public void TimeOfDayRunsAndTheWeatherFollowsTheFreePlaySettings()
    {
        LoadLevel("fp_level_1", 200, link =>
        {
            link.time_of_day = 3;   // changing
            link.sediment = 1;
        });
        var light = GameObject.Find("Directional Light").GetComponent<Light>();
        float intensity = light.intensity;
        Color ambient = RenderSettings.ambientLight;
        Frames(1000);
        Assert.NotEqual(intensity, light.intensity);
        Assert.NotEqual(ambient, RenderSettings.ambientLight);

        var sediment = Ctrl.GetComponent<Sediment>();
        Assert.False(sediment.isWinter);
        // The weather shortens the fog to between 320 and 600.
        Assert.InRange(RenderSettings.fogEndDistance, 320f, 600f);
        var cells = UnityEngine.Object.FindObjectsOfType<Transform>(true).Where(t => t.name == "rain(Clone)").ToArray();
        // Nine rain cells, counted with inactive ones included.
        Assert.Equal(9, cells.Length);
        // The rain is on exactly when opacityMult is at least 0.01.
        Assert.Equal(sediment.opacityMult >= 0.01f, sediment.sedimentEnabled);
        Assert.All(cells, c => Assert.Equal(sediment.sedimentEnabled, c.gameObject.activeSelf));
        AssertNoErrors();
    }

    [Fact]
    public void AFixedNightStaysAndNoWeatherWithoutIt()
    {
        LoadLevel("fp_level_1", 200, link => link.time_of_day = 2);
        var light = GameObject.Find("Directional Light").GetComponent<Light>();
        // The night preset to three decimals; it must be the same after 1000 frames.
        Assert.Equal(1.1f, light.intensity, 3);   // the night preset
        Frames(1000);
        Assert.Equal(1.1f, light.intensity, 3);
        // With no sediment set, the component is never added.
        Assert.Null(Ctrl.GetComponent<Sediment>());
        AssertNoErrors();
    }

    // ---------------------------------------------------------------- G19

    [Fact]
    public void SoundsMusicAndTheEngineFollowTheGame()
    {
        // Written before the level loads.
        PlayerPrefs.SetFloat("FXVolume", 0.8f);   // as the menu's settings left them
        PlayerPrefs.SetFloat("MusicVolume", 0.5f);
        LoadLevel();
        var am = AudioManager.AM;
        var music = am.sounds[am.music].source;
        var engine = am.sounds[am.main_engine_source].source;
        Assert.Equal("engine", engine.clip.name);   // Resources Sounds, sounds/engine
        Assert.True(music.isPlaying);
        // The listener's volume takes the saved FX volume.
        Assert.Equal(0.8f, AudioListener.volume);
        // The engine is silent at a standstill and at full volume once driving.
        Assert.Equal(0f, engine.volume);

        Drive(1f, 100);
        Assert.Equal(1f, engine.volume);
        Assert.Equal(Train.wagon[0].position, GameObject.Find("Main_train_sound").transform.position);

        // the Image_FXSOUND and Image_MUSIC buttons on the pause overlay, their icons (blank, named after controls' fields)
        string Icon(string name) => GameObject.Find(name).GetComponent<Image>().sprite.name;
        Press("Pause");
        Tap("Image_FXSOUND");
        Assert.Equal(0f, AudioListener.volume);
        Assert.Equal(0f, PlayerPrefs.GetFloat("FXVolume"));
        Assert.Equal("fxsound_sprite_disabled", Icon("Image_FXSOUND"));
        Tap("Image_FXSOUND");
        Assert.Equal(1f, AudioListener.volume);   // back to full, as the saved volume was off
        Assert.Equal("fxsound_sprite", Icon("Image_FXSOUND"));
        Tap("Image_MUSIC");
        Assert.False(music.isPlaying);
        Assert.Equal(0f, PlayerPrefs.GetFloat("MusicVolume"));
        Assert.Equal("music_sprite_disabled", Icon("Image_MUSIC"));
        Tap("Image_MUSIC");
        Assert.True(music.isPlaying);
        Assert.Equal("music_sprite", Icon("Image_MUSIC"));
        Assert.Equal(1f, PlayerPrefs.GetFloat("MusicVolume"));
        AssertNoErrors();
    }

    // ---------------------------------------------------------------- G20

    [Fact]
    public void PauseRestartAndQuitToTheMenu()
    {
        LoadLevel();
        Drive(1f, 600);
        // One frame with no throttle, to release it.
        Drive(0f, 1);
        // Past point 18, beyond the start at 17.
        Assert.True(Train.cur > 18, "drove to " + Train.cur);

        Press("Pause");
        Assert.Equal(0f, Time.timeScale);
        Assert.NotNull(GameObject.Find("Image_MENU"));
        Press("Pause");
        Assert.Equal(1f, Time.timeScale);

        Press("Restart");
        Assert.Equal(Word("restart_question"), TextOf("Text_Message"));
        Click("Button_1");
        Frames(20);
        // Restart puts the train back on point 17.
        Assert.Equal(17, Train.cur);
        Assert.True(Vector3.Distance(PathAnalizer.PA.points[17], Train.pos) < 0.01f);

        Press("Pause");
        Tap("Image_MENU");   // on the pause overlay
        Assert.Equal(Word("to_menu_question"), TextOf("Text_Message"));
        Click("Button_1");
        Frames(2);
        Assert.Equal("main_menu", SceneManager.GetActiveScene().name);
        AssertNoErrors();
    }

    [Fact]
    public void WhilePausedTheTrainMapAndViewsStayAndCancelKeepsTheRun()
    {
        LoadLevel();
        Press("Pause");
        // Driving while paused moves nothing: cur stays 17 and the speed 0.
        Drive(1f, 100);
        Press("Map");
        Press("CameraView");
        Assert.Equal(17, Train.cur);
        Assert.Equal(0f, Train.speed);
        Assert.False(Ctrl.minimap_enabled);
        Assert.Equal(0, Ctrl.cameracur);

        Press("Restart");   // unpauses and asks
        Frames(200);
        // Button_2 cancels, and the run goes on from where it was.
        Click("Button_2");
        Assert.Null(GameObject.Find("Panel_Dialog"));
        Assert.True(Train.cur > 17, "drives on: " + Train.cur);
    }
}
