using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;
using watchdog2.UI.lang;

namespace watchdog2.Tests
{
    public class language_tests
    {
        private const string LIST = "[{\"short\":\"de\",\"version\":2,\"group\":\"v1\"}]";
        private const string GERMAN = "{\"version\":2,\"entries\":{\"GEN00001\":\"Beenden\",\"GEN00002\":\"Gut\"}}";

        public language_tests()
        {
            test_env.enter_temp_dir();
            // as at a new start: the list is fetched again and the language chosen anew
            foreach (string field in new[] { "_lang_avail", "_init" })
                typeof(language).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, field == "_init" ? (object)false : null);
        }

        [Fact]
        public void text_comes_in_the_chosen_language_and_falls_back_to_English()
        {
            test_env.serve("/lang/languages.json", LIST);
            test_env.serve("/lang/v1/de.json", GERMAN);
            Directory.CreateDirectory("lang");
            NET.data.lang.SaveLanguageFile("lang/de.json", 1, new Dictionary<string, string>() { { "GEN00001", "Alt" } }, true);
            config.ConfigSet_Language("de");

            // the list's version 2 is newer than the local file's 1
            Assert.Equal("Beenden", language.GetText("GEN00001"));
            Assert.Equal("Cancel", language.GetText("GEN00003"));
            Assert.Equal("__MissTR:NOPE0001", language.GetText("NOPE0001"));
            Assert.Equal("de", language.GetCurrentLanguageTwoLetterISO());
            NET.data.lang.GetLanguage("lang/de.json", null, out int version, true);
            Assert.Equal(2, version);

            test_env.served.Clear();
            language.ChangeLanguage("en");
            Assert.Equal("Exit", language.GetText("GEN00001"));
            Assert.Equal("en", language.GetCurrentLanguageTwoLetterISO());
            // the saved file serves while it is as new as the list's
            language.ChangeLanguage("de");
            Assert.Equal("Gut", language.GetText("GEN00002"));
            Assert.Equal("de", config.ConfigGet_Language());
        }

        [Fact]
        public void no_list_or_a_language_it_lacks_gives_English()
        {
            config.ConfigSet_Language("de");
            Assert.Equal("Exit", language.GetText("GEN00001"));
            Assert.Equal("en", config.ConfigGet_Language());

            test_env.serve("/lang/languages.json", LIST);
            language.ChangeLanguage("fr");
            Assert.Equal("en", language.GetCurrentLanguageTwoLetterISO());
            Assert.Equal("en", config.ConfigGet_Language());
            Assert.Single(language.GetAvailableLanguages());
        }

        [Fact]
        public void dumplang_writes_the_English_set_or_the_loaded_language_with_its_misses()
        {
            config.ConfigSet_Language("en");
            Assert.Contains("dump_en.json", test_env.run_admin("--dumplang"));
            Dictionary<string, string> english = NET.data.lang.GetLanguage("dump_en.json", null, out int version, true);
            Assert.Equal(7, version);
            Assert.Equal("Exit", english["GEN00001"]);

            test_env.serve("/lang/languages.json", LIST);
            test_env.serve("/lang/v1/de.json", GERMAN);
            language.ChangeLanguage("de");
            string output = test_env.run_admin("--dumplang");
            Assert.Contains("Total misses: " + (english.Count - 2), output);
            Dictionary<string, string> german = NET.data.lang.GetLanguage("dump_de.json", null, out version, true);
            Assert.Equal(english.Count, german.Count);
            Assert.Equal("Beenden", german["GEN00001"]);
            Assert.Equal("Cancel", german["GEN00003"]);
        }

        [Fact]
        public void portrtf_turns_a_text_file_into_one_quoted_string()
        {
            File.WriteAllText("in.txt", "a\\b\"c\r\nd");
            test_env.run_admin("--portrtf", "in.txt", "out.txt");
            Assert.Equal("\"a\\\\bc d\"", File.ReadAllText("out.txt"));
        }
    }
}
