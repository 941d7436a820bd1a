/*
 * Starts the Facebook SDK and reports an app activation at launch and on each return to the
 * foreground. When the SDK is not yet initialized, it initializes first and activates in the init
 * callback.
 */
using Facebook.Unity;
using UnityEngine;

public class FacebookManager : MonoBehaviour
{

    private void Awake()
    {
        #region Init

        if (Facebook.Unity.FB.IsInitialized)
        {
            Facebook.Unity.FB.ActivateApp();
        }
        else
        {
            Facebook.Unity.FB.Init(() =>
            {
                Facebook.Unity.FB.ActivateApp();
            });
        }
        #endregion
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        #region Init
        // pauseStatus is false on resume.
        if (!pauseStatus)
        {
            if (Facebook.Unity.FB.IsInitialized)
            {
                Facebook.Unity.FB.ActivateApp();
            }
            else
            {
                Facebook.Unity.FB.Init(() =>
                {
                    Facebook.Unity.FB.ActivateApp();
                });
            }
        }
        #endregion
    }
}
