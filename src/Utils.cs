/*
 * Builds collections from flat argument lists: the dictionary and hashtable builders read the
 * arguments as alternating key and value, and the list builder copies them in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class Utils
{
	public static Dictionary<string, object> CreateDictionary(params object[] objs)
	{
        // An odd count means a key without a value; e.g. ("a", 1, "b") is rejected before anything
        // is added.
        if (objs.Length % 2 != 0)
        {
            throw new ArgumentException("Invalid number of arguments");
        }

        var ret = new Dictionary<string, object>();
        for (int i = 0; i < objs.Length; i += 2)
        {
            string key = objs[i] as string;
            if (key == null)
            {
                throw new ArgumentException("Keys must be strings");
            }
            var val = objs[i + 1];
            // Assigning by index lets a repeated key overwrite the earlier value instead of
            // throwing, so ("a", 1, "a", 2) yields a = 2.
            ret[key] = val;
        }
        return ret;
	}

	public static Hashtable CreateHashtable(params object[] objs)
	{
        if (objs.Length % 2 != 0)
        {
            throw new ArgumentException("Invalid number of arguments");
        }

        var ret = new Hashtable();
        for (int i = 0; i < objs.Length; i += 2)
        {
            string key = objs[i] as string;
            if (key == null)
            {
                throw new ArgumentException("Keys must be strings");
            }
            var val = objs[i + 1];
            ret[key] = val;
        }
        return ret;
	}

    public static IList CreateList(params object[] objs)
    {
        return new List<object>(objs);
    }
}
