// The progress, purchase and save checks that the menu's jobs rest on (shared/gaps/jobs.md §3): they stay closed
// without the missions, points or purchases they ask for.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class MenuRuleTests : MenuTest
{
    /// <summary>
    /// Returning seeds the progress before the menu starts. The start button follows only the train
    /// lock: with one mission done the map opens, but the diesel and the start stay locked.
    /// </summary>
    [Theory]
    [InlineData(0)]   // map 2 (needs 1 mission) and the diesel (needs 2) locked
    [InlineData(1)]   // map open, diesel locked
    [InlineData(2)]   // both open
    public void MapsAndTrainsStayLockedUntilTheirMission(int missionComplete)
    {
        // Returning also stores the current version, so the seeded mission count is kept instead
        // of being treated as a fresh install.
        Returning(missionComplete, 0);
        StartMenu();
        Click("Button_FreePlay");
        Click("Button_Next_FreePlay");
        Assert.Equal(missionComplete < 1, Get<Image>("Image_Map_FreePlay_Lock").enabled);
        Click("Button_Next_Train");
        Assert.Equal(missionComplete < 2, Get<Image>("Image_Train_FreePlay_Lock").enabled);
        Assert.Equal(missionComplete >= 2, Get<Button>("Button_Start_FreePlay").interactable);
    }

    [Fact]
    public void MissionListGoesOnlyOneBeyondTheLastCompleted()
    {
        // mission_2 and mission_3 are both in the build, yet with one mission done a single Next
        // reaches number 2 and then the Next button is gone.
        Returning(1, 0);
        StartMenu("mission_2", "mission_3");
        Click("Button_Missions");
        Click("Button_Next");
        Assert.Equal("2", TextOf("Text_Mission_Number"));
        Assert.False(Shown("Button_Next"));
    }

    [Fact]
    public void ColourUnlockIsRefusedWithoutEnoughPoints()
    {
        // 2999 is one short of the 3000 that PointsUnlockAColour spends on the same colour, which
        // makes this the boundary case.
        Returning(0, 2999);
        StartMenu();
        Click("Button_FreePlay");
        Click("Button_Color_2");
        Click("Button_Buy_Train");
        Assert.True(Shown("Panel_Dialog_Single_Button"));
        Assert.Equal("Not enough points.", TextOf("Text_Message"));
        Click("Button_1");
        Assert.False(PlayerPrefs.HasKey("train_electric_2"));
        Assert.Equal(2999, PlayerPrefs.GetInt("Available_Points"));
        Assert.False(Get<Button>("Button_Start_FreePlay").interactable);
    }

    [Fact]
    public void RewardedAdStandInGrantsNothing()
    {
        // There is no Returning call, so progress starts empty. The reward then gets 100 frames to
        // arrive, and both the stored count and the shown number must still be at their starting
        // values.
        StartMenu();
        Click("Button_Missions");
        Click("Button_Skip");
        Advertisment.AD.ShowRewardedAd();
        Frames(100);
        Assert.Equal(0, PlayerPrefs.GetInt("MissionComplete"));
        Assert.Equal("1", TextOf("Text_Mission_Number"));
    }

    [Theory]
    [InlineData(false, "00000")]   // fresh install
    [InlineData(true, "05000")]    // upgrade from a version that had no points
    public void StartingPoints(bool upgrading, string shown)
    {
        // 0.9 is below the 0.915 that Returning stores for a current player. The fresh case has no
        // Version key at all. The points text is padded to five digits, so 5000 shows as "05000".
        if (upgrading) PlayerPrefs.SetFloat("Version", 0.9f);
        StartMenu();
        Click("Button_FreePlay");
        Assert.Equal(shown, TextOf("Text_Points_Value"));
    }

    [Theory]
    [InlineData(null, 0)]        // no account
    [InlineData("a@b.c", 10)]    // last sync too old (Advertisment.Start asks for one within 8 days)
    public void NoProWithoutARecentAccountSync(string email, int syncDaysAgo)
    {
        // A null email stores nothing, which covers the no-account case. Otherwise the sync date
        // is written in the default DateTime string format, set back by syncDaysAgo.
        if (email != null)
        {
            PlayerPrefs.SetString("EMail", email);
            PlayerPrefs.SetString("SyncDate", DateTime.Now.AddDays(-syncDaysAgo).ToString());
        }
        StartMenu();
        Assert.False(TextOf("Text_version").EndsWith("_Pro"));
        Click("Button_FreePlay");
        Click("Button_Color_2");
        Assert.False(Get<Button>("Button_Start_FreePlay").interactable);
        Assert.False(IAPManager.IAPM.CheckIsInPurchases("train_electric_p1"));
    }

    [Fact]
    public void CorruptSaveShowsTheErrorAndStaysInTheMenu()
    {
        // The content is not JSON, so the load must fail. The checks then show the menu kept its
        // scene, its back button and an unset loaded-from-file flag.
        LoadFromPanel("broken", "not a save");
        Assert.Equal("main_menu", Scene);
        Assert.StartsWith("Could not load the saved game.", TextOf("Text_Message"));
        Assert.True(Get<Button>("Button_Back_from_Load").interactable);
        Assert.False(DataPersistenceManager.DPM.CheckIfLoadedFromFile());
    }

    [Fact]
    public void DeleteAsksFirstAndRemovesTheSave()
    {
        // Two saves let the last check prove that only the chosen row disappears, not the whole
        // list.
        WriteSave("a", "{}");
        WriteSave("b", "{}");
        OpenLoadPanel();
        Click(SlotButton("a", "Button_Delete_File"));
        Assert.Equal("Delete this saved game?", TextOf("Text_Message"));
        Escape();   // the dialog's cancel
        Assert.True(File.Exists(Path.Combine(DataPath, "a.ets")));
        Click(SlotButton("a", "Button_Delete_File"));
        Click("Button_1");   // OK
        Assert.False(File.Exists(Path.Combine(DataPath, "a.ets")));
        // Text_Name labels are gathered across the whole scene, so no other active object may
        // carry that name either.
        Assert.Equal(new[] { "b" }, Object.FindObjectsOfType<Text>().Where(t => t.name == "Text_Name").Select(t => t.text));
    }
}
