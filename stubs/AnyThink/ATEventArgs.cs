// Stand-in for the AnyThink (TopOn) ad-mediation SDK for Unity: the event arguments and callback info of AnyThinkAds.Api.
// The stand-in never raises an ad event.
using System;
using System.Collections.Generic;

namespace AnyThinkAds.Api
{
    public class ATCallbackInfo
    {
        public Dictionary<string, object> toDictionary()
        {
            return new Dictionary<string, object>();
        }
    }

    public class ATAdEventArgs : EventArgs
    {
        public string placementId;
        public ATCallbackInfo callbackInfo;
    }

    public class ATAdErrorEventArgs : EventArgs
    {
        public string placementId;
        public string errorCode;
        public string errorMessage;
    }

    public class ATAdRewardEventArgs : EventArgs
    {
        public string placementId;
    }
}
