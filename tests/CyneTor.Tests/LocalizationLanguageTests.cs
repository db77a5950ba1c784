/*
 * Checks the language singleton. Every language file must load a distinct title and the same
 * aperture values. A choice is saved to the current user's registry and read back by a new
 * instance, and an index saved in the old order is migrated to a language code. LanguageChanged
 * fires only after the new texts are loaded. The base class snapshots the current language and
 * both registry values when a test object is built and restores them on disposal, so each test can
 * overwrite them freely.
 */
using System;
using System.Collections.Generic;
using LM2RF_adapter;
using Microsoft.Win32;
using Xunit;

// The tests share LocalizationLanguage.Instance and the registry's saved language.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyneTor.Tests
{
    /// <summary>
    /// Puts the saved language values and the current language back after each test.
    /// </summary>
    public abstract class SavedLanguageTest : IDisposable
    {
        /// <summary>
        /// Value names under HKEY_CURRENT_USER: one holds the saved index, the other the saved
        /// language code.
        /// </summary>
        protected const string IndexValue = "M2RFAdapter_AppLanguage";
        protected const string CodeValue = "M2RFAdapter_AppLanguageCode";
        protected readonly LocalizationLanguage language = LocalizationLanguage.Instance;
        /// <summary>
        /// xUnit builds a new test object for each test, so these snapshots are taken before each
        /// test runs.
        /// </summary>
        private readonly byte current = LocalizationLanguage.Instance.GetCurrentLanguage();
        /// <summary>
        /// Null when the value does not exist yet.
        /// </summary>
        private readonly object savedIndex = Registry.CurrentUser.GetValue(IndexValue);
        private readonly object savedCode = Registry.CurrentUser.GetValue(CodeValue);

        /// <summary>
        /// Calls the non-public constructor by reflection, giving an instance that reads the saved
        /// values anew instead of reusing the singleton.
        /// </summary>
        protected static LocalizationLanguage FreshLanguage()
        {
            return (LocalizationLanguage)Activator.CreateInstance(typeof(LocalizationLanguage), nonPublic: true);
        }

        public void Dispose()
        {
            // The language is reset first because setting it saves to the registry, and the
            // registry restore that follows must have the last word.
            language.SetLanguage(current);
            Restore(IndexValue, savedIndex);
            Restore(CodeValue, savedCode);
        }

        private static void Restore(string name, object value)
        {
            // A value that was absent before is deleted again; false keeps an already missing
            // value from throwing.
            if (value == null) Registry.CurrentUser.DeleteValue(name, false);
            else Registry.CurrentUser.SetValue(name, value);
        }
    }

    public class LocalizationLanguageTests : SavedLanguageTest
    {
        [Fact]
        public void Every_language_file_loads_its_own_title_and_the_shared_aperture_values()
        {
            var titles = new HashSet<string>();
            language.SetLanguage(0);
            // Copied so the later comparisons run against the values loaded for language 0.
            string[] apertures = (string[])language.GetApertureValues().Clone();
            Assert.NotEmpty(apertures);
            for (byte i = 0; i < language.AvailableLanguages.Length; i++)
            {
                language.SetLanguage(i);
                // Fails if the title comes back as its own lookup key.
                Assert.NotEqual("app.window_title", language.WindowTitle());
                // The language code becomes the failure message when two languages share a title.
                Assert.True(titles.Add(language.WindowTitle()), language.AvailableLanguages[i].Code);
                Assert.Equal(apertures, language.GetApertureValues());
            }
            Assert.Equal(16, titles.Count);
        }

        [Fact]
        public void A_saved_choice_is_read_back_by_a_fresh_instance()
        {
            // Index 4 is stored under the code de.
            language.SetLanguage(4);
            Assert.Equal(4, FreshLanguage().GetCurrentLanguage());
            Assert.Equal("de", Registry.CurrentUser.GetValue(CodeValue));
        }

        [Fact]
        public void An_old_saved_index_migrates_through_the_legacy_order()
        {
            // Leaves only the index value, with no code saved beside it.
            Registry.CurrentUser.DeleteValue(CodeValue, false);
            Registry.CurrentUser.SetValue(IndexValue, 8);
            // A fresh instance maps index 8 to index 1, writes the code zh-Hant and rewrites the
            // index.
            Assert.Equal(1, FreshLanguage().GetCurrentLanguage());
            Assert.Equal("zh-Hant", Registry.CurrentUser.GetValue(CodeValue));
            Assert.Equal(1, Registry.CurrentUser.GetValue(IndexValue));
        }

        [Fact]
        public void LanguageChanged_carries_the_title_after_the_text_is_loaded()
        {
            string received = null, title = null;
            // The title is read inside the handler, which proves the text has already switched
            // when the event fires.
            EventHandler<string> handler = (sender, languageTitle) => { received = languageTitle; title = language.WindowTitle(); };
            language.LanguageChanged += handler;
            try
            {
                language.SetLanguage(3);
            }
            finally
            {
                language.LanguageChanged -= handler;
            }
            Assert.Equal("日本語", received);
            Assert.Equal("CyneTor レンズアダプター書き込みツール", title);
        }
    }
}
