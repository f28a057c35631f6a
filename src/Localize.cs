using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reads strings files from Resources (LocalizationSettings path, language, file name): one
/// "key=value" a line, "\n" in a value for a line break, lines starting with '#' ignored.
/// </summary>
public static class Localize
{
    static Dictionary<string, Dictionary<string, string>> msFiles = new Dictionary<string, Dictionary<string, string>>();

    public static string getLocalizedString(string key)
    {
        return getLocalizedString(LocalizationSettings.DEFAULT_LANG_FILE, key, true);
    }

    /// <summary>
    /// A key missing from the file gives the key itself, or null when keyIfMissing is false.
    /// </summary>
    public static string getLocalizedString(string file, string key, bool keyIfMissing)
    {
        string value;
        if (GetStrings(file).TryGetValue(key, out value))
        {
            return value;
        }
        return keyIfMissing ? key : null;
    }

    static Dictionary<string, string> GetStrings(string file)
    {
        Dictionary<string, string> strings;
        if (msFiles.TryGetValue(file, out strings))
        {
            return strings;
        }

        strings = new Dictionary<string, string>();
        TextAsset asset = Resources.Load<TextAsset>(LocalizationSettings.GENERAL_PATH + LocalizationSettings.DEFAULT_LANGUAGE + "/" + file);
        if (asset != null)
        {
            foreach (string line in asset.text.Split('\n'))
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && !line.StartsWith("#"))
                {
                    strings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
                }
            }
        }
        msFiles[file] = strings;
        return strings;
    }
}
