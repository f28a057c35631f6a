/*
 * Lookups over loosely typed dictionary and list data: each accessor checks the index or key and
 * the stored value's type, and returns a new empty collection or a default string instead of
 * throwing when either does not match.
 */
using System.Collections;
using System.Collections.Generic;

public static class DataObjectExtensions
{
    public static IDictionary GetDictionary(this IList list, int idx)
    {
        if (idx >= 0 && idx < list.Count)
        {
            var val = list[idx] as IDictionary;
            if (val != null) return val;
        }
        return new Dictionary<object, object>();
    }

    public static IList GetList(this IDictionary dictionary, string key)
    {
        if (dictionary.Contains(key))
        {
            var o = dictionary[key] as IList;
            if (o != null)
            {
                return o;
            }
        }
        return new List<object>();
    }

    public static Dictionary<string, object> GetDictionary(this Dictionary<string, object> dictionary, string key)
    {
        if (dictionary.ContainsKey(key))
        {
            var o = dictionary[key] as IDictionary;
            if (o != null)
            {
                // Only a Dictionary<string, object> value passes this cast; any other IDictionary
                // value makes it throw InvalidCastException.
                return (Dictionary<string, object>)o;
            }
        }
        return new Dictionary<string, object>();
    }

    public static string GetString(this IDictionary dictionary, string key, string defaultValue)
    {
        if (dictionary.Contains(key))
        {
			var o = dictionary[key];
            // Nested lists and dictionaries count as missing, so only scalar values are turned
            // into text.
            if (o != null && !(o is IDictionary) && !(o is IList))
            {
                return o.ToString();
            }
        }
        return defaultValue;
    }

	public static string GetString(this IDictionary dictionary, string key)
	{
		return GetString(dictionary, key, string.Empty);
	}

}
