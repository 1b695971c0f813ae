/*
 * Declares shared game definitions: message codes for coin shortages and ad availability, the app
 * store kind, and skin names as string constants.
 */
namespace Assets.GameEngine
{
	internal enum Msg : int
	{
		/// <summary>
		/// None is 0, the default value of Msg.
		/// </summary>
		None,
		UnknownError,
		NotEnoughCoinsWatchAd,
		NotEnoughCoinsWaitAd,
		NotEnoughCoinsNoAdAvailable,
		TopUpCoinsWaitAd,
		TopUpCoinsNoAdAvailable
	}

	internal enum AppStoreType : int
	{
		None,
		Google,
		Apple
	}

	static class Skins
	{
		public const string Classic = "Classic";
		public const string Black = "Black";
		public const string Purple = "Purple";
		public const string Pink = "Pink";
		public const string Bloody = "Bloody";
		public const string Tesla = "Tesla";
	}
}
