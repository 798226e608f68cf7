/// <summary>
/// App-wide constants.
/// </summary>
public static class Constant
{
	public const string APP_ID = "com.elvorio.musictwist";
	/// <summary>
	/// Built from APP_ID at compile time, so the store address follows any change to it.
	/// </summary>
	public const string STORE_URL = "https://play.google.com/store/apps/details?id=" + APP_ID;
	public const string SOOMLA_KEY = "YOUR_SOOMLA_KEY";
	public const bool DEBUG_MODE = false;
}
