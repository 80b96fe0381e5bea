/*
 * Wraps the Appodeal ad SDK. On start it initializes rewarded video and interstitial ads and
 * registers this object as the listener for both. Interstitials are shown only while the purchase
 * manager allows ads and a cooldown has run out. When a rewarded video finishes, its placement
 * name decides whether the player gets the game bonus or currency through MoneyTransaction. It
 * also passes in-app purchase tracking and custom targeting rules on to the SDK.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

class AppodealManager : MonoBehaviour, AppodealAds.Unity.Common.IRewardedVideoAdListener, AppodealAds.Unity.Common.IInterstitialAdListener
{
    public static AppodealManager Inst = new AppodealManager();

    Score Score;
    float oldTime;
    string appKey = "YOUR_APPODEAL_APP_KEY";

    float timeForShow = 30;

    Score score
    {
        get
        {
            return Score;
        }
        set
        {
            Score = value;
        }
    }

    private void Start()
    {
        // Setting oldTime 20 seconds ahead delays the first interstitial. With timeForShow at 30,
        // one started at t0 can first show at t0 + 50.
        oldTime = Time.realtimeSinceStartup + 20;

        AppodealAds.Unity.Api.Appodeal.disableLocationPermissionCheck();
        AppodealAds.Unity.Api.Appodeal.initialize(appKey, AppodealAds.Unity.Api.Appodeal.REWARDED_VIDEO | AppodealAds.Unity.Api.Appodeal.INTERSTITIAL);

        // After these calls the SDK reports ad events to the on... methods below. Only
        // onRewardedVideoFinished acts on them.
        AppodealAds.Unity.Api.Appodeal.setRewardedVideoCallbacks(this);
        AppodealAds.Unity.Api.Appodeal.setInterstitialCallbacks(this);
    }

    public void SetScoreInGame(Score _score)
    {
        score = _score;
    }

    public void ShowFullScreen()
    {
        if (PurchaseManagerGS.Instance.isShowAds)
        {
            // The timer is reset only when an ad is actually requested. A call that is too early
            // or has ads disabled leaves the cooldown running.
            if (Time.realtimeSinceStartup - oldTime >= timeForShow)
            {
                oldTime = Time.realtimeSinceStartup;
                AppodealAds.Unity.Api.Appodeal.show(AppodealAds.Unity.Api.Appodeal.INTERSTITIAL);
            }
        }
    }

    public void ShowVideoReward(string placement)
    {
        AppodealAds.Unity.Api.Appodeal.show(AppodealAds.Unity.Api.Appodeal.REWARDED_VIDEO, placement);
    }

    public void onRewardedVideoLoaded() { }
    public void onRewardedVideoFailedToLoad() { }
    public void onRewardedVideoShown() { }
    /// <summary>
    /// A name of "bonus" sets the one-time bonus flag. If the flag was already set, it shows a
    /// popup and pays amount as currency instead. A name of "reward" pays amount, and any other
    /// name only prints.
    /// </summary>
    public void onRewardedVideoFinished(int amount, string name)
    {
        switch (name)
        {
            case "bonus":
                if (DataTransfer.Inst.isBonus == false)
                {
                    DataTransfer.Inst.isBonus = true;
                    if (SceneManager.GetActiveScene().name == "scene_Game")
                    {
                        // A Score object is looked up only in scene_Game; in other scenes only the
                        // flag is set.
                        GameObject.FindObjectOfType<Score>().AddBonus();
                    }
                }
                else
                {
                    cs_PopUp.Show(Lang.Get("donate_name_bonus"), Lang.Get("bonus_is_active"), string.Empty);
                    MoneyTransaction.AddMoney(amount);
                }
                break;
            case "reward":
                MoneyTransaction.AddMoney(amount);
                break;
            default:
                print("default");
                break;
        }
    }
    public void onRewardedVideoClosed(bool finished)
    {
    }

    public void TrackInAppPurchase(double price, string currency)
    {
        AppodealAds.Unity.Api.Appodeal.trackInAppPurchase(price, currency);
    }

    public void SetFilterBool(string nameFilter, bool value)
    {
        // PurchaseManagerGS uses the rule name "subPrem" to tell the SDK whether the player holds
        // the subscription.
        AppodealAds.Unity.Api.Appodeal.setCustomRule(nameFilter, value);
    }

    public void onInterstitialLoaded(bool isPrecache) { }
    public void onInterstitialFailedToLoad() { }
    public void onInterstitialShown() { }
    public void onInterstitialClosed() { }
    public void onInterstitialClicked() { }
}
