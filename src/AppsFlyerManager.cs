using UnityEngine;



public class AppsFlyerManager : Singleton<AppsFlyerManager>
{

    public string AppsFlyersKey = string.Empty;

    [Header("Set the iOS app ID here with digits only, without the 'id' prefix.")]
    public string iOSAppID = string.Empty;

    [Header("The Android package name. Like com.company.appname")]
    public string AndroidPackageName = string.Empty;


    // Use this for initialization

    void Start()
    {

        // Nothing is set up without a key.
        if (!string.IsNullOrEmpty(AppsFlyersKey))
        {

            AppsFlyer.setAppsFlyerKey(AppsFlyersKey);

            // Init only runs when the platform's app ID is also given: the iOS app ID on an
            // iPhone, the Android package name elsewhere.
            string appID = Application.platform == RuntimePlatform.IPhonePlayer ? iOSAppID : AndroidPackageName;
            if (!string.IsNullOrEmpty(appID))
            {

                AppsFlyer.setAppID(appID);

                AppsFlyer.init(AppsFlyersKey, "AppsFlyerTrackerCallbacks");

            }
        }
    }



    // Update is called once per frame

    void Update()
    {



    }

}
