// The scenes of the build, in Unity's order, and the builders of those the player stand-in can stand for.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Scenes
{
    public const string Boot = "boot";

    public static void Register()
    {
        var names = new List<string> { Boot, "main_menu" };
        string targets = Path.Combine(Host.ResourcesPath, "targets");
        if (Directory.Exists(targets))
            names.AddRange(Directory.GetFiles(targets, "mission_*_targets.*").Select(f => Path.GetFileName(f).Split("_targets")[0]).OrderBy(n => int.Parse(n.Substring(8))));
        var freePlay = Resources.Load<TextAsset>("FreePlay");
        if (freePlay != null)
        {
            names.AddRange(JsonUtility.FromJson<FreePlay_Menu.Levels>(freePlay.text).level.Select(l => l.levelname).Distinct());
            // the trains' models are not part of the project: each is an empty model (no wagons), so that the menu's preview runs
            foreach (var train in JsonUtility.FromJson<FreePlay_Menu.Trains>(freePlay.text).train)
            {
                var model = new GameObject(train.name);
                model.SetActive(false);
                Host.AddResource(train.name, model);
            }
        }
        Host.SetScenes(names.ToArray());
        Host.RegisterScene(Boot, () => new GameObject("start_scene").AddComponent<start_scene>());
        Host.RegisterScene("main_menu", MainMenuScene.Build);
        LevelScene.Register();
    }
}
