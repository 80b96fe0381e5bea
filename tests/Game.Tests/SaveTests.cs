/*
 * Checks the save layer: PrefsJSON values kept in the data pref survive a Restart, and Add and
 * Remove behave on existing and new keys. A save edited outside the game is wiped on the next
 * boot, and MoneyTransaction keeps the balance in range. NewSave builds a fresh save through
 * cs_updategame before most tests.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SaveTests : Fresh
    {
        static void NewSave()
        {
            // CreateJSON builds the save before UpdateJSON runs. Running UpdateJSON again later on
            // a new object must keep values already set.
            cs_updategame update = new GameObject("first").AddComponent<cs_updategame>();
            update.CreateJSON();
            update.UpdateJSON();
        }

        [Fact]
        public void SaveGoesThroughTheCompressedDataPref()
        {
            NewSave();
            PrefsJSON.Set("player", "stats", "totalDistance", "12.5");
            // The raw data pref is kept so the restart can be shown to leave it unchanged. Missing
            // keys then read as empty, 0 or false.
            string stored = PlayerPrefs.GetString("data");

            Restart();
            Assert.Equal(stored, PlayerPrefs.GetString("data"));
            Assert.Equal(12.5f, PrefsJSON.GetFloat("player", "stats", "totalDistance"));
            Assert.True(PrefsJSON.GetBool("cars", "3", "isBuy"));
            Assert.Equal("406EA6FF", PrefsJSON.GetString("cars", "3", "color"));
            Assert.Equal(string.Empty, PrefsJSON.GetString("player", "nothing"));
            Assert.Equal(0, PrefsJSON.GetInt("nothing", "at", "all"));
            Assert.False(PrefsJSON.GetBool("cars", "42", "isBuy"));
        }

        [Fact]
        public void AddKeepsAnExistingValueAndRemoveDrops()
        {
            NewSave();
            PrefsJSON.Set("cars", "5", "isBuy", "true");
            new GameObject("again").AddComponent<cs_updategame>().UpdateJSON();
            Assert.True(PrefsJSON.GetBool("cars", "5", "isBuy"));

            // Add leaves the existing asset key as it is, so it still reads empty, but it creates
            // newkey. Remove drops the whole car 5 entry, so its fields read 0 and "5" is gone
            // from the JSON.
            PrefsJSON.Add("player", "asset", "77");
            PrefsJSON.Add("player", "newkey", "x");
            Assert.Equal(string.Empty, PrefsJSON.GetString("player", "asset"));
            Assert.Equal("x", PrefsJSON.GetString("player", "newkey"));

            PrefsJSON.Remove("cars", "5");
            Assert.Equal(0, PrefsJSON.GetInt("cars", "5", "tunspeed"));
            Assert.DoesNotContain("\"5\":{", PrefsJSON.GetJSON());
        }

        [Fact]
        public void HashCheckWipesASaveEditedOutsideTheGame()
        {
            // A boot followed by a quit leaves a save whose check passes after Restart. Setting
            // money directly then makes the next boot delete data and request a quit, with no
            // errors.
            Boot();
            PlayerLoop.Run(5);
            Host.GameHost.Quit();
            Restart();
            Assert.True(PrefsJSON.Md5Check("check"));

            PrefsJSON.Set("player", "money", "999999");
            Boot();
            PlayerLoop.Run(5);
            Assert.False(PlayerPrefs.HasKey("data"));
            Assert.True(Application.QuitRequested);
            Assert.Empty(PlayerLoop.Errors);
        }

        [Fact]
        public void MoneyIsAddedAndTakenButNeverBelowZero()
        {
            NewSave();
            // Starting from 1000, adding 250 gives 1250 and taking 1200 leaves 50. Taking 51 is
            // refused and leaves 50 both in memory and in the save.
            Assert.Equal(1000, MoneyTransaction.GetMoney());
            Assert.True(MoneyTransaction.AddMoney(250));
            Assert.True(MoneyTransaction.DeleteMoney(1200));
            Assert.Equal(50, MoneyTransaction.GetMoney());
            Assert.False(MoneyTransaction.DeleteMoney(51));
            Assert.Equal(50, MoneyTransaction.GetMoney());
            Assert.Equal(50, PrefsJSON.GetInt("player", "money"));
        }

        [Fact]
        public void MoneyCheckCatchesAnEditedBalance()
        {
            NewSave();
            // Adding 9000 to 1000 gives 10000. After the edit to 500000, AddMoney(0) must leave a
            // balance between 5000 and 9000, and the saved money must match it.
            MoneyTransaction.AddMoney(9000);
            Restart();
            // The balance is edited, the control value beside it is not.
            PrefsJSON.Set("player", "money", "500000");
            MoneyTransaction.AddMoney(0);
            int money = MoneyTransaction.GetMoney();
            Assert.InRange(money, 10000 - 5000, 10000 - 1000);
            Assert.Equal(money, PrefsJSON.GetInt("player", "money"));
        }
    }
}
