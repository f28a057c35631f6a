/*
 * Keeps one persistent SocialManager that later duplicates destroy themselves against. Game Center
 * and Facebook profiles share one interface and use ids prefixed with their network. Facebook
 * pictures download in coroutines started on the singleton. GetSetOfFriends merges three friend
 * lists in a fixed priority. Achievements sync on resume, no more often than MinTimeBetweenSyncs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class SocialManager : MonoBehaviour
{
#region Static
	public static readonly string FacebookProfilePictureUrl = "https://graph.facebook.com/{0}/picture?width=100&height=100";
	public static readonly int FacebookProfilePictureSize = 100; 

	private static float msLastSyncTime;
    public static readonly float MinTimeBetweenSyncs = 90f;

	private static SocialManager msInstance = null;
	private static System.Action msPostAuthenticateAction;
#endregion

#region Data
	public class Profile : IProfile
	{
		protected string mId;
		protected string mName;
		protected string mNetwork;
		protected Texture2D mImage;

		public string id { get { return mId; } } 
		public string name { get { return mName; } } 
		public string network { get { return mNetwork; } }
		public Texture2D image { get { return mImage; } }

		// try to update image (only works for fb)
		public void UpdateImage()
		{
			// Only Facebook profiles without an image fetch one. The coroutine runs on msInstance,
			// so a SocialManager must exist first.
			if (mNetwork != "fb" || mImage != null)
				return;

			msInstance.StartCoroutine(DoUpdateFacebookImage());
		}

		IEnumerator DoUpdateFacebookImage()
		{
			// Ids carry the two-letter network prefix, which is dropped to build the picture URL.
			string uid = mId.Substring(2);	// skip "fb" prefix
			string url = string.Format(FacebookProfilePictureUrl, uid);

			WWW www = new WWW(url);
			yield return www;

			Texture2D tex = www.texture;

			// A texture of any other size is discarded, leaving mImage null so a later UpdateImage
			// call tries again.
			if (tex.width == FacebookProfilePictureSize && tex.height == FacebookProfilePictureSize)
				mImage = tex;
		}
	}

	public class GCProfile : Profile
	{
		private static readonly string GCPrefix = "gc";

		protected IUserProfile mProfile;

		public GCProfile(IUserProfile profile)
		{
			mId = GCPrefix + profile.id;
			mName = profile.userName;
			mNetwork = GCPrefix;
			// Game Center profiles take their image at construction, so UpdateImage never fetches
			// anything for them.
			mImage = profile.image;
			mProfile = profile;
		}
	}
	
	public class FBProfile : Profile
	{
		private static readonly string FBPrefix = "fb";

		protected IDictionary mDict;

		public FBProfile(IDictionary dict)
		{
			mId = FBPrefix + dict.GetString("uid");
			mName = dict.GetString("first_name");
			mNetwork = FBPrefix;
			mDict = dict;
		}
	}

	public interface IProfile 
	{
		string id { get; }
		string name { get; }
		string network { get; }
		Texture2D image { get; }
		void UpdateImage();
	}

	protected IProfile mFbProfile = null;
	protected IProfile mGcProfile = null;
	protected List<IProfile> mFbOtherFriends = null;
	protected List<IProfile> mFbAppUsers = null;
	protected List<IProfile> mGcFriends = null;
#endregion

	// singleton access
	public static SocialManager Instance
	{
		get { return msInstance; }
	}

	void Awake()
	{
		// singleton-ize
		if (msInstance != null)
		{
			// A later duplicate destroys its own object and leaves the first instance in place.
			Destroy(gameObject);
			return;
		}

		// we always want to create an instance
		DontDestroyOnLoad(gameObject);
		msInstance = this;
	}

	void Start()
	{
		// only proceed if we own the instance
		if (msInstance != this)
			return;

		// DoStart only yields one frame.
		StartCoroutine(DoStart());
	}

	/// <summary>
	/// Finds the entry in result["data"] whose "name" equals queryName and returns its
	/// "fql_result_set" list. Any missing or mismatched piece falls through to an empty list, so
	/// callers can always iterate.
	/// </summary>
	IList GetFqlResultSet(object result, string queryName)
	{
		var dict = result as IDictionary;

		if (dict != null && dict.Contains("data"))
		{
			var data = dict["data"] as IList;

			if (data != null)
			{
				foreach (var item in data)
				{
					var queryItem = item as IDictionary;

					if (queryItem.Contains("name") && queryName.Equals(queryItem["name"]) &&
						queryItem.Contains("fql_result_set"))
					{
						var resultSet = queryItem["fql_result_set"] as IList;

						if (resultSet != null)
							return resultSet;
					}
				}
			}
		}

		// empty list fallback
		return new List<object>();
	}

    public static void AuthenticateAndDo(System.Action action)
    {
        // In the editor, the action is dropped without running.
        if (Application.isEditor)
            return;

        if (!Social.localUser.authenticated)
        {
            // The callback runs the action only when authentication succeeds; on failure it is
            // dropped. Clearing the captured variable stops a repeated callback from running it
            // twice.
            Social.localUser.Authenticate((bool success) =>
                                              {
                if (success)
                    if (action != null)
                    {
                        action();
                        action = null;
                    }
			});
        }
        else
        {
            if (action != null)
            {
                action();
                action = null;
            }
        }
    }

	IEnumerator DoStart()
	{
		yield return null;	
	}

	public List<IProfile> GetSetOfFriends()
	{
		// Fills up to five profiles: Facebook app users first, then Game Center friends, then
		// other Facebook friends. For example, 3 app users and 4 Game Center friends give all 3
		// plus the first 2 Game Center friends.
		var maxFriends = 5;
		var set = new List<IProfile>();

		if (mFbAppUsers != null)
		{
			for (int i = 0; i < mFbAppUsers.Count && set.Count < maxFriends; ++i)
				set.Add(mFbAppUsers[i]);
		}

		if (mGcFriends != null)
		{
			for (int i = 0; i < mGcFriends.Count && set.Count < maxFriends; ++i)
				set.Add(mGcFriends[i]);
		}

		if (mFbOtherFriends != null)
		{
			for (int i = 0; i < mFbOtherFriends.Count && set.Count < maxFriends; ++i)
				set.Add(mFbOtherFriends[i]);
		}

		// update images, for FB profiles at least
		foreach (var profile in set)
			profile.UpdateImage();

		return set;
	}

	// update game center and / or facebook achievements
	void UpdateAchievements()
	{
		GameScene.UpdateCarAchievements();
		AchievementManager.SynchUp();
        // OnApplicationPause reads this timestamp to space out syncs.
        msLastSyncTime = Time.realtimeSinceStartup;
	}

	void OnApplicationPause(bool pause)
	{
		if (pause)
			return;

	    // pause false means the app resumed. msLastSyncTime starts at 0, so the first resume syncs
	    // only if 90 s have passed since startup.
	    if (Time.realtimeSinceStartup - msLastSyncTime >= MinTimeBetweenSyncs)
	        UpdateAchievements();
	}
}
