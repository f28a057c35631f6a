/*
 * Chooses, caches and shows interstitial ads across registered providers, with a fallback order
 * per location. Providers join through RegisterAdProvider and report back through
 * OnInterstitialCached, OnInterstitialFailedToCache and OnInterstitialFinished, usually via
 * QueueAction so that Update runs those callbacks on the main thread. The network order comes from
 * a comma-separated string saved under "AdNetworks" in PlayerPrefs, which may hold name/weight
 * pairs; ShuffleAdNetworks reorders those pairs after each shown ad. A static timestamp keeps at
 * least mMinAdInterval seconds between ads.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System;

public partial class AdsManager : MonoBehaviour
{
    public static event Action onApplicationResume;
    /// <summary>
    /// Set by the first Awake only; any later AdsManager returns early from Awake and is never
    /// used.
    /// </summary>
    private static AdsManager msInstance = null;
    public static AdsManager Instance { get { return msInstance; } }
    
    /// <summary>
    /// Option tree: the default location, options per network (passed to each provider's Init), and
    /// each location's fallback network list.
    /// </summary>
    Dictionary<string, System.Object> mOptions = Utils.CreateDictionary(
        "defaultLocation", "Main",
        "networks", Utils.CreateDictionary(
        ),
        "locations", Utils.CreateDictionary(
            "Main", Utils.CreateDictionary(
                "networks", Utils.CreateList("chartboost")
            )
        )
    );

    /// <summary>
    /// Keyed by ProviderId, so registering a second provider with the same id replaces the first.
    /// </summary>
    Dictionary<string, IAdProvider> mAdProviders = new Dictionary<string,IAdProvider>();
    Queue<Action> mActionQueue = new Queue<Action>();
    IAdProvider mPrimaryAdProvider = null;
    /// <summary>
    /// Ordered fallback chain for mActiveLocation, rebuilt on each SetActiveLocation call and
    /// walked by GetPreferredNetwork.
    /// </summary>
    List<IAdProvider> mActiveProviders = new List<IAdProvider>();
    
    static bool msMayShowInterstital = false;
    /// <summary>
    /// Entries from SetAdNetworks, e.g. "chartboost,3,inmobi,1"; weight entries match no provider
    /// key, so lookups skip them.
    /// </summary>
    static string[] msActiveNetworks = null;
    static bool msForceInMobi = false;
    string mActiveLocation = null;
    protected bool mFetchingInterstitial = false;
    bool mShowAdWhenAvailable = false;
    static bool msNextAdDenied = false;
    /// <summary>
    /// Realtime (seconds since startup) before which no interstitial may show.
    /// </summary>
    protected static float mShowNextAdAfter = 0;
    static float mMinAdInterval = 30f;

    public static bool InMobiForced
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Builds the chain in priority order: inmobi first if forced, then each registered entry of
    /// msActiveNetworks without duplicates. The location's configured list is used only if none of
    /// those match. For example, "chartboost,3,inmobi,1" with both registered gives [chartboost,
    /// inmobi].
    /// </summary>
    void SetActiveLocation(string location)
    {
        if(location == null)
        {
            location = mOptions.GetString("defaultLocation", "Main");
        }

        mActiveLocation = location;
        mActiveProviders.Clear();

        if (mAdProviders.Count == 1 && mPrimaryAdProvider != null)
        {
            mActiveProviders.Add(mPrimaryAdProvider);
            return;
        }

        if (msActiveNetworks != null)
        {
            if (msForceInMobi)
            {
                IAdProvider inMobiProvider = null;
                if (mAdProviders.TryGetValue("inmobi", out inMobiProvider))
                {
                    mActiveProviders.Add(inMobiProvider);
                }
            }
            
            for (int i = 0; i < msActiveNetworks.Length; i++)
            {
                IAdProvider provider = null;
                string s = msActiveNetworks[i];

                if (mAdProviders.TryGetValue(s, out provider))
                {
                    if (!mActiveProviders.Contains(provider))
                    {
                        mActiveProviders.Add(provider);
                    }
                }
            }
        }

        if (mActiveProviders.Count > 0)
        {
            return;
        }

        // Fallback, e.g. location "Main" yields ["chartboost"] from mOptions.
        var activeNetworks = GetActiveNetworks();
        for (int i = 0; i < activeNetworks.Count; ++i)
        {
            IAdProvider provider = null;
            string s = activeNetworks[i].ToString();

            if (mAdProviders.TryGetValue(s, out provider))
            {
                if (!mActiveProviders.Contains(provider))
                {
                    mActiveProviders.Add(provider);
                }
            }
        }
    }

    System.Collections.IList GetActiveNetworks()
    {
        var locs = mOptions.GetDictionary("locations").GetDictionary(mActiveLocation);
        return locs.GetList("networks");
    }

    /// <summary>
    /// Returns the provider after previous, or the first one if previous is null. With chain [A,B],
    /// previous A gives B and previous B gives null. A previous that is not in the chain gives
    /// IndexOf -1, so the walk restarts at the first entry.
    /// </summary>
    IAdProvider GetPreferredNetwork(IAdProvider previous = null)
    {
        int start = 0;

        if (previous != null)
        {
            start = mActiveProviders.IndexOf(previous) + 1;
        }

        if (start < mActiveProviders.Count)
        {
            return mActiveProviders[start];
        }

        return null;
    }

    /// <summary>
    /// Makes the next LoadAndShowInterstitial call return without showing, and also restarts the
    /// minimum interval.
    /// </summary>
    public static void DenyNextAd()
    {
        msNextAdDenied = true;
        AdsManager.mShowNextAdAfter = Time.realtimeSinceStartup + mMinAdInterval;
    }

    static bool _MayShowInterstitial()
    {
        return msMayShowInterstital && Time.realtimeSinceStartup >= mShowNextAdAfter;
    }

    /// <summary>
    /// Stores the provider before Init, so it can already be found when Init runs.
    /// </summary>
    public void RegisterAdProvider(IAdProvider provider)
    {
        if (provider == null)
        {
            return;
        }

        var provOpts = mOptions.GetDictionary("networks").GetDictionary(provider.ProviderId);
        mAdProviders[provider.ProviderId] = provider;
        provider.Init(this, provOpts);
    }

    /// <summary>
    /// onlyIfNetwork skips the request unless the first provider in the chain has that id. If the
    /// ad is already available, it reports the ad as cached straight away, which may show it at
    /// once when a show is pending.
    /// </summary>
    public void CacheInterstitial(string location, string onlyIfNetwork = null)
    {
        SetActiveLocation(location);
        var network = GetPreferredNetwork();

        if (network != null)
        {
            if (onlyIfNetwork != null && network.ProviderId != onlyIfNetwork)
            {
                return;
            }

            mFetchingInterstitial = true;

            if (!network.IsAdAvailable(mActiveLocation))
            {
                network.CacheInterstitial(mActiveLocation);
            }
            else
            {
                OnInterstitialCached(network, mActiveLocation, true);
            }
        }
    }

    /// <summary>
    /// The deny flag is checked and cleared first, so a denied call uses it up even when showing is
    /// not allowed. If the ad cannot show at once, and the device is not legacy, it marks the ad to
    /// show when cached and starts caching.
    /// </summary>
    public void LoadAndShowInterstitial(string location)
    {
        if (msNextAdDenied)
        {
            msNextAdDenied = false;
            return;
        }

        SetActiveLocation(location);

        if (!_MayShowInterstitial())
        {
            return;
        }

        if (ShowInterstitial(location))
        {
            return;
        }

        if (GameSession.IsLegacyDevice())
        {
            return;
        }

        mShowAdWhenAvailable = true;
        CacheInterstitial(location);
    }

    /// <summary>
    /// A null location is accepted. A different location means the active location has since
    /// changed, so the stale result is ignored. A pending show runs only if still allowed, and it
    /// is cleared either way.
    /// </summary>
    public void OnInterstitialCached(IAdProvider provider, string location, bool preCached = false)
    {
        if (location != null && location != mActiveLocation)
        {
            Debug.Log("[AdsManager] OnInterstitialCached: Location mismatch: " + location);
            return;
        }

        mFetchingInterstitial = false;
        
        if (mShowAdWhenAvailable)
        {
            if (_MayShowInterstitial())
            {
                if (provider.ShowInterstitial(mActiveLocation))
                {
                    OnInterstitialShown(provider);
                }
            }

            mShowAdWhenAvailable = false;
        }
    }

    public void OnInterstitialFailedToCache(IAdProvider provider, string location)
    {
        if (location != null && location != mActiveLocation)
        {
            Debug.Log("[AdsManager] OnInterstitialFailedToCache: Location mismatch: " + location);
            return;
        }

        // Moves on to the next provider in the chain; once the chain is used up, the fetch and any
        // pending show are abandoned.
        var network = GetPreferredNetwork(provider);

        if (network != null)
        {
            if (!network.IsAdAvailable(mActiveLocation))
            {
                network.CacheInterstitial(mActiveLocation);
            }
            else
            {
                OnInterstitialCached(network, mActiveLocation, true);
            }
            return;
        }
        else
        {
            mFetchingInterstitial = false;
            mShowAdWhenAvailable = false;
        }
    }

    /// <summary>
    /// Restarts the interval and reshuffles the weighted network order, so the next request may
    /// prefer another network.
    /// </summary>
    void OnInterstitialShown(IAdProvider provider)
    {
        AdsManager.mShowNextAdAfter = Time.realtimeSinceStartup + mMinAdInterval;
        mFetchingInterstitial = false;
        mShowAdWhenAvailable = false;
        ShuffleAdNetworks();
        AnalyticsProvider.CustomEvent("ad.shown", "provider", provider.ProviderId);
    }

    public void OnInterstitialFinished(IAdProvider provider)
    {
        AdsManager.mShowNextAdAfter = Time.realtimeSinceStartup + mMinAdInterval;
    }

    public static bool MayShowInterstitial
    {
        get
        {
            return _MayShowInterstitial();
        }

        // Setting false also cancels a pending show on the instance; setting true does not bring
        // it back.
        set
        {
            msMayShowInterstital = value;

            if (msInstance != null)
            {
                msInstance.mShowAdWhenAvailable = msInstance.mShowAdWhenAvailable && value;
            }
        }
    }

    /// <summary>
    /// Locked because providers may call it from their own threads; Update runs the queued actions.
    /// </summary>
    public void QueueAction(Action action)
    {
        if (action == null)
        {
            return;
        }

        lock (mActionQueue)
        {
            mActionQueue.Enqueue(action);
        }
    }

    /// <summary>
    /// Null clears the list but leaves PlayerPrefs and msForceInMobi as they were. "force_inmobi"
    /// is detected only in the last two entries, e.g. "a,1,force_inmobi" or "a,1,force_inmobi,1".
    /// </summary>
    public static void SetAdNetworks(string str)
    {
        if (str == null)
        {
            msActiveNetworks = null;
            return;
        }

        msActiveNetworks = str.Split(',');
        msForceInMobi = false;

        if (msActiveNetworks.Length >= 2)
		{
			if (msActiveNetworks[msActiveNetworks.Length - 2] == "force_inmobi" ||
                msActiveNetworks[msActiveNetworks.Length - 1] == "force_inmobi")
			{
				msForceInMobi = true;
			}
		}

        PlayerPrefs.SetString("AdNetworks", str);
    }

    /// <summary>
    /// Runs only for an even-length list whose odd entries all parse as integers. It then picks
    /// pairs by weighted random draw without replacement. Example "a,3,b,1": tw=4, pa is in 0..3;
    /// pa 0–2 keeps a first, pa 3 swaps to "b,1,a,3". The last pair falls into place by
    /// elimination.
    /// </summary>
    static void ShuffleAdNetworks()
    {
        if (msActiveNetworks == null || (msActiveNetworks.Length % 2) != 0)
        {
            return;
        }

        int tw = 0;

        for (int i = 1; i < msActiveNetworks.Length; i += 2)
        {
            int j = 0;

            if (!int.TryParse(msActiveNetworks[i], out j))
            {
                return;
            }

            tw += j;
        }

        for (int i = 0; i < msActiveNetworks.Length - 2; i += 2)
        {
            // Random.Range with ints excludes the maximum, so pa stays below the remaining total
            // weight tw.
            int pa = UnityEngine.Random.Range(0, tw);
            int ca = 0;
            int active = i;

            for (int j = i; j < msActiveNetworks.Length; j += 2)
            {
                ca += int.Parse(msActiveNetworks[j + 1]);
                active = j;

                if (pa < ca)
                {
                    break;
                }
            }

            // Swap preferred AD with current
            if (active != i)
            {
                string nw = msActiveNetworks[active];
                msActiveNetworks[active] = msActiveNetworks[i];
                msActiveNetworks[i] = nw;
                nw = msActiveNetworks[active + 1];
                msActiveNetworks[active + 1] = msActiveNetworks[i + 1];
                msActiveNetworks[i + 1] = nw;
            }

            // Removes the placed pair's weight, so later draws cover only the pairs not yet
            // placed.
            tw -= int.Parse(msActiveNetworks[i + 1]);
        }

        PlayerPrefs.SetString("AdNetworks", String.Join(",", msActiveNetworks));
    }

    void Awake()
    {
        if (msInstance != null)
        {
            return;
        }

        msInstance = this;
        GameObject.DontDestroyOnLoad(this);
        string str = PlayerPrefs.GetString("AdNetworks");

        // With no saved list, it defaults to "inmobi".
        if (string.IsNullOrEmpty(str))
        {
            str = "inmobi";
        }

        SetAdNetworks(str);
    }

    /// <summary>
    /// Waits one frame so that providers registering in their own Start are present before the
    /// first cache. Pre-caches only when this is not a first launch or upgrade, and only for
    /// non-paying players unless ForceAds is 1.
    /// </summary>
    System.Collections.IEnumerator Start()
    {
        yield return null;

        if (!GameSession.FirstLaunchOrUpgrade)
        {
            if (!PlayerVault.GetBool("PayingUser") || PlayerPrefs.GetInt("ForceAds", 0) == 1)
            {
                CacheInterstitial(null);
            }
        }
    }

    void OnDestroy()
    {
        if (msInstance == this)
        {
            msInstance = null;
        }
    }

    void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            if (onApplicationResume != null)
            {
                onApplicationResume.Invoke();
            }
        }
    }

    /// <summary>
    /// Actions run while the lock is held; lock is reentrant, so an action that queues another
    /// action on this thread has it run in the same loop.
    /// </summary>
    void Update()
    {
        lock (mActionQueue)
        {
            while (mActionQueue.Count > 0)
            {
                Action action = mActionQueue.Dequeue();
                action.Invoke();
            }
        }
    }
}
