/*
 * Reads typed values from a non-generic Hashtable without throwing for a null table or missing
 * key: GetObject returns null then, and each typed getter turns null into the caller's default.
 * The numeric and bool getters convert primitive values only.
 */
using System.Collections;
using System;

public static class HashtableExtensions
{
    // Make sure we don't throw exceptions if key is not available.
    public static object GetObject(this Hashtable data, string key)
    {
        if (data != null && data.ContainsKey(key))
        {
            return data[key];
        }

        return null;
    }

    public static string GetString(this Hashtable o, string key, string defaultValue = null)
    {
        // A key present with a null value also gives the default.
        object _value = GetObject(o, key);

        if (_value == null)
        {
            return defaultValue;
        }
        else
        {
            return _value.ToString();
        }
    }

    public static int GetInt(this Hashtable o, string key, int defaultValue = 0)
    {
        object _value = GetObject(o, key);

        if (_value == null)
        {
            return defaultValue;
        }
        else
        {
            // A string such as "5" gives the default; a double 2.5 rounds to 2 and 3.5 to 4, and
            // an out-of-range long makes Convert throw.
            if (_value.GetType().IsPrimitive)
            {
                return Convert.ToInt32(_value);
            }
            return defaultValue;
        }
    }

    public static float GetFloat(this Hashtable o, string key, float defaultValue = 0)
    {
        object _value = GetObject(o, key);

        if (_value == null)
        {
            return defaultValue;
        }
        else
        {
            if (_value.GetType().IsPrimitive)
            {
                return (float)Convert.ToDouble(_value);
            }
            return defaultValue;
        }
    }

    public static bool GetBool(this Hashtable o, string key, bool defaultValue = false)
    {
        object _value = GetObject(o, key);

        if (_value == null)
        {
            return defaultValue;
        }
        else
        {
            if (_value.GetType().IsPrimitive)
            {
                // Any nonzero number converts to true.
                return Convert.ToBoolean(_value);
            }
            return defaultValue;
        }
    }

    /// <summary>
    /// An empty keys list gives true; the table is not null-checked here, unlike GetObject.
    /// </summary>
    public static bool HasAllKeys(this Hashtable o, params string[] keys)
    {
        for (var i = 0; i < keys.Length; i++)
        {
            if (!o.ContainsKey(keys[i])) { return false; }
        }

        return true;
    }
}
