/*
 * Exercises purchases and ads against the test store and ad network: unpaid attempts leave coins
 * and ad state alone, a paid coin pack adds coins and posts the ad change request, a VIP receipt
 * pays an extra column at the end of a run, interstitials stay at least thirty seconds apart, and
 * reward and bonus videos pay coins or multiply the run total. Runs end by driving into oncoming
 * traffic, and the results screen is then read back as text.
 */
using System.Linq;
using AppodealAds.Unity.Api;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
    public class StoreTests : Fresh
    {
        [Fact]
        public void ShopShowsTheStoreAndOnlyAPaidPurchaseAddsCoins()
        {
            BootToMenu();
            Exec("click ui_button_donate");
            Assert.Equal("UI_Donate", Object.FindObjectOfType<cs_menuui>().WindowUI);
            Assert.Equal("5000", Show("money_1/Title"));
            Assert.Equal("$0.99", Show("money_1/Price"));
            Assert.Equal("$2.99", Show("vip/Price"));

            // Neither item is marked paid, so both clicks are recorded as attempts while coins
            // stay at 1000 and VIP and ad flags are unchanged.
            Exec("click money_1");
            Exec("click vip");
            Assert.Equal(new[] { "money_1", "vip" }, Store.Attempts);
            Assert.Equal(1000, MoneyTransaction.GetMoney());
            Assert.False(PurchaseManagerGS.Instance.isVip);
            Assert.True(PurchaseManagerGS.Instance.isShowAds);
            Assert.DoesNotContain(WWW.Requests, u => u.Contains("RTDO_changeads.php"));

            Store.MarkPaid("money_2");
            Exec("click money_2");
            // Marking money_2 paid lets the click succeed: 1000 + 15000 = 16000, and the purchase
            // also turns ads off through the RTDO_changeads.php request.
            Assert.Equal(16000, MoneyTransaction.GetMoney());
            Assert.Contains(WWW.Requests, u => u.Contains("RTDO_changeads.php?deviceid="));
            Assert.False(PurchaseManagerGS.Instance.isShowAds);
        }

        [Fact]
        public void VipReceiptPaysTheVipColumnAndStopsAds()
        {
            // The receipt is marked paid before boot, so VIP must be applied during startup,
            // setting the subPrem rule and moving ui_premium to y near 0.
            Store.MarkPaid("vip");
            BootToMenu();
            Assert.True(PurchaseManagerGS.Instance.isVip);
            Assert.True(Appodeal.Rules["subPrem"]);
            Assert.True(GameObject.Find("ui_premium").GetComponent<RectTransform>().anchoredPosition.y < 0.1f);

            StartRun(boot: false);
            int money = MoneyTransaction.GetMoney();
            DriveIntoOncomingTraffic();
            int vipTotal = int.Parse(Show("TotalVip"));
            Assert.True(vipTotal > int.Parse(Show("Total")));
            // Only the VIP total is credited: the money before the run plus TotalVip, which must
            // exceed the plain Total.
            Assert.Equal(money + vipTotal, MoneyTransaction.GetMoney());
            // A VIP run must end without an interstitial.
            Assert.DoesNotContain("interstitial", Appodeal.Shown);
        }

        [Fact]
        public void InterstitialsKeepThirtySecondsApart()
        {
            StartRun();
            // Real time must pass 31 seconds before the first pause shows an interstitial; the
            // pause 200 frames later shows none, and the pause after 62 seconds shows the second.
            PlayerLoop.RunUntil(() => Time.realtimeSinceStartup > 31, 2000);
            Exec("click PauseButton");
            Assert.Single(Appodeal.Shown, "interstitial");
            Exec("click ResumeButton");
            PlayerLoop.Run(200);
            Exec("click PauseButton");
            Assert.Single(Appodeal.Shown, "interstitial");
            Exec("click ResumeButton");
            PlayerLoop.RunUntil(() => Time.realtimeSinceStartup > 62, 2000);
            Exec("click PauseButton");
            Assert.Equal(2, Appodeal.Shown.Count(s => s == "interstitial"));
        }

        /// <summary>The sum of the results rows' prices as the screen shows them when the run ends.</summary>
        static int ShownPrices()
        {
            // Parses the third child of each row under Rows as an integer, so any price that is
            // not plain digits throws.
            return GameObject.Find("Rows").transform.Cast<Transform>().Sum(r => int.Parse(r.GetChild(2).GetComponent<UnityEngine.UI.Text>().text));
        }

        [Fact]
        public void RewardAndBonusVideosPay()
        {
            BootToMenu();
            Exec("click ui_button_reward");
            // One reward video adds Appodeal.RewardAmount to the starting 1000.
            Assert.Equal(1000 + Appodeal.RewardAmount, MoneyTransaction.GetMoney());

            Exec("click ui_button_bonus");
            Assert.True(DataTransfer.Inst.isBonus);
            // A second bonus click while the bonus is active pays a reward instead of stacking, so
            // the balance reaches 1000 plus two rewards.
            Exec("click ui_button_bonus");
            Assert.Equal("The bonus is already active, you get coins instead", Show("PopUp/Message"));
            Assert.Equal(1000 + 2 * Appodeal.RewardAmount, MoneyTransaction.GetMoney());

            StartRun(boot: false);
            int money = MoneyTransaction.GetMoney();
            DriveIntoOncomingTraffic();
            int plain = ShownPrices();
            // With the bonus the total is the rows' sum times 1.3, truncated: rows summing to 101
            // give (int)131.3 = 131. The bonus is then used up.
            Assert.Equal((int)(plain * 1.3f), int.Parse(Show("Total")));
            Assert.False(DataTransfer.Inst.isBonus);
            Assert.Equal("active", Show("BonusVisual"));

            Exec("click ScoreRestartButton");
            PlayerLoop.Run(270);
            DriveIntoOncomingTraffic();
            plain = ShownPrices();
            // After a restart the bonus is gone, so the total equals the rows' sum.
            Assert.Equal(plain, int.Parse(Show("Total")));
            money = MoneyTransaction.GetMoney();
            Exec("click BonusButton");
            // The bonus button doubles the shown total but credits only the added half, so the
            // balance grows by plain.
            Assert.Equal(2 * plain, int.Parse(Show("Total")));
            Assert.Equal(money + plain, MoneyTransaction.GetMoney());
        }
    }
}
