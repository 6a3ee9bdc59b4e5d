// G12 track repair, G13 snow clearing, G16 road traffic and level crossings, G17 camera and minimap, G18 time of day and
// weather, G19 audio, G20 pause, restart and quit; then the rules they rest on. What level_1's scene and its prefabs hold
// beyond the fixture is made here, each where a line of the game looks it up. The stand-in runs no physics: where a job goes
// through a trigger message, the test hands the game's own handler the collider that would touch it.
public class WorldTests : LevelTest
{
    // ---------------------------------------------------------------- G12

    // the train's last wagon repairs track: its crane arm (Animator) plays a 2 s clip, then a reload clip
    static void RepairWagon()
    {
        var wagon = Resources.Load<GameObject>("train_electric").transform.GetChild(3).gameObject;
        wagon.GetComponent<TrainCollisionMain>().track_repair_wagon = true;
        var clips = new[] { new AnimationClip { length = 2f }, new AnimationClip { length = 2f } };
        wagon.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { animationClips = clips };
    }

    // a damage sign on the straight of points 0-39 (y = z = 0) at x, put down by the game's own generator, as mission 21 does
    static void DamageAt(float x)
    {
        var p = PathAnalizer.PA.points;
        int i = 0;
        while (p[i + 1].x <= x) i++;
        TrackDamage.TD.GenerateTrackDamage(i, (x - p[i].x) / (p[i + 1].x - p[i].x));
    }

    static float RepairWagonX => Train.GetTrackRepairWagonPos(out _).x;
    static int SignalLimit => PathAnalizer.PA.speed_limit_in_block[19][0];   // signal 0, ahead of the start

    void LoadRepairTrain(int missionComplete)
    {
        PlayerPrefs.SetInt("MissionComplete", missionComplete);
        LoadLevel("fp_level_1", 200, link => { FreeHunt(link, "-100:-1:-1:none"); RepairWagon(); });
    }

    [Fact]
    public void RepairingTrackDamageLiftsItsSpeedLimit()
    {
        LoadRepairTrain(20);
        DamageAt(RepairWagonX);
        Frames(50);
        var sign = GameObject.Find("TrackDamageSign_0");
        Assert.True(sign.activeSelf);
        Assert.Equal(28, SignalLimit);

        Press("RepairTrack");
        Frames(200);
        Assert.False(sign.activeSelf);
        Assert.Equal(PathAnalizer.PA.speed_limit_in_block_init[19][0], SignalLimit);
        Assert.False(Ctrl.track_repair_in_progress);
        AssertNoErrors();
    }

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
        Assert.Equal(28, SignalLimit);
    }

    // ---------------------------------------------------------------- G13

    // winter free hunt with weather (controls.Start adds Snowdrifts): the drift "sugrob" (a mesh whose upper vertices the
    // plough clears), its map icon and Sediment's snow
    static void Winter(Freeplay_link link)
    {
        FreeHunt(link, "-100:-1:-1:none");
        link.season = 2;
        link.sediment = 1;
        Prefab("snow", g => Child(g.transform, "flakes", typeof(MeshRenderer)));
        Prefab("Snowdrifts_Icon", g => { });
        Prefab("sugrob", g =>
        {
            g.AddComponent<BoxCollider>();
            g.AddComponent<MeshRenderer>().sharedMaterial = Mat();
            g.AddComponent<MeshFilter>().sharedMesh = new Mesh
            {
                vertices = Enumerable.Range(0, 12).Select(i => new Vector3(0.5f * Mathf.Cos(i * 0.52f), 0.3f, 0.5f * Mathf.Sin(i * 0.52f))).ToArray()
            };
            Child(Child(g.transform, "top").transform, "mesh", typeof(MeshRenderer));
            g.AddComponent<Snowdrift>();
        });
    }

    // the scene's FreeTrainGenerator with a snowplough wagon (sdpm2) ahead of the train at point 18: at each end a plough
    // (Plug_1, Plug_2) with its two animated blades and its cleaning box
    static void PloughAhead()
    {
        var prefab = TrainPrefab<FreeTrain>("sdpm2", tc =>
        {
            tc.name = "vagon_sdpm2";
            tc.snowplow_wagon = true;
            foreach (var end in new[] { "Plug_1", "Plug_2" })
            {
                var plug = Child(tc.transform.GetChild(0), end).transform;
                var blade = Child(plug, "sdpm2_plug", typeof(Animator)).transform;
                Child(blade, "PL_14_low", typeof(BoxCollider));
                Child(blade, "PL_21_low", typeof(BoxCollider));
                Child(plug, "sdpm2_plug_niz", typeof(Animator));
                var system = Child(plug, "Dynamic_System");
                Child(system.transform, "Spray Particle System", typeof(ParticleSystem));
                Child(system.transform, "Foggy Particle System", typeof(ParticleSystem));
                var box = Child(system.transform, "clean_cube", typeof(BoxCollider));
                box.tag = "snowplow";
                box.SetActive(false);
                system.AddComponent<Snowplow>();
            }
        });
        InScene(() => FreeTrains((prefab, 18, -10f)));
    }

    // drives on to x; each physics step, every drift near a collider in `touching` gets OnTriggerStay with it
    static void DriveThroughDrifts(float x, Func<Collider[]> touching)
    {
        Input.SetAxis("Vertical", 1f);
        for (int f = 0; f < 2000 && Train.pos.x < x; f++)
        {
            Frames(1);
            foreach (var c in touching())
                foreach (var d in UnityEngine.Object.FindObjectsOfType<Snowdrift>().Where(d => Vector3.Distance(d.transform.position, c.transform.position) < 3f))
                    Host.Trigger("OnTriggerStay", d.gameObject, c.gameObject);
        }
        Input.SetAxis("Vertical", 0f);
    }

    // ten drifts on station track 1 from point 22 (x -150) on: the first line of level_1_snow_clusters, laid by the game's
    // own generator as mission 18 lays its drifts
    static Snowdrift[] DriftsOnTrack1()
    {
        Ctrl.StartCoroutine(Snowdrifts.SD.GenerateSnowdrifts(Snowdrifts.SD.clusters[0].points[0], 1, 0f, 10));
        Frames(30);
        return UnityEngine.Object.FindObjectsOfType<Snowdrift>();
    }

    [Fact]
    public void ThePloughClearsTheDriftsItPasses()
    {
        PloughAhead();
        LoadLevel("fp_level_1", 200, Winter);
        CreepTo(Free());
        Press("Couple");
        Assert.True(Train.contains_snowplow_wagon);
        var drifts = DriftsOnTrack1();
        Assert.Equal(10, drifts.Length);
        Assert.DoesNotContain(drifts, d => d.IsClear());

        Press("Snowplow", 15);   // held: the full width
        Frames(200);
        Assert.Equal(1f, Train.snowplow_mode);
        DriveThroughDrifts(-50f, () => GameObject.FindGameObjectsWithTag("snowplow").Select(g => g.GetComponent<Collider>()).ToArray());
        Assert.All(drifts, d => Assert.True(d.IsClear()));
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
        DriveThroughDrifts(-50f, () => Train.wagon.Take(Train.Real_wagon_count).Select(w => w.GetComponent<Collider>()).ToArray());
        Assert.DoesNotContain(drifts, d => d.IsClear());
    }

    // ---------------------------------------------------------------- G16

    // a road for level_1 as a scene would hold it: terrain/level_1_roadpaths, a loop of two lanes crossing the railway at
    // x 600 (road block 1 on the northbound lane is the crossing), RoadPaths with a CarGenerator of one car (spawned at point
    // 0, the only point not black-listed) and the level crossing (Pereezd) guarding road block 1, its arms raised
    static void Road()
    {
        var road = new (float x, float z, int block)[] { (600, -600, 0), (600, -200, 0), (600, -30, -1), (600, -10, 1), (600, 10, 1),
            (600, 30, -1), (600, 200, 2), (600, 600, 2), (605, 600, 2), (605, 200, 2), (605, 30, -1), (605, 10, 3), (605, -10, 3),
            (605, -30, -1), (605, -200, 0), (605, -600, 0) };
        int n = road.Length;
        string Dist(int a, int b) => Mathf.Sqrt(Mathf.Pow(road[a].x - road[b].x, 2) + Mathf.Pow(road[a].z - road[b].z, 2)).ToString(System.Globalization.CultureInfo.InvariantCulture);
        var lines = road.Select((p, i) => i + ":" + p.x + ":0:" + p.z + ":" + p.block + ":" + (i + n - 1) % n + ":" + (i + 1) % n + ":" +
            Dist(i, (i + n - 1) % n) + ":" + Dist(i, (i + 1) % n) + ":" + (i == 0 ? 0 : 1));
        // then, for each block, its first point going back and going on; then the respawn points
        LevelData("terrain/level_1_roadpaths", n + "\n" + string.Join("\n", lines) + "\n1:4:9:12\n14:3:6:11\n15");
        var car = Prefab("vaz", g =>
        {
            g.AddComponent<Car>();
            var body = Child(g.transform, "vaz_body", typeof(Rigidbody), typeof(BoxCollider));
            Child(body.transform, "parent", typeof(MeshRenderer));
            body.AddComponent<CarCollision>();
        });
        InScene(() =>
        {
            var paths = new GameObject("RoadPaths");
            paths.AddComponent<CarGenerator>().cars = new[] { new CarGenerator.CarToGen { obj = car, quantity = 1 } };
            paths.AddComponent<RoadPaths>();
            var crossing = new GameObject("pereezd");
            crossing.transform.position = new Vector3(600f, 0f, 0f);
            foreach (var side in new[] { "1", "2" })
            {
                Child(Child(crossing.transform, "pereezd_shlagbaum_" + side).transform, "arm").transform.localRotation = new Quaternion(0f, 0f, 0.65f, 0.76f);
                var lights = Child(crossing.transform, "pereezd_svetofor_" + side).transform;
                Child(lights, "post");
                Child(lights, "lamp_1", typeof(MeshRenderer));
                Child(lights, "lamp_2", typeof(MeshRenderer));
            }
            crossing.AddComponent<Pereezd>().controlled_block = 1;
        });
    }

    // runs frames (until `until`); each physics step, the crossing's 600 m trigger box gets OnTriggerEnter, then
    // OnTriggerStay, with each wagon inside it
    static void Crossing(int frames, Func<bool> until = null)
    {
        var box = GameObject.Find("Pereezd_external_control").GetComponent<PereezdExternalControl>();
        var inside = new System.Collections.Generic.HashSet<Rigidbody>();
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
        Road();
        LoadLevel("fp_level_1");
        var car = UnityEngine.Object.FindObjectOfType<Car>();
        var arm = GameObject.Find("pereezd").transform.Find("pereezd_shlagbaum_1").GetChild(0);
        float z = car.pos.z;
        Input.SetAxis("Vertical", 1f);
        Crossing(3000, () => Train.pos.x > 450f);
        Assert.True(car.pos.z > z + 50f, "the car drives: " + z + " -> " + car.pos.z);

        Input.SetAxis("Vertical", -1f);   // the train stands by the crossing until the car has come up to it
        Crossing(5000, () => car.pos.z > -40f && car.speed < 0.01f);
        Assert.Equal(0f, arm.localRotation.z, 2);   // the arms are down
        Assert.True(RoadPaths.RP.checkoccupation(3));
        Assert.True(car.pos.z > -30f && car.pos.z < -10f && car.speed < 0.01f, "waits at the stop line: " + car.pos + " " + car.speed);

        Input.SetAxis("Vertical", 1f);   // the train leaves, the arms rise, the car goes on
        Crossing(5000, () => car.pos.z > 30f);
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
        Assert.Equal(1200f, cam.GetComponent<Camera>().farClipPlane);
        Press("CameraView");
        Press("CameraView");
        Assert.Equal(0, Ctrl.cameracur);   // three views, then the first again
        Assert.Equal(600f, cam.GetComponent<Camera>().farClipPlane);

        Press("Map");
        var map = GameObject.Find("Camera_minimap").GetComponent<Camera>();
        Assert.Equal(0f, Time.timeScale);
        Assert.True(GameObject.Find("minimapMainTrain").activeSelf);
        float size = map.orthographicSize;
        Input.mouseScrollDelta = new Vector2(0f, 1f);
        Frames(1);
        Input.mouseScrollDelta = Vector2.zero;
        Assert.True(map.orthographicSize < size, "zoomed in: " + size + " -> " + map.orthographicSize);

        Press("Map");
        Assert.Null(GameObject.Find("Camera_minimap"));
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
            Prefab("rain", g => Child(g.transform, "drops", typeof(MeshRenderer)));   // Sediment.Start: the rain cells
        });
        var light = GameObject.Find("Directional Light").GetComponent<Light>();
        float intensity = light.intensity;
        Color ambient = RenderSettings.ambientLight;
        Frames(1000);
        Assert.NotEqual(intensity, light.intensity);
        Assert.NotEqual(ambient, RenderSettings.ambientLight);

        var sediment = Ctrl.GetComponent<Sediment>();
        Assert.False(sediment.isWinter);
        Assert.InRange(RenderSettings.fogEndDistance, 320f, 600f);
        var cells = UnityEngine.Object.FindObjectsOfType<Transform>(true).Where(t => t.name == "rain(Clone)").ToArray();
        Assert.Equal(9, cells.Length);
        Assert.Equal(sediment.opacityMult >= 0.01f, sediment.sedimentEnabled);
        Assert.All(cells, c => Assert.Equal(sediment.sedimentEnabled, c.gameObject.activeSelf));
        AssertNoErrors();
    }

    [Fact]
    public void AFixedNightStaysAndNoWeatherWithoutIt()
    {
        LoadLevel("fp_level_1", 200, link => link.time_of_day = 2);
        var light = GameObject.Find("Directional Light").GetComponent<Light>();
        Assert.Equal(1.1f, light.intensity, 3);   // the night preset
        Frames(1000);
        Assert.Equal(1.1f, light.intensity, 3);
        Assert.Null(Ctrl.GetComponent<Sediment>());
        AssertNoErrors();
    }

    // ---------------------------------------------------------------- G19

    [Fact]
    public void SoundsMusicAndTheEngineFollowTheGame()
    {
        PlayerPrefs.SetFloat("FXVolume", 0.8f);   // as the menu's settings left them
        PlayerPrefs.SetFloat("MusicVolume", 0.5f);
        LoadLevel();
        var am = AudioManager.AM;
        var music = am.sounds[am.music].source;
        var engine = am.sounds[am.main_engine_source].source;
        Assert.Equal("engine", engine.clip.name);   // Resources Sounds, sounds/engine
        Assert.True(music.isPlaying);
        Assert.Equal(0.8f, AudioListener.volume);
        Assert.Equal(0f, engine.volume);

        Drive(1f, 100);
        Assert.Equal(1f, engine.volume);
        Assert.Equal(Train.wagon[0].position, GameObject.Find("Main_train_sound").transform.position);

        // the Image_FXSOUND and Image_MUSIC buttons on the pause overlay
        Press("Pause");
        Tap("Image_FXSOUND");
        Assert.Equal(0f, AudioListener.volume);
        Assert.Equal(0f, PlayerPrefs.GetFloat("FXVolume"));
        Tap("Image_FXSOUND");
        Assert.Equal(1f, AudioListener.volume);   // back to full, as the saved volume was off
        Tap("Image_MUSIC");
        Assert.False(music.isPlaying);
        Assert.Equal(0f, PlayerPrefs.GetFloat("MusicVolume"));
        Tap("Image_MUSIC");
        Assert.True(music.isPlaying);
        Assert.Equal(1f, PlayerPrefs.GetFloat("MusicVolume"));
        AssertNoErrors();
    }

    // ---------------------------------------------------------------- G20

    [Fact]
    public void PauseRestartAndQuitToTheMenu()
    {
        LoadLevel();
        Drive(1f, 600);
        Drive(0f, 1);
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
        Drive(1f, 100);
        Press("Map");
        Press("CameraView");
        Assert.Equal(17, Train.cur);
        Assert.Equal(0f, Train.speed);
        Assert.False(Ctrl.minimap_enabled);
        Assert.Equal(0, Ctrl.cameracur);

        Press("Restart");   // unpauses and asks
        Frames(200);
        Click("Button_2");
        Assert.Null(GameObject.Find("Panel_Dialog"));
        Assert.True(Train.cur > 17, "drives on: " + Train.cur);
    }
}
