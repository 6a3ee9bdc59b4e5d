// G21 Save the game (free play): Panel_Save with a typed name -> DataPersistenceManager.CheckIfFileExistAndSave -> <name>.ets;
// then the rules it rests on: the Vector3/Quaternion converters, the overwrite prompt, the empty name, a save that cannot be written.
// (A corrupt or missing save on loading is the menu's: MenuRuleTests.CorruptSaveShowsTheErrorAndStaysInTheMenu.)
using System.IO;

public class SaveTests : TrafficTest
{
    /// <summary>
    /// Null when no dialog is shown, so Assert.Null(Dialog) means no message is open.
    /// </summary>
    static string Dialog => GameObject.Find("Panel_Dialog") ? TextOf("Text_Message") : null;
    /// <summary>
    /// This member hides System.IO.File, hence the full name wherever the class is meant.
    /// </summary>
    string File(string name) => Path.Combine(DataPath, name + ".ets");

    [Fact]
    public void SavingWritesTheNamedFileAndLoadingPutsTheTrainBack()
    {
        LoadLevel("fp_level_1");
        Drive(1f, 300);
        Stop();
        var (pos, cur) = (Train.pos, Train.cur);
        Assert.Equal(0f, Train.speed);
        // Off the start point 17, so a load that only restarts the level would fail.
        Assert.NotEqual(17, cur);

        SaveAs("trip");
        Assert.True(System.IO.File.Exists(File("trip")));
        Assert.Null(GameObject.Find("Panel_Save"));                // closed after saving
        Assert.Null(Dialog);

        LoadSave("trip");
        Assert.Equal("fp_level_1", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(cur, Train.cur);
        // The train is compared within a tolerance. The wreck below is compared exactly.
        Assert.True(Near(pos, Train.pos));
        AssertNoErrors();
    }

    // a wreck lies where the physics step left it: its position and rotation (Vector3Converter, QuaternionConverter) come back exactly
    [Fact]
    public void AWreckComesBackWhereItLay()
    {
        LoadLevel("fp_level_2", 100);
        Hit(Free(), 0, 10f, 5000f);                                // the diesel ahead                                // far above TrainCollisionMain's hi_imp: the wagon crashes
        Assert.True(Free().wagon_collided[0]);
        var wreck = Free().wagon[0].transform;                     // the stand-in runs no physics: the test lays the wreck down
        // Quarter values are exact in float, so a text round trip gives them back unchanged.
        wreck.position = new Vector3(-251.25f, -1.5f, 3.75f);
        wreck.rotation = Quaternion.Euler(12.5f, 80f, 91f);
        var (pos, rot) = (wreck.position, wreck.rotation);

        SaveAs("wreck");
        LoadSave("wreck");

        Assert.True(Free().wagon_collided[0]);
        Assert.Equal(pos, Free().wagon[0].transform.position);
        Assert.Equal(rot, Free().wagon[0].transform.rotation);
        AssertNoErrors();
    }

    [Fact]
    public void AnExistingNameAsksBeforeOverwriting()
    {
        LoadLevel("fp_level_1");
        SaveAs("slot");
        var first = System.IO.File.ReadAllText(File("slot"));
        Press("Pause");
        Drive(1f, 300);
        Stop();

        SaveAs("slot");
        Assert.Equal(LocalDictionary.dictionary["saveOwerwrite"], Dialog);
        // The prompt comes before any write: the file is unchanged until OK.
        Assert.Equal(first, System.IO.File.ReadAllText(File("slot")));
        Click("Button_1");                                         // okay
        // Eight frames let the overwrite finish and the dialog close.
        Frames(8);
        Assert.Null(Dialog);
        Assert.NotEqual(first, System.IO.File.ReadAllText(File("slot")));
        AssertNoErrors();
    }

    [Fact]
    public void AnEmptyNameIsRefused()
    {
        LoadLevel("fp_level_1");
        SaveAs("");
        Assert.Equal(LocalDictionary.dictionary["savehelp"], Dialog);
        // Not even a file with an empty name is written.
        Assert.Empty(Directory.GetFiles(DataPath, "*.ets"));
        Assert.NotNull(GameObject.Find("Panel_Save"));
        AssertNoErrors();
    }

    [Fact]
    public void ASaveThatCannotBeWrittenShowsTheErrorAndKeepsThePanel()
    {
        LoadLevel("fp_level_1");
        Directory.CreateDirectory(File("locked"));                 // "locked.ets" is taken by a folder: File.Exists says no, FileStream fails
        SaveAs("locked");
        Assert.StartsWith(LocalDictionary.dictionary["saveError"] + "\n", Dialog);
        Assert.NotNull(GameObject.Find("Panel_Save"));
        // The panel's buttons stay usable, so the player can try another name.
        Assert.True(GameObject.Find("File_Edit_Button_1").GetComponent<Button>().interactable);
        AssertNoErrors();
    }
}
