// The main menu's jobs (shared/gaps/jobs.md §2, M1-M8), in the scene that the player stand-in builds, clicked as a player clicks them.
// The checks they rest on (§3) are in MenuRuleTests.cs.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// the menu as a player meets it: shared by the job tests and the rule tests
public abstract class MenuTest : GameTest
{
    // boots the build (its missions, and more mission scenes when a test needs a longer career) and runs to the menu
    protected static void StartMenu(params string[] moreMissions)
    {
        // The extra missions are appended after every build-settings scene in index order, so
        // existing scenes keep their indices and the new missions take the next ones.
        Scenes.Register();
        if (moreMissions.Length > 0)
            Host.SetScenes(Enumerable.Range(0, SceneManager.sceneCountInBuildSettings).Select(i => SceneManager.GetSceneByBuildIndex(i).name).Concat(moreMissions).ToArray());
        Host.StartScene(Scenes.Boot);
        Frames(30);
    }

    // a player who has run the game before: MenuPlayerPrefs keeps the progress and points only then
    protected static void Returning(int missionComplete, int points)
    {
        // The same 0.915 appears in the save files that LoadListsTheSavesAndLoadsOne writes, while
        // StartingPoints stores 0.9 to stand for an upgrade.
        PlayerPrefs.SetFloat("Version", 0.915f);
        PlayerPrefs.SetInt("MissionComplete", missionComplete);
        PlayerPrefs.SetInt("Available_Points", points);
    }

    // a click of a shown, enabled button, as the player's
    protected static void Click(string name) => Click(Object.FindObjectsOfType<Button>().First(b => b.name == name));
    /// <summary>
    /// The name overload picks the first Button among active objects, because FindObjectsOfType
    /// skips inactive ones. A hidden button therefore makes First throw instead of being clicked.
    /// Three frames after the invoke let the handlers' follow-up work run before the test checks
    /// anything.
    /// </summary>
    protected static void Click(Button button)
    {
        Assert.True(button.interactable, button.name + " is disabled");
        // onClick.Invoke calls the listeners directly and ignores interactable, which is why the
        // assert above guards it.
        button.onClick.Invoke();
        Frames(3);
    }

    /// <summary>
    /// Escape goes through the input layer rather than a button. The tests use it to step back one
    /// panel, close the login panel, or ask to quit from the top menu.
    /// </summary>
    protected static void Escape()
    {
        Input.Press("Escape");
        Frames(3);
    }

    /// <summary>
    /// GameObject.Find returns only active objects, so Shown is false for inactive ones. Get and
    /// TextOf throw on a missing or inactive object, which fails the test at that call.
    /// </summary>
    protected static bool Shown(string name) => GameObject.Find(name) != null;
    protected static T Get<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();
    protected static string TextOf(string name) => Get<Text>(name).text;
    protected static string Scene => SceneManager.GetActiveScene().name;

    /// <summary>
    /// The name without the .ets extension is what a slot shows in Text_Name and what SlotButton
    /// matches.
    /// </summary>
    protected static void WriteSave(string name, string json) => File.WriteAllText(Path.Combine(Application.persistentDataPath, name + ".ets"), json);

    /// <summary>
    /// This starts the menu itself, so a test writes its saves before calling it, as LoadFromPanel
    /// does.
    /// </summary>
    protected static void OpenLoadPanel()
    {
        StartMenu();
        Click("Button_FreePlay");
        Click("Button_Load_FreePlay");
    }

    // a save file in the player's folder, loaded from the menu's load panel
    protected static void LoadFromPanel(string name, string json)
    {
        WriteSave(name, json);
        OpenLoadPanel();
        Click(SlotButton(name, "Button_Load_File"));
    }

    // the button of the save slot that shows this file name
    protected static Button SlotButton(string file, string button) =>
        Object.FindObjectsOfType<Text>().First(t => t.name == "Text_Name" && t.text == file).transform.parent.Find(button).GetComponent<Button>();
}

public class MenuTests : MenuTest
{
    [Fact]
    public void BootOpensTheMenuAndEscapeWalksBackToQuit()
    {
        // The quit flag is checked between the two presses to prove that the first Escape only
        // leaves free play and that quitting comes from the top menu.
        StartMenu();
        Assert.Equal("main_menu", Scene);
        Click("Button_FreePlay");
        Assert.True(Shown("Panel_FreePlay_Menu"));
        Assert.False(Shown("Panel_Menu"));
        Escape();
        Assert.True(Shown("Panel_Menu"));
        Assert.False(Host.QuitRequested);
        Escape();
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void SettingsAreKeptWhenLeft()
    {
        StartMenu();
        Click("Button_Settings");
        // The controls are set directly, and the checks come after Escape, so they cover storing
        // on leaving. The volume is compared to three decimal places because it is a float.
        Get<Slider>("Slider_FXVolume").value = 0.3f;
        Get<Toggle>("Toggle_Realistic_Mode").isOn = true;
        Escape();   // routed to Button_Back_from_Settings
        Assert.Equal(0.3f, PlayerPrefs.GetFloat("FXVolume"), 3);
        Assert.Equal(1, PlayerPrefs.GetInt("Realistic_Mode"));
        Assert.True(Shown("Panel_Menu"));
    }

    [Fact]
    public void LanguageArrowSwitchesTheTexts()
    {
        // English is pinned so that one arrow step has a known result. The points label read
        // later, in another panel, shows that the texts were reloaded and not only the settings
        // label.
        PlayerPrefs.SetString("Language", "English");
        StartMenu();
        Click("Button_Settings");
        Click("Button_Next_Language");
        Assert.Equal("Русский", TextOf("Text_Language"));
        Assert.Equal("Russian", PlayerPrefs.GetString("Language"));
        Click("Button_Back_from_Settings");
        Click("Button_FreePlay");
        Assert.Equal("Очки:", TextOf("Text_Points"));
    }

    [Fact]
    public void MissionStartKeepsTheChoiceAndLoadsTheMission()
    {
        StartMenu();
        Click("Button_Missions");
        Click("Button_Mission_Easy");
        Click("Button_Weather_Missions");
        Click("Button_Start");
        Assert.Equal("mission_1", Scene);   // Main_menu asks for "Mission_1"
        Assert.Equal(0, PlayerPrefs.GetInt("Mission_Difficulty"));
        Assert.Equal(1, PlayerPrefs.GetInt("Missions_Sediment"));
    }

    [Fact]
    public void FreePlayStartHandsTheChoiceToTheLevel()
    {
        StartMenu();
        Click("Button_FreePlay");
        // The task index goes from 1 to 0 with this click. It is stored as Freeplay_Task 0, and
        // the link gets task_passenger_1. Winter reaches the link as season 2.
        Click("Button_Prev_Task");   // a fresh install starts on the second task (MenuPlayerPrefs.task_value = 1)
        Click("Button_Season_Winter");
        Click("Button_Options_FreePlay");
        // The stored Wagon_Limit is the dropdown index itself, 2 here.
        Get<Dropdown>("Dropdown_Wagon_Max").value = 2;
        Click("Button_Close_Options");
        Click("Button_Start_FreePlay");
        Assert.Equal("fp_level_1", Scene);
        var link = Object.FindObjectOfType<Freeplay_link>();
        Assert.Equal(("task_passenger_1", "train_electric", 2), (link.task, link.train, link.season));
        Assert.Equal(0, PlayerPrefs.GetInt("Freeplay_Task"));
        Assert.Equal(2, PlayerPrefs.GetInt("Wagon_Limit"));
    }

    [Fact]
    public void PointsUnlockAColour()
    {
        // Exactly the 3000-point price is held, so buying leaves 0, which is shown padded as
        // "00000".
        Returning(0, 3000);
        StartMenu();
        Click("Button_FreePlay");
        Click("Button_Color_2");
        Assert.False(Get<Button>("Button_Start_FreePlay").interactable);
        Assert.Equal("Unlock for 3000 points", TextOf("Text_Unlock_by_Points"));
        Click("Button_Buy_Train");
        Click("Button_1");   // "OK" of the unlock dialog
        Assert.Equal(1, PlayerPrefs.GetInt("train_electric_2"));
        Assert.Equal(0, PlayerPrefs.GetInt("Available_Points"));
        Assert.Equal("00000", TextOf("Text_Points_Value"));
        Assert.True(Get<Button>("Button_Start_FreePlay").interactable);
    }

    [Fact]
    public void LoadListsTheSavesAndLoadsOne()
    {
        // Both files have the same content, so the second row's name is read from the panel before
        // its click, instead of assuming an order. For the same reason the name list is sorted
        // before it is compared.
        foreach (var name in new[] { "my_game", "other_game" })
            WriteSave(name, "{\"version\":0.915,\"level\":\"fp_level_1\",\"task\":\"task_passenger_2\",\"train\":\"train_diesel\",\"season\":2,\"Max_wagon_count\":100}");
        OpenLoadPanel();
        var rows = GameObject.Find("Content").transform;   // LoadPanel.GenerateFileSlots: a row each, the second "File_1"
        Assert.Equal(new[] { "my_game", "other_game" }, rows.GetComponentsInChildren<Text>().Where(t => t.name == "Text_Name").Select(t => t.text).OrderBy(n => n));
        string second = rows.Find("File_1/Text_Name").GetComponent<Text>().text;
        Click(rows.Find("File_1/Button_Load_File").GetComponent<Button>());
        Assert.Equal("fp_level_1", Scene);
        var link = Object.FindObjectOfType<Freeplay_link>();
        Assert.Equal((second + ".ets", "train_diesel", 2), (link.loadFromFile, link.train, link.season));
        Assert.True(DataPersistenceManager.DPM.CheckIfLoadedFromFile());
    }

    [Fact]
    public void LinksOpenTheBrowserAndTheAccountStaysSignedOut()
    {
        StartMenu();
        // URL openings are seen in console output. The writer is restored in finally, so a failing
        // click cannot leave Console redirected for later tests.
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            Click("Button_Soc_Discord");
            Click("Button_Settings");
            Click("Button_Privacy_Settings");
        }
        finally { Console.SetOut(console); }
        Assert.Contains("OpenURL: https://discord.gg/sampleinvite", output.ToString());
        Assert.Contains("OpenURL: http://policy-host.example/privacy_policy.html", output.ToString());
        // The button is found directly so its label can be read before the click. Escape then
        // closes only the login panel and leaves Settings shown.
        var login = Object.FindObjectsOfType<Button>().First(b => b.name == "Button_Login_Logout");
        Assert.Equal("Log in / Sign up", login.GetComponentInChildren<Text>().text);
        Click(login);
        Assert.True(Shown("Panel_Login_Register"));
        Escape();
        Assert.False(Shown("Panel_Login_Register"));
        Assert.True(Shown("Panel_Settings_Menu"));
    }
}
