/*
 * Clears the screen to black every frame and loads the "main_menu" scene on the twentieth Update.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class start_scene : MonoBehaviour
{
    int count = 0;

    void load()
    {
        SceneManager.LoadScene("main_menu");
    }

    // Update is called once per frame
    void Update()
    {
        GL.Clear(false, true, Color.black);
        count++;
        if (count == 20) load();
    }
}
