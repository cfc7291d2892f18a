// Stand-in for the AdMob banner plugin, an ad service: no banner is served here.
using System;

public static class AdBannerObserver {

    public static void Initialize (string publisherId, string testDeviceId, float refresh) {
        Console.WriteLine ("AdBannerObserver: no ad banner is served here (ad service stand-in)");
    }
}
