// The main menu's jobs, in the scene that the player stand-in builds.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    static void StartMenu()
    {
        Scenes.Register();
        Host.StartScene(Scenes.Boot);
        Frames(30);
    }

    static void Click(string name)
    {
        Object.FindObjectsOfType<Button>().First(b => b.name == name).onClick.Invoke();
        Frames(3);
    }

    [Fact]
    public void SettingsKeepTheSoundVolume()
    {
        StartMenu();
        Click("Button_Settings");
        Object.FindObjectsOfType<Slider>().First(s => s.name == "Slider_FXVolume").value = 0.3f;
        Click("Button_Back_from_Settings");
        Assert.Equal(0.3f, PlayerPrefs.GetFloat("FXVolume"), 3);
    }
}
