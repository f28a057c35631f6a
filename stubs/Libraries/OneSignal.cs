// Stands in for the OneSignal push plug-in: SendTag records each tag in Tags.
using System.Collections.Generic;
using UnityEngine;

public class OneSignal : MonoBehaviour
{
    public static readonly Dictionary<string, string> Tags = new Dictionary<string, string>();

    public static void SendTag(string tagName, string tagValue)
    {
        Tags[tagName] = tagValue;
    }
}
