/*
 * Once, at Start, shifts this RectTransform's local position by move[i] for every language[i] that
 * equals the current language; the two arrays are read in parallel.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizeTransform : MonoBehaviour
{
    public string[] language;
    public Vector3[] move;
    void Start()
    {
        for(int i = 0; i< language.Length; i++)
        {
            if (language[i]== LocalDictionary.CurrentLanguage)
            {
                RectTransform rt = GetComponent<RectTransform>();
                rt.localPosition += move[i];
            }
        }

    }
    void Update()
    {
        
    }
}
