/*
 * Boots the game through the test host and checks first and later launches: the seeded save
 * values, the launch counter in PlayerPrefs, the loading scene shown before the menu, rejection of
 * a save changed outside the game, and localized texts falling back to English. Each test starts
 * from the Fresh base and drives the game only by stepping the player loop and clicking named
 * objects.
 */
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class StartTests : Fresh
    {
        [Fact]
        public void FirstStartCreatesTheSaveAndReachesTheMenuThroughTheLoadingScreen()
        {
            Boot();
            // After a hundred frames the save must already be seeded while the loading scene is
            // still active; only the click below moves on to the menu.
            PlayerLoop.Run(100);
            Assert.Equal("scene_Load", SceneManager.GetActiveScene().name);
            Assert.Equal(1000, PrefsJSON.GetInt("player", "money"));
            Assert.True(PrefsJSON.GetBool("cars", "3", "isBuy"));
            Assert.False(PrefsJSON.GetBool("cars", "4", "isBuy"));
            Assert.Equal(1, PlayerPrefs.GetInt("launch"));

            Exec("click ButtonLoad");
            PlayerLoop.Run(300);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            // The seeded 1000 coins are shown with a space as thousands separator, while 700 later
            // is shown without one.
            Assert.Equal("1 000", Show("ui_moneycount"));
            Assert.Equal("Sedan", Show("ui_Titile"));
            Assert.Empty(PlayerLoop.Errors);
        }

        [Fact]
        public void SecondStartKeepsTheProgressAndAnEditedSaveIsWiped()
        {
            BootToMenu();
            // Spending 300 of the seeded 1000 must survive the quit, so the next boot shows 700.
            MoneyTransaction.DeleteMoney(300);
            GameHost.Quit();

            BootToMenu();
            Assert.Equal(2, PlayerPrefs.GetInt("launch"));
            Assert.Equal("700", Show("ui_moneycount"));
            // Exactly one "9": key may appear in the saved JSON, so the second boot must not write
            // that entry twice.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(PrefsJSON.GetJSON(), "\"9\":"));
            GameHost.Quit();

            Restart();
            // The save is edited as an outside tool would: decompress, change money, recompress.
            // Booting on it must request a quit and delete the data key.
            SimpleJSON.JSONClass edited = PrefsJSON.DeCompressBase64(PlayerPrefs.GetString("data"));
            edited["player"]["money"] = "999999";
            PlayerPrefs.SetString("data", edited.SaveToCompressedBase64());
            Boot();
            Assert.True(Application.QuitRequested);
            Assert.False(PlayerPrefs.HasKey("data"));
        }

        [Fact]
        public void ScreenTextsComeFromTheTableAndAnUnknownLanguageGivesEnglish()
        {
            Boot();
            // The unknown language code is stored before quitting so the next boot has to read it.
            PrefsJSON.Set("settings", "language", "KLINGON");
            GameHost.Quit();
            BootToMenu();
            Exec("click ui_button_options");
            Assert.Equal("Settings", Show("UI_Options/Title"));
            // No on-screen Text may still carry the #_ marker.
            foreach (Text t in Object.FindObjectsOfType<Text>())
                Assert.DoesNotContain("#_", t.text);
        }
    }
}
