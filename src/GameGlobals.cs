/// <summary>
/// Static read-only identifiers and keys for the app store, ad networks, the rewarded-video
/// placement, reporting and analytics services. Other code reads them when it sets those services
/// up.
/// </summary>
public class GameGlobals
{
	public static readonly string unityProjectId = "YOUR_UNITY_PROJECT_ID";

	// Reporting Framework
	public static readonly string reportingAppId = "YOUR_REPORTING_APP_ID";

	public static readonly string itunesAppId = "YOUR_ITUNES_APP_ID";
	/// <summary>
	/// The placement name used for rewarded video ads.
	/// </summary>
	public static readonly string unityAdsRewardedVideoPlacementId = "rewardedVideo";

	public static readonly string appLovinSdkKey = "YOUR_APPLOVIN_SDK_KEY";
	public static readonly string gaDevGameKey = "YOUR_GA_DEV_GAME_KEY";
	public static readonly string gaDevSecretKey = "YOUR_GA_DEV_SECRET_KEY";

	public static readonly string fyberAppId = "YOUR_FYBER_APP_ID";
	public static readonly string fyberSecurityToken = "YOUR_FYBER_SECURITY_TOKEN";

	public static readonly string unityAdsGameId = "YOUR_UNITY_ADS_GAME_ID";

	// GameAnalytics
	public static readonly string gaGameKey = "YOUR_GA_GAME_KEY";
	public static readonly string gaSecretKey = "YOUR_GA_SECRET_KEY";
}
