// G1: loading level_1 through the game's own start-up chain reads the path, builds the interface, the train and the ground,
// and unpauses the game.

public class LevelLoadTests : LevelTest
{
    [Fact]
    public void LoadingTheLevelBuildsTheWorldAndUnpauses()
    {
        LoadLevel();

        AssertNoErrors();
        Assert.Equal("mission_1", SceneManager.GetActiveScene().name);
        // level_1's path has 211 points, numbered 0 to 210.
        Assert.Equal(211, PathAnalizer.PA.points.Length);
        Assert.Same(GameObject.Find("Interface Camera").GetComponent<controls>(), Ctrl);
        Assert.Equal(17, Train.cur);
        // The train stands on its start point, not just near it.
        Assert.True(Vector3.Distance(PathAnalizer.PA.points[17], Train.pos) < 0.01f);
        Assert.Equal(20, GameObject.Find("objects").GetComponentsInChildren<TileEnable>(true).Length);
        // Find returns null for an inactive object too, so this holds whether the progress panel
        // is hidden or gone.
        Assert.Null(GameObject.Find("Panel_Progress"));
        // A time scale of 1 means the game is unpaused.
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Ctrl.keyboard_input_enabled);
    }
}
