/*
 * Sends game events to Unity Analytics, Fabric Answers and GameAnalytics. Flat key/value argument
 * lists are turned into dictionaries, and exceptions inside the logging calls are recorded in
 * Crashlytics instead of being thrown.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System;
using System.Collections.Generic;

using FabricHelper = Fabric.Answers.Answers;
using GameAnalyticsSDK;

public class AnalyticsProvider
{
    /// <summary>
    /// Values mirror GAResourceFlowType; LogResourceEvent still maps them explicitly.
    /// </summary>
    public enum ResourceFlowType
    {
        Source = GAResourceFlowType.Source,
        Sink = GAResourceFlowType.Sink
    }

    /// <summary>
    /// Pairs alternate key, value; a pair with a null key or value is dropped, and a trailing
    /// unpaired key is ignored. ("score", 10, "mode", null) gives {score: 10}. Null or empty input
    /// gives null, not an empty dictionary.
    /// </summary>
    static Dictionary<string, System.Object> CreateParamsDict(object [] parameters)
    {
        Dictionary<string, System.Object> dict = null;
        
        if (parameters != null && parameters.Length > 0)
        {
            dict = new Dictionary<string, System.Object>();

            for (int i = 1; i < parameters.Length; i += 2)
            {
                if (parameters[i - 1] != null && parameters[i] != null)
                {
                    string key = parameters[i - 1].ToString();

                    dict[key] = parameters[i];
                }
            }
        }
        
        return dict;
    }

    public static void LogResourceEvent(ResourceFlowType flowType, string currency, int amount, string itemType, string itemId)
    {
        try
        {
            var fType = (flowType == ResourceFlowType.Source) ? GAResourceFlowType.Source : GAResourceFlowType.Sink;
            
            GameAnalytics.NewResourceEvent(fType, currency, amount, itemType, itemId);
        }
        catch (Exception ex)
        {
            Fabric.Crashlytics.Crashlytics.RecordCustomException("LogResourceEvent", ex.Message, ex.StackTrace);
        }
    }

    public static void LogGameStart(string level, params object[] parameters)
    {
        try
        {
            var args = CreateParamsDict(parameters);
            // Fabric receives the caller's arguments before "level" is added below.
            FabricHelper.LogLevelStart(level, args);

            if (args == null)
            {
                args = new Dictionary<string, System.Object>();
            }

            args["level"] = level;
            Analytics.CustomEvent("game.start", args);
            GameAnalytics.NewDesignEvent("game:start");
        }
        catch (Exception ex)
        {
            Fabric.Crashlytics.Crashlytics.RecordCustomException("LogGameStart", ex.Message, ex.StackTrace);
        }
    }

    public static void LogGameEnd(string level, double score, bool success, params object[] parameters)
    {
        try
        {
            var args = CreateParamsDict(parameters);
            FabricHelper.LogLevelEnd(level, score, success, args);

            if (args == null)
            {
                args = new Dictionary<string, System.Object>();
            }

            args["level"] = level;
            args["success"] = success;
            Analytics.CustomEvent("game.end", args);
            GameAnalytics.NewDesignEvent("game:end");
        }
        catch (Exception ex)
        {
            Fabric.Crashlytics.Crashlytics.RecordCustomException("LogGameEnd", ex.Message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Repeated keys keep the last value.
    /// </summary>
    public static void CustomEvent(string eventId, params object[] parameters)
    {
        var args = CreateParamsDict(parameters);

        CustomEventWithArguments(eventId, args);
    }

    public static void CustomEventWithArguments(string eventId, Dictionary<string, System.Object> args)
    {
        try
        {
            if (args != null)
            {
                Analytics.CustomEvent(eventId, args);
            }
            else
            {
                Analytics.CustomEvent(eventId);
            }

            FabricHelper.LogCustom(eventId, args);
            // Dots become colons, e.g. "ad.shown" becomes "ad:shown", the separator GameAnalytics
            // uses for event hierarchy.
            GameAnalytics.NewDesignEvent(eventId.Replace('.', ':'));
        }
        catch (Exception ex)
        {
            Fabric.Crashlytics.Crashlytics.RecordCustomException("CustomEventWithArguments", ex.Message, ex.StackTrace);
        }
    }
}
