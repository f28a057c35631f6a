/*
 * Extension methods route string keys to Localize lookups, and isCriticalLanguage checks a
 * language against a fixed list.
 */
using UnityEngine;

public static class LocalizationExtension {
	private static SystemLanguage[] critLangs = new SystemLanguage[]{ SystemLanguage.Arabic, SystemLanguage.Thai, 
														SystemLanguage.Russian, SystemLanguage.Korean, 
														SystemLanguage.Japanese, SystemLanguage.Indonesian};

	/// <summary>
	/// The object argument is unused; this behaves like key.l().
	/// </summary>
	public static string l(this Object o, string key) {
		return Localize.getLocalizedString(key);
	}
	
	public static string l(this string key) {
		return Localize.getLocalizedString(key);
	}
	
	/// <summary>
	/// Looks the key up in the named file rather than the default one.
	/// </summary>
	public static string l(this string key, string file) {
		return Localize.getLocalizedString(file, key, true);
	}


	public static bool isCriticalLanguage(SystemLanguage lang) {
		bool ret = false;
		// The loop stops as soon as a match is found.
		for (int i = 0; i < critLangs.Length && ret == false; i++) 
		{
			if(critLangs[i] == lang)
				ret = true;
		}
		return ret;
	}

}
