// Stand-in for the account sign-in and save sync service (its server cannot be had here).
// It answers: no connection, not signed in; nothing is sent or received, and it never signs in or makes the player Pro by itself.
// SetToPro is reached only through the game's own check in Advertisment.Start (saved e-mail and a sync date under 8 days old).
using UnityEngine;

/// <summary>
/// Always reports no connection, and opening or saving does nothing.
/// </summary>
public class WebSyncManager : MonoBehaviour
{
    public static WebSyncManager WSM;

    public bool logedin = false;

    private void Awake()
    {
        // Keeps the first instance; a later one destroys only its own component.
        if (WSM != null && WSM != this)
        {
            Destroy(this);
            return;
        }
        WSM = this;
    }

    private void OnDestroy()
    {
        if (WSM == this) WSM = null;
    }

    public bool GetConnectionStatus()
    {
        return false;
    }

    //the sign-in window shows as the scene has it; without a connection there is no account to show
    public void OnWindowOpen()
    {
    }

    //not signed in: there is nothing to send
    public void SaveToServerRun()
    {
    }

    /// <summary>
    /// Turns on Pro for the ad manager and, when present, the menu.
    /// </summary>
    public void SetToPro()
    {
        Advertisment.AD.Is_Pro = true;
        // The menu canvas may be absent, so MenuPlayerPrefs is updated only when both exist.
        if (GameObject.Find("Canvas") && GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>())
        {
            GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().SetToPro();
        }
    }

    public void Escape()
    {
        GameObject.Find("Canvas").transform.Find("Panel_Login_Register").gameObject.SetActive(false);
    }
}
