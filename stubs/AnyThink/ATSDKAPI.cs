// Stand-in for the AnyThink (TopOn) ad-mediation SDK for Unity: AnyThinkAds.Api.ATSDKAPI.
// No ad network is reached: initSDK answers initSuccess through its listener at once,
// the user location is never learned, and no consent dialog is shown.
namespace AnyThinkAds.Api
{
    public class ATSDKAPI
    {
        public const int PERSONALIZED = 0;
        public const int NONPERSONALIZED = 1;
        public const int UNKNOWN = 2;

        public const int kATUserLocationInEU = 1;

        static int gdprLevel = UNKNOWN;

        public static void initSDK(string appId, string appKey, ATSDKInitListener listener)
        {
            if (listener != null) listener.initSuccess();
        }

        public static void setChannel(string channel)
        {
        }

        public static void setSubChannel(string subChannel)
        {
        }

        public static void getUserLocation(ATGetUserLocationListener listener)
        {
        }

        public static void setGDPRLevel(int level)
        {
            gdprLevel = level;
        }

        public static int getGDPRLevel()
        {
            return gdprLevel;
        }

        public static void showGDPRAuth()
        {
        }
    }
}
