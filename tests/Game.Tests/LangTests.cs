/*
 * Checks the language table: texts with arguments, the marking of missing keys, and the language
 * taken from the system or the settings.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LangTests : Fresh
    {
        [Fact]
        public void TableGivesTextsWithArgumentsAndMarksMissingKeys()
        {
            LangLoad.WriteHashtable("ENGLISH");
            Assert.Equal("Distance: 12 m", Lang.Get("profile_score_allkm", "12"));
            Assert.Equal("Tuning", Lang.Get("tuning"));
            // A missing key comes back as its name after #_, with or without arguments.
            Assert.Equal("#_no_such_key", Lang.Get("no_such_key"));
            Assert.Equal("#_no_such_key", Lang.Get("no_such_key", "1"));
        }

        [Fact]
        public void SystemLanguageIsSavedAndUnknownOnesFallBackToEnglish()
        {
            // No "data" pref yet: the language comes from the system and is written to the settings.
            PrefsJSON.EncodeTextMD5(new SimpleJSON.JSONClass());
            // A Russian system language is written to the settings as RUSSIAN.
            Application.systemLanguage = SystemLanguage.Russian;
            LangLoad.WriteHashtable();
            Assert.Equal("RUSSIAN", PrefsJSON.GetString("settings", "language"));
            Assert.Equal("Tuning", Lang.Get("tuning"));

            // An unknown saved language falls back to the English texts.
            PrefsJSON.Set("settings", "language", "KLINGON");
            LangLoad.WriteHashtable();
            Assert.Equal("Shop", Lang.Get("donate"));
        }
    }
}
