/*
 * Loads a scene additively in a coroutine and updates the Slider_Progress slider from the
 * AsyncOperation each frame until loading finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class LoadSceneWithProgress : MonoBehaviour {
    
    public Slider slider;
    private StreamReader reader;
    
    public float progress;

    private GameObject mainparent;

    public void LoadScene(string scenename)
    {
        StartCoroutine(LoadSceneCoroutine(scenename));
    }
    
    IEnumerator LoadSceneCoroutine(string scenename)
    {


        slider = GameObject.Find("Slider_Progress").GetComponent<Slider>();
       
        slider.value = 0;
        
        AsyncOperation operation = SceneManager.LoadSceneAsync(scenename, LoadSceneMode.Additive);

        while (!operation.isDone)
        {
           
            // Loading progress stops at 0.9 before the scene activates, so dividing by 0.9 maps
            // that to a full bar; for example, 0.45 shows as 0.5.
            slider.value = operation.progress / 0.9f;

                yield return null;
           
        }
    }
}
