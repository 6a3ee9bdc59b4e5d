/*
 * When the ad object flags both a Chinese build and a first start, shows a health notice that
 * stays for four seconds and then fades, plus a terms panel until the player accepts. Ads are
 * initialised once terms count as accepted, either from an earlier run or through AcceptTerms. In
 * every other case the object deactivates itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuChineseStart : MonoBehaviour
{
    string chinese_terms_are_accepted = "terms_are_accepted";
    // Start is called just before any of the Update methods is called the first time.
    void Start()
    {
        if (Advertisment.AD.Is_Chinese && Advertisment.AD.first_start)
        {
            transform.Find("Panel_Chinese_Health").gameObject.SetActive(true);
            StartCoroutine("Animate_Start_Screens");

            // Only the key's presence is checked, so any stored value counts as accepted.
            if (!PlayerPrefs.HasKey(chinese_terms_are_accepted))
            {
                transform.Find("Panel_Chinese_Terms").gameObject.SetActive(true);
            }
            else
            {
                Advertisment.AD.Init_Ads();
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
    public void AcceptTerms()
    {
        PlayerPrefs.SetInt(chinese_terms_are_accepted,1);
        PlayerPrefs.Save();
        Advertisment.AD.Init_Ads();
        // Deactivating this object also stops the fade coroutine and hides the health panel if it
        // is still showing.
        gameObject.SetActive(false);
    }
    IEnumerator Animate_Start_Screens()
    {
        CanvasGroup chineseHealthGroup = transform.Find("Panel_Chinese_Health").GetComponent<CanvasGroup>();

        yield return new WaitForSeconds(4);

        // Alpha drops by 0.5 per second, so a fade from 1 takes about two seconds, and the loop
        // ends just above zero.
        while(chineseHealthGroup.alpha > 0.001f)
        {
            chineseHealthGroup.alpha -= Time.deltaTime*0.5f;
            yield return null;
        }

        transform.Find("Panel_Chinese_Health").gameObject.SetActive(false);
    }
}
