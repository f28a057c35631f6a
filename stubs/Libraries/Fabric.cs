// Stands in for Fabric Crashlytics and Answers (crash keys, custom exceptions, events): each call
// is recorded in its class's Events list.
using System.Collections.Generic;

namespace Fabric.Crashlytics
{
    public class Crashlytics
    {
        public static readonly List<string> Events = new List<string>();

        public static void SetKeyValue(string key, string value)
        {
            Events.Add("key " + key + "=" + value);
        }

        /// <summary>
        /// The stack trace argument is dropped here; Crashlytics attaches it to the reported
        /// exception.
        /// </summary>
        public static void RecordCustomException(string name, string reason, string stackTraceString)
        {
            Events.Add("exception " + name + ": " + reason);
        }
    }
}

namespace Fabric.Answers
{
    public class Answers
    {
        public static readonly List<string> Events = new List<string>();

        /// <summary>
        /// Custom attributes are dropped; Answers sends them with the event.
        /// </summary>
        public static void LogCustom(string eventName, Dictionary<string, object> customAttributes = null)
        {
            Events.Add("custom " + eventName);
        }

        public static void LogLevelStart(string level = null, Dictionary<string, object> customAttributes = null)
        {
            Events.Add("level start " + level);
        }

        public static void LogLevelEnd(string level = null, double? score = null, bool? success = null, Dictionary<string, object> customAttributes = null)
        {
            Events.Add("level end " + level + " score " + score + " success " + success);
        }
    }
}
