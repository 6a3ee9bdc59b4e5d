using UnityEngine;

/// <summary>
/// Holds only a scene name, set per instance in the Inspector.
/// </summary>
public class return_in_menu : MonoBehaviour {

    //Main menu scene name
    public string scene_name;
}
