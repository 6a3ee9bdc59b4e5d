/*
 * Holds the localized strings for the current language. Setting CurrentLanguage clears and reloads
 * the dictionary from the Resources text asset <language>/dictionary. When that asset is absent it
 * falls back to English, and the getter then returns English.
 */
using System.Collections.Generic;
using UnityEngine;
public static class LocalDictionary{

    public static Dictionary<string, string> dictionary = new Dictionary<string, string>();

    private static TextAsset ta;
    private static string currentLanguage;
    public static string CurrentLanguage {
        get
        {
            return currentLanguage;
        }
        set
        {
            dictionary.Clear();
            currentLanguage = value;
            ta = Resources.Load<TextAsset>(currentLanguage + "/dictionary");
            string dic_text;
            if (ta == null)
            {
                currentLanguage = SystemLanguage.English.ToString();
                ta = Resources.Load<TextAsset>(currentLanguage + "/dictionary");
                dic_text = ta.text;
            }
            else
            {
                dic_text = ta.text;
            }

            // Lines are split on carriage returns, and Trim removes the newline left at the start
            // of each line. Each line must contain '=', and a repeated key throws.
            string[] lines = dic_text.Split('\r');
            for (int i = 0; i < lines.Length; i++)
            {
                string[] keyANDvalue = lines[i].Split('=');
                dictionary.Add(keyANDvalue[0].Trim(), keyANDvalue[1].Trim());
            }


        }
    }
    
   
}
