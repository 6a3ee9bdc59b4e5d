/*
 * Keeps the CanvasScaler on the object named Canvas matched to height on screens wider than about
 * 16:9 and matched to width on narrower ones. Start sets the value once, and Update sets it again
 * on any frame where the main camera's aspect differs from the one last recorded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Main_menu_scaler : MonoBehaviour
{
    float last_aspect;
    float matchWidthOrHeight;
    IEnumerator AnimateMatchWidthOrHeight()//Animate matchWidthOrHeight to new value.
    {
        for (float anim = 0; anim < 1; anim += Time.deltaTime)//Animate matchWidthOrHeight to new value.
        {
            GameObject.Find("Canvas").GetComponent<CanvasScaler>().matchWidthOrHeight = Mathf.SmoothStep(0.5f, matchWidthOrHeight, anim);
            yield return null;
        }
        GameObject.Find("Canvas").GetComponent<CanvasScaler>().matchWidthOrHeight = matchWidthOrHeight;//Force setting matchWidthOrHeight to new value.
    }
    void Start()
    {
        // 1.78 sits just above 16/9 (about 1.777), so a 1920x1080 screen keeps width matching (0),
        // while a 2340x1080 screen (aspect 2.17) switches to height matching (1).
        if (Camera.main.aspect > 1.78f)
        {
            GameObject.Find("Canvas").GetComponent<CanvasScaler>().matchWidthOrHeight = 1.0f;
        }
        else
        {
            GameObject.Find("Canvas").GetComponent<CanvasScaler>().matchWidthOrHeight = 0;
        }
        last_aspect = Camera.main.aspect;
    }

    // Update is called once per frame
    void Update()
    {
        // Comparing against last_aspect limits the Find and GetComponent lookups to frames where
        // the aspect actually changed, such as after a resize or rotation.
        if (last_aspect != Camera.main.aspect)
        {
            if (Camera.main.aspect > 1.78f)
            {
                GameObject.Find("Canvas").GetComponent<CanvasScaler>().matchWidthOrHeight = 1.0f;
            }
            else
            {
                GameObject.Find("Canvas").GetComponent<CanvasScaler>().matchWidthOrHeight = 0;
            }
            last_aspect = Camera.main.aspect;
        }
    }
}
