// What level_1's scenes and prefabs hold for the parts of jobs beside LevelScene (which calls AddPrefabs and Build
// once each): the turntable (G3); the service train "train_service" of free play, whose wagons
// measure and grind the track (G12) and wash rail dirt off (G13), and the rail dirt's prefabs. Each object is here because a line
// of the game looks it up.
using UnityEngine;
using static LevelScene;

public static class LevelParts
{
    /// <summary>Adds to the level's prefabs (after LevelScene's own).</summary>
    public static void AddPrefabs()
    {
        Prefab("train_service", ServiceTrain);
        // RailDirtGenerator.Start: the dirt (BoxCollider, its renderer, child 0 the map mark) and its map icon
        Prefab("RailDirt", g =>
        {
            g.AddComponent<BoxCollider>().isTrigger = true;
            g.AddComponent<MeshRenderer>().sharedMaterial = Mat();
            Child(Child(g.transform, "minimap").transform, "mark", typeof(MeshRenderer));
            g.AddComponent<RailDirt>();
        });
        Prefab("RailDirt_Icon", g => { });
    }

    // the service train of FreePlay.json (configurations.txt line 1, as train_electric): the locomotive, whose measuring
    // car (TrackRoughnessFinder) finds rough track; two grinding cars (rshp48: TrackRoughnessGrinder on the train reads their
    // grinding bogies); the rail-washing car (RailDirtCleaner) and the water cistern behind it (cargo type 1)
    static void ServiceTrain(GameObject root)
    {
        root.tag = "train";
        var mt = root.AddComponent<MainTrain>();
        Locomotive(mt, true);
        mt.grinding_train = mt.raildirtclean_train = true;             // MainTrain.Awake takes the grinder and the cleaner
        root.AddComponent<FreeTrain>();
        var tcs = new TrainCollisionMain[5];
        for (int i = 0; i < tcs.Length; i++)
        {
            var wagon = Child(root.transform, "wagon_" + i, typeof(Rigidbody), typeof(BoxCollider));
            var tc = tcs[i] = wagon.AddComponent<TrainCollisionMain>();
            tc.trainType = 1;
            tc.wagonType = i == 0 ? 1 : 2;
            tc.first_axis = 4f; tc.second_axis = 15f; tc.third_axis = 4f;
            Child(wagon.transform, "parent", typeof(MeshRenderer));   // GetChild(0): the body
        }
        Child(tcs[0].transform.GetChild(0), "pantograf", typeof(BoxCollider));
        Lights(tcs[0]);
        Child(tcs[0].transform, "measuring").AddComponent<TrackRoughnessFinder>().enabled = false;   // its Awake marks the wagon a measuring one; the key switches it on
        // TrackRoughnessGrinder.LateStart: under each wagon's body, a bogie "rshp48_telejka_shlifovalka" (children 1, 2: its sparks)
        // and the dust; over rough track it grinds between the transf of the first and the last of its wagons (wagon_tc) there
        var grinder = root.AddComponent<TrackRoughnessGrinder>();
        grinder.wagon_tc = new[] { tcs[1], tcs[2] };
        grinder.transf = new[] { tcs[1].transform, tcs[2].transform };
        // as if derailed until MainTrain.Start sets them on the track: so the menu's copy of the train (no MainTrain, FreePlay_Menu
        // .set_train_model) switches its grinder off instead of reading a train it has not
        tcs[1].collided = tcs[2].collided = true;
        foreach (var tc in grinder.wagon_tc)
        {
            var b = Child(tc.transform.GetChild(0), "rshp48_telejka_shlifovalka").transform;
            Child(b, "frame");
            Child(b, "sparks_left", typeof(ParticleSystem));
            Child(b, "sparks_right", typeof(ParticleSystem));
            Child(tc.transform.GetChild(0), "Sparkles Dust Particle System", typeof(ParticleSystem));
        }
        // RailDirtCleaner.Awake: its sprays, and the washing box (tag "raildirt"), which RailDirt.OnTriggerStay meets: a collider of
        // the wagon's body, whose velocity (set by MainTrain) is its attachedRigidbody's
        var cleaner = Child(tcs[3].transform, "cleaner").transform;
        foreach (var ps in new[] { "Spray Particle System 1", "Spray Particle System 2", "Foggy Particle System" }) Child(cleaner, ps, typeof(ParticleSystem));
        Child(cleaner, "clean_cube", typeof(BoxCollider)).tag = "raildirt";
        var rdc = cleaner.gameObject.AddComponent<RailDirtCleaner>();
        rdc.mt = mt;
        rdc.tc = tcs[3];
        tcs[4].cargoType = 1;                                          // water for the cleaner (cargoLoaded 1: full)
    }

    /// <summary>Adds to the scene <paramref name="scene"/> (after LevelScene's own objects).</summary>
    public static void Build(string scene)
    {
        // the turntable at the end of the spur off the loop (terrain/level_1_rotation_switch; the path is the level's, so each of
        // its scenes has it): rotation_switch.Start reads the file, its trigger collider (the wagons on it) and its map quad
        var table = new GameObject("turntable");
        table.transform.position = new Vector3(-400, 0, 690);
        table.AddComponent<BoxCollider>().isTrigger = true;
        Child(table.transform, "depo_v2_Quad_minimap", typeof(MeshRenderer));
        table.AddComponent<rotation_switch>();
    }
}
