/*
 * Chooses the interface language and keeps localized UI in step with it. Awake uses the language
 * saved under the PlayerPrefs key "Language", or else the system language, and assigns it to
 * LocalDictionary, which loads the strings. SetCurrentLanguage reloads and saves only when the
 * language actually changes, but it always refreshes every active LocalizeText and LocalizeImage.
 */
using UnityEngine;

public class LocalizeMain : MonoBehaviour
{
    string language = "Language";
    string set_language = "";
    private void Awake()
    {

        if (PlayerPrefs.HasKey(language))
        {
            set_language = PlayerPrefs.GetString(language);
        }
        if (set_language == "")
        {
            // The detected language is only used here and is not written to PlayerPrefs, so
            // detection repeats on every Awake until SaveLanguage runs.
            set_language = Application.systemLanguage.ToString();
            if (Application.systemLanguage == SystemLanguage.Belarusian)
            {
                set_language = SystemLanguage.Russian.ToString();
            }
            if (Application.systemLanguage == SystemLanguage.ChineseSimplified)
            {
                set_language = SystemLanguage.Chinese.ToString();
            }
            if (Application.systemLanguage == SystemLanguage.ChineseTraditional)
            {
                set_language = SystemLanguage.Chinese.ToString();
            }
        }
        LocalDictionary.CurrentLanguage = set_language;
    }
    public bool IsChineseOrJapaneseOrKorean()
    {
        if (LocalDictionary.CurrentLanguage == SystemLanguage.Chinese.ToString() || LocalDictionary.CurrentLanguage == SystemLanguage.Japanese.ToString() || LocalDictionary.CurrentLanguage == SystemLanguage.Korean.ToString())
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    public void SetCurrentLanguage(string language)
    {
        if (LocalDictionary.CurrentLanguage != language)
        {
            LocalDictionary.CurrentLanguage = language;
            SaveLanguage(language);
        }
        
        // FindObjectsOfType skips inactive objects, so localized elements that are inactive at
        // this moment are not refreshed here.
        LocalizeText[] texts = Object.FindObjectsOfType<LocalizeText>();
       
        foreach (var text in texts)
        {
            text.UpdateLocale();
        }
        LocalizeImage[] images = Object.FindObjectsOfType<LocalizeImage>();

        foreach (var image in images)
        {
            image.UpdateLocale();
        }
    }
    public void SaveLanguage(string language_to_set)
    {
        set_language = language_to_set;
        PlayerPrefs.SetString(language, set_language);
        
    }
    /// <summary>
    /// Returns the saved or detected name, which can differ from LocalDictionary.CurrentLanguage
    /// when loading fell back to English.
    /// </summary>
    public string GetLanguage()
    {
        return set_language;
    }

    void Update()
    {
        
    }
}
