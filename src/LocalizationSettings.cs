/*
 * Static defaults for localization: resource folder, default file and language code.
 */
using UnityEngine;

public class LocalizationSettings {
	public static string GENERAL_PATH = "Localization/";
	public static string DEFAULT_LANG_FILE = "Default"; //default language
	public static string DEFAULT_LANGUAGE = "en";
}
