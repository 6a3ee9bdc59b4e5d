/*
 * Sets this Image's sprite from Resources textures/<key>_<language>, using the English sprite when
 * none exists for the current language; Start applies it, and LocalizeMain calls UpdateLocale when
 * the language changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizeImage : MonoBehaviour
{
    public string key;

    private Image image;
    void Start()
    {
        image = GetComponent<Image>();
        UpdateLocale();
    }
    public void UpdateLocale()
    {
        image.sprite = Resources.Load<Sprite>("textures/"+ key + "_"+LocalDictionary.CurrentLanguage);
        if (image.sprite == null)
        {
            image.sprite = Resources.Load<Sprite>("textures/" + key + "_" + SystemLanguage.English.ToString());
        }
    }

  

    
}
