// Stand-in of the Unity player: sets the player's paths, lists the scenes of the build, builds each scene it can stand for
// (the scene files are not part of the project), runs the frame loop and takes a person's commands from standard input.
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    static int Main(string[] args)
    {
        string root = FindProjectRoot();
        string data = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".trainsim");
        Host.Configure(data, Path.Combine(root, "src/Assets/Resources"), Path.Combine(root, "src/Assets/StreamingAssets"));
        Scenes.Register();
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
        {
            Debug.unityLogger.logEnabled = true;   // MenuPlayerPrefs.Awake switched it off; the Start calls of this frame are shown
            Console.WriteLine("Scene loaded: " + scene.name);
        };
        Console.WriteLine("Player: data in " + Application.persistentDataPath);
        Host.StartScene(Scenes.Boot);
        RunFrames(60);
        string line;
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0) continue;
            try { if (!Command(line.Trim())) break; }
            catch (Exception e) { Console.WriteLine("error: " + e.Message); }
        }
        PlayerPrefs.Save();
        return 0;
    }

    static void RunFrames(int n, Action physicsStep = null)
    {
        for (int i = 0; i < n && !Host.QuitRequested; i++)
        {
            Debug.unityLogger.logEnabled = true;   // the game switches its log off at start (jobs.md 1b)
            Host.RunFrame(physicsStep);
        }
    }

    // an active control by name, or by a path that ends in it (File_1/Button_Load_File): its parents' names tell rows apart
    static T Active<T>(string name) where T : Component =>
        UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => EndsIn(c.transform, name)) ?? throw new Exception("no active " + typeof(T).Name + " " + name);

    static bool EndsIn(Transform t, string path)
    {
        foreach (var part in path.Split('/').Reverse())
        {
            if (t == null || t.gameObject.name != part) return false;
            t = t.parent;
        }
        return true;
    }

    // an active object by name or path (train/wagon_0), as GameObject.Find takes it
    static GameObject Find(string name) => GameObject.Find(name) ?? throw new Exception("no active object " + name);
    static float Number(string text) => float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);

    static bool Command(string line)
    {
        var parts = line.Split(' ', 3);
        string name = parts.Length > 1 ? parts[1] : "";
        string rest = parts.Length > 2 ? parts[2] : "";
        switch (parts[0])
        {
            case "click": Active<Button>(name).onClick.Invoke(); break;
            case "toggle": var t = Active<Toggle>(name); t.isOn = !t.isOn; break;
            case "slider": Active<Slider>(name).value = Number(rest); break;
            case "type": Active<InputField>(name).text = rest; break;
            case "choose": Active<Dropdown>(name).value = int.Parse(rest); break;   // a pick from the list fires onValueChanged
            case "scroll": Input.mouseScrollDelta = new Vector2(0f, Number(name)); break;   // the wheel, for one frame
            case "drag":
                var by = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                Host.Drag(Find(name), new Vector2(Number(by[0]), Number(by[1])), by.Length > 2 ? int.Parse(by[2]) : 10, by.Length > 3 ? int.Parse(by[3]) : 0);
                break;
            case "key": Input.Press(name); break;
            case "axis": Input.SetAxis(name, Number(rest)); break;
            case "tap":
                var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
                int hold = words.Count > 0 && int.TryParse(words[^1], out int n) ? n : 1;
                if (words.Count > 0 && int.TryParse(words[^1], out _)) words.RemoveAt(words.Count - 1);
                Host.Tap(hold, new[] { name }.Concat(words).Select(Find).ToArray());
                break;
            case "touch":
                var pair = rest.Split(' ');
                Host.Touch(Find(name), Find(pair[0]), pair.Length > 1 ? Number(pair[1]) : 50f);
                break;
            case "stay":                                                // in each physics step of FRAMES frames, as the physics engine sends it
                var met = rest.Split(' ');
                var (a, b) = (Find(name), Find(met[0]));
                RunFrames(met.Length > 1 ? int.Parse(met[1]) : 1, () => Host.Stay(a, b));
                return true;
            case "enter": case "exit":
                Host.Trigger("OnTrigger" + char.ToUpper(parts[0][0]) + parts[0].Substring(1), Find(name), Find(rest));
                break;
            case "frames": RunFrames(int.Parse(name)); return true;
            case "show":
                var g = Find(line.Substring(5));                        // a name may hold spaces here
                Console.WriteLine(g.name + " at " + g.transform.position + " turned " + g.transform.eulerAngles);
                foreach (var text in g.GetComponentsInChildren<Text>()) Console.WriteLine(text.gameObject.name + ": " + text.text);
                foreach (var text in g.GetComponentsInChildren<TMPro.TMP_Text>()) Console.WriteLine(text.gameObject.name + ": " + text.text);
                foreach (var slider in g.GetComponentsInChildren<Slider>()) Console.WriteLine(slider.gameObject.name + ": " + slider.value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                foreach (var toggle in g.GetComponentsInChildren<Toggle>()) Console.WriteLine(toggle.gameObject.name + ": " + (toggle.isOn ? "on" : "off"));
                foreach (var cam in g.GetComponentsInChildren<Camera>()) Console.WriteLine(cam.gameObject.name + ": field of view " + cam.fieldOfView.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", size " + cam.orthographicSize.ToString(System.Globalization.CultureInfo.InvariantCulture));
                foreach (var list in g.GetComponentsInChildren<Dropdown>()) Console.WriteLine(list.gameObject.name + ": " + list.value + " " + list.options[list.value].text);
                var block = new MaterialPropertyBlock();                 // what a job shows in colour or picture: the lamps, the icons
                foreach (var r in g.GetComponentsInChildren<Renderer>())
                {
                    r.GetPropertyBlock(block);
                    foreach (var colour in new[] { "_Color", "_TintColor" })
                        if (block.HasColor(colour)) Console.WriteLine(r.gameObject.name + ": " + colour + " " + block.GetColor(colour));
                }
                foreach (var image in g.GetComponentsInChildren<Image>())
                    if (image.sprite != null) Console.WriteLine(image.gameObject.name + ": sprite " + image.sprite.name);
                return true;
            case "quit": return false;
            default:
                Console.WriteLine("commands: click NAME, toggle NAME, slider NAME VALUE, type NAME TEXT, choose NAME INDEX, key NAME, axis NAME VALUE, " +
                    "tap NAME [BEHIND] [FRAMES], scroll VALUE, drag NAME DX DY [FRAMES] [BUTTON], touch A B [IMPULSE], enter A B, stay A B [FRAMES], exit A B, frames N, show NAME, quit");
                return true;
        }
        RunFrames(5);
        return true;
    }

    // the project's folder, as it was built
    static string FindProjectRoot([CallerFilePath] string file = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "../.."));
}
