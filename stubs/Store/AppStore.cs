// Stands in for the platform's in-app billing service (app store): product prices, purchases, restores, review prompt.
using System;
using System.Collections.Generic;

/// <summary>
/// Every purchase and restore answers Cancelled (unpaid). Only a test's own call may set
/// NextPurchaseResult, which the next purchase or restore answers once.
/// </summary>
public static class AppStore
{
    public enum Result { Success, Cancelled, ValidationFailed, Error }

    /// <summary>
    /// Product ids (the store items' itemIds) and their prices.
    /// </summary>
    public static readonly Dictionary<string, string> Products = new Dictionary<string, string>
    {
        { "coin_doubler", "$2.99" },
        { "coins_5000", "$0.99" },
        { "coins_15000", "$1.99" },
        { "coins_40000", "$4.99" },
        { "coins_100000", "$9.99" },
        { "coins_250000", "$19.99" },
    };

    /// <summary>
    /// Test hook: the answer of the next purchase or restore; reset to Cancelled once used.
    /// </summary>
    public static Result NextPurchaseResult = Result.Cancelled;

    /// <summary>
    /// Products bought with success here, which a restore hands back.
    /// </summary>
    public static readonly List<string> Owned = new List<string>();

    static Result TakeResult()
    {
        Result result = NextPurchaseResult;
        NextPurchaseResult = Result.Cancelled;
        return result;
    }

    /// <summary>
    /// Answers with the result and, on success, a new purchase token.
    /// </summary>
    public static void Purchase(string productId, Action<Result, string> done)
    {
        Result result = Products.ContainsKey(productId) ? TakeResult() : Result.Error;
        string token = null;
        if (result == Result.Success)
        {
            Owned.Add(productId);
            token = Guid.NewGuid().ToString("N");
        }
        done(result, token);
    }

    public static void Restore(Action<Result, string[]> done)
    {
        Result result = TakeResult();
        done(result, result == Result.Success ? Owned.ToArray() : new string[0]);
    }

    public static void RequestReview()
    {
        UnityEngine.Debug.Log("[AppStore] review requested");
    }
}
