// What level_1's scenes and prefabs hold for the parts of jobs of issue 14, beside LevelScene (which calls AddPrefabs and Build
// once each): the switch marker that the first wagon runs into (G3). Each object is here because a line of the game looks it up.
using UnityEngine;
using static LevelScene;

public static class LevelParts
{
    /// <summary>Adds to the level's prefabs (after LevelScene's own).</summary>
    public static void AddPrefabs()
    {
        // the interface's switch marker: switch_detect.Start reads arrows/forward and arrows/turn (renderers) and "no_electricity";
        // its OnTriggerEnter with the first wagon moves the marker to the next switch (PathAnalizer.switch_detect_shift)
        var ui = Resources.Load<GameObject>("interface");
        ui.SetActive(false);                                           // a prefab again while it is filled (as LevelScene.Prefab)
        var detect = ui.transform.Find("switch_detect");
        var arrows = detect.GetChild(0);
        Child(arrows, "forward", typeof(MeshRenderer));
        Child(arrows, "turn", typeof(MeshRenderer));
        Child(detect, "no_electricity");
        detect.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        detect.gameObject.AddComponent<switch_detect>();
        Host.AddResource("interface", ui);
    }

    /// <summary>Adds to the scene <paramref name="scene"/> (after LevelScene's own objects).</summary>
    public static void Build(string scene)
    {
    }
}
