// Stand-in for the AnyThink (TopOn) ad-mediation SDK for Unity: the listener interfaces of AnyThinkAds.Api.
namespace AnyThinkAds.Api
{
    public interface ATSDKInitListener
    {
        void initSuccess();
        void initFail(string message);
    }

    public interface ATGetUserLocationListener
    {
        void didGetUserLocation(int location);
    }

    public interface ATDownloadAdListener
    {
        void onDownloadStart(string placementId, ATCallbackInfo callbackInfo, long totalBytes, long currBytes, string fileName, string appName);
        void onDownloadUpdate(string placementId, ATCallbackInfo callbackInfo, long totalBytes, long currBytes, string fileName, string appName);
        void onDownloadPause(string placementId, ATCallbackInfo callbackInfo, long totalBytes, long currBytes, string fileName, string appName);
        void onDownloadFinish(string placementId, ATCallbackInfo callbackInfo, long totalBytes, string fileName, string appName);
        void onDownloadFail(string placementId, ATCallbackInfo callbackInfo, long totalBytes, long currBytes, string fileName, string appName);
        void onInstalled(string placementId, ATCallbackInfo callbackInfo, string fileName, string appName);
    }
}
