/*
 * Drives a settings menu. On Awake it loads a language list from a JSON text resource, copies
 * stored values from the MenuPlayerPrefs component on the Canvas into sliders and toggles, and
 * selects the list entry whose code equals LocalDictionary.CurrentLanguage. prev_language and
 * next_language move an index through that list, show or hide the arrow buttons at the ends,
 * update the label and pass the chosen code to LocalizeMain. The login button caption is checked
 * every frame but only rewritten when the login state or the current language differs from the
 * last values written.
 */
using UnityEngine;
using UnityEngine.UI;

public class Settings_Menu : MonoBehaviour
{
    /// <summary>
    /// Serializable so JsonUtility can fill it; language is the code handed to LocalizeMain and
    /// compared with LocalDictionary.CurrentLanguage, language_name is the text shown in the label.
    /// </summary>
    [System.Serializable]
    public class Language
    {
        public string language;
        public string language_name;
    }

    /// <summary>
    /// JsonUtility.FromJson cannot read a top-level array, so the JSON must be an object whose
    /// "language" array maps to this field.
    /// </summary>
    [System.Serializable]
    public class Languages
    {
        public Language[] language;
    }

    public Languages languages;
    /// <summary>
    /// Index into languages.language; it stays 0 when Awake finds no matching code.
    /// </summary>
    private int cur_language;
    /// <summary>
    /// lastLogedin and languageLast record the state the button caption was last written for, so
    /// unchanged frames skip the write.
    /// </summary>
    private bool lastLogedin;
    private string languageLast = "";

    /// <summary>
    /// Steps back one entry, never below 0. Arriving at 0 hides Prev; arriving at Length-2 means
    /// the last entry was just left, so Next is shown again. With 3 languages at index 2, one call
    /// gives 1, which equals Length-2, and Next reappears. At index 0 the index stays 0 and the
    /// label and language are simply set again.
    /// </summary>
    public void prev_language()
    {
        if (cur_language > 0)
        {
            cur_language--;
        }
        if (cur_language == 0)
        {
            gameObject.transform.Find("Button_Prev_Language").gameObject.SetActive(false);
        }
        if(cur_language == languages.language.Length-2)
        {
            gameObject.transform.Find("Button_Next_Language").gameObject.SetActive(true);
        }

        GameObject.Find("Text_Language").GetComponent<Text>().text = languages.language[cur_language].language_name;
        GameObject.Find("Canvas").GetComponent<LocalizeMain>().SetCurrentLanguage(languages.language[cur_language].language);
    }

    /// <summary>
    /// Mirror of prev_language: the index stops at Length-1, which hides Next, and arriving at 1
    /// means index 0 was just left, so Prev is shown again.
    /// </summary>
    public void next_language()
    {
        if (cur_language < languages.language.Length - 1)
        {
            cur_language++;
        }
        if (cur_language == languages.language.Length - 1)
        {
            gameObject.transform.Find("Button_Next_Language").gameObject.SetActive(false);
        }
        if(cur_language == 1)
        {
            gameObject.transform.Find("Button_Prev_Language").gameObject.SetActive(true);
        }

        GameObject.Find("Text_Language").GetComponent<Text>().text = languages.language[cur_language].language_name;
        GameObject.Find("Canvas").GetComponent<LocalizeMain>().SetCurrentLanguage(languages.language[cur_language].language);
    }

    private void Awake()
    {
        // A missing asset leaves targetFile null and the next line throws.
        TextAsset targetFile = (TextAsset)Resources.Load("Languages");
        string JSONString = targetFile.text;
        languages = JsonUtility.FromJson<Languages>(JSONString);

        // Each control is looked up by its exact GameObject name, and GameObject.Find only returns
        // active objects, so these controls must be active when Awake runs.
        GameObject.Find("Slider_Antialiasing").GetComponent<Slider>().value = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().antialiasing_value;
        GameObject.Find("Slider_ShadowQuality").GetComponent<Slider>().value = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().shadowquality_value;
        GameObject.Find("Slider_FXVolume").GetComponent<Slider>().value = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().fxvolume_value;
        GameObject.Find("Slider_MusicVolume").GetComponent<Slider>().value = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().musicvolume_value;


        // Convert.ToBoolean turns each stored value into the toggle state; for numeric values 0 is
        // off and anything else is on.
        GameObject.Find("Toggle_Realistic_Mode").GetComponent<Toggle>().isOn = System.Convert.ToBoolean(GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().realistic_mode_value);
        GameObject.Find("Toggle_TerrainShader").GetComponent<Toggle>().isOn = System.Convert.ToBoolean(GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().simple_terrain_shader_value);
        GameObject.Find("Toggle_PostProcess").GetComponent<Toggle>().isOn = System.Convert.ToBoolean(GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().use_postprocess_value);
        GameObject.Find("Toggle_ColorMultiplier").GetComponent<Toggle>().isOn = System.Convert.ToBoolean(GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().use_different_wagon_color_multiplier_value);
        GameObject.Find("Toggle_ZDepthQuality").GetComponent<Toggle>().isOn = System.Convert.ToBoolean(GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().z_depth_quality_value);

        // Linear search; the first matching code wins. If none matches, the label keeps its scene
        // text and both buttons keep their scene state.
        for (int i = 0; i < languages.language.Length; i++)
        {
            if(languages.language[i].language == LocalDictionary.CurrentLanguage)
            {
                GameObject.Find("Text_Language").GetComponent<Text>().text = languages.language[i].language_name;
                cur_language = i;

                // Hides any arrow that would step past an end; with a one-entry list both arrows
                // are hidden.
                if(i == 0)
                {
                    GameObject.Find("Button_Prev_Language").SetActive(false);
                }
                if(i == languages.language.Length - 1)
                {
                    GameObject.Find("Button_Next_Language").SetActive(false);
                }

                break;
            }
        }
    }

    /// <summary>
    /// The language comparison makes the caption get re-translated after a language switch even
    /// when the login state did not change.
    /// </summary>
    private void SetLoginLogoutButtonText()
    {
        if (lastLogedin != WebSyncManager.WSM.logedin || LocalDictionary.CurrentLanguage != languageLast)
        {
            lastLogedin = WebSyncManager.WSM.logedin;
            languageLast = LocalDictionary.CurrentLanguage;
            if (lastLogedin) GameObject.Find("Button_Login_Logout").GetComponentInChildren<Text>().text = LocalDictionary.dictionary["logout_change_pass"];
            else GameObject.Find("Button_Login_Logout").GetComponentInChildren<Text>().text = LocalDictionary.dictionary["login_reg"];
        }
    }

    private void OnEnable()
    {
        // Update does not run while the menu is disabled, so the stored state may be stale;
        // inverting lastLogedin forces the next call to rewrite the caption.
        if (lastLogedin == WebSyncManager.WSM.logedin) lastLogedin = !lastLogedin;
        SetLoginLogoutButtonText();
    }

    private void Update()
    {
        SetLoginLogoutButtonText();
    }
}
