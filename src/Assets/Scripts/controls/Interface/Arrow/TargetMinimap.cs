using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps this marker 45 units above the on-screen target arrow's target position.
/// </summary>
public class TargetMinimap : MonoBehaviour
{
    
    // Start is called before the first frame update
    void Start()
    {
        sArrow = GameObject.Find("Image_TARGET_ARROW").GetComponent<Signal_Arrow_on_screen>();
        // Places the marker in Start instead of waiting for the first Update.
        Update();
    }

    Signal_Arrow_on_screen sArrow;
    Vector3 tempPos;

    // Update is called once per frame
    void Update()
    {
        tempPos = sArrow.target_pos;
        tempPos.y += 45;
        gameObject.transform.position = tempPos;

    }
}
