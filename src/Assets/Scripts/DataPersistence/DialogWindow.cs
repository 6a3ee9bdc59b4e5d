/*
 * Enables or disables ad buttons in a dialog while the game is paused.
 */
using static Advertisment;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DialogWindow : MonoBehaviour
{
    Text dialog_btn1_text;
    Text dialog_btn2_text;

    Button dialog_btn1;
    Button dialog_btn2;

    void Awake()
    {
        dialog_btn1 = transform.GetChild(0).Find("Button_1").GetComponent<Button>();
        dialog_btn2 = transform.GetChild(0).Find("Button_2").GetComponent<Button>();

        dialog_btn1_text = dialog_btn1.transform.Find("Text_btn1").GetComponent<Text>();
        dialog_btn2_text = dialog_btn2.transform.Find("Text_btn2").GetComponent<Text>();
    }

    /// <summary>
    /// Only while Time.timeScale is 0, each button whose label matches the localized "ad" text
    /// becomes interactable only while AD.RewardedAdIsLoaded() returns true. Other labels, and any
    /// frame when time runs, leave the buttons as they are.
    /// </summary>
    void Update()
    {
        if (Time.timeScale == 0)
        {
            if(dialog_btn1_text.text == LocalDictionary.dictionary["ad"])
            {
                if (AD.RewardedAdIsLoaded()) {dialog_btn1.interactable = true;}
                else {dialog_btn1.interactable = false;}
            }

            if (dialog_btn2_text.text == LocalDictionary.dictionary["ad"])
            {
                if (AD.RewardedAdIsLoaded()) { dialog_btn2.interactable = true; }
                else { dialog_btn2.interactable = false; }
            }
        }     
    }
}
