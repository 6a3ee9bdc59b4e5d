/*
 * Replaces this Text's content with the dictionary entry for key and turns literal backslash-n
 * sequences into line breaks. It raises line spacing by 5% for Japanese, Korean and Chinese and
 * can optionally remove symbolsToDelete.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizeText : MonoBehaviour
{
    private Text text;
    public string key;
    public bool needModification;
    public string symbolsToDelete = "";

    private float lineSpacingDefault;

    public void UpdateLocale()
    {
        if (text != null)
        {
            text.text = LocalDictionary.dictionary[key].Replace("\\n", "\n");
            if (LocalDictionary.CurrentLanguage == "Japanese" || LocalDictionary.CurrentLanguage == "Korean" ||
                LocalDictionary.CurrentLanguage == "Chinese")
            {
                // Scaling the default captured in Start, rather than the current spacing, keeps
                // repeated refreshes from compounding.
                text.lineSpacing = lineSpacingDefault * 1.05f;
            }

            if (needModification)
            {
                text.text = text.text.Replace(symbolsToDelete, "");
            }
        }
        
    }
    public void Start()
    {
        text = GetComponent<Text>();
        lineSpacingDefault = text.lineSpacing;
        UpdateLocale();
    }

}
