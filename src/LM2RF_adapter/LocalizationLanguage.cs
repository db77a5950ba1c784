/*
 * Keeps the chosen UI language and serves its translated strings. A lazily created singleton reads
 * the saved choice from the current user's registry and loads the matching embedded JSON file.
 * That JSON is flattened into a key-to-value map, where each value is a string or a string array.
 * Callers look up dotted key paths directly, through the section helpers, or through the string
 * extension methods. SetLanguage persists a new choice, reloads the map and then raises
 * LanguageChanged.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Text.Json;

namespace LM2RF_adapter
{
    public class LocalizationLanguage
    {
        private const string LanguageIndexValue = "M2RFAdapter_AppLanguage";
        private const string LanguageCodeValue = "M2RFAdapter_AppLanguageCode";
        private static readonly object _lock = new object();
        /// <summary>
        /// Created on first access with double-checked locking, so concurrent first reads share one
        /// instance; the constructor is private.
        /// </summary>
        private static LocalizationLanguage _instance;
        public static LocalizationLanguage Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new LocalizationLanguage();
                        }
                    }
                }
                return _instance;
            }
        }
        /// <summary>
        /// An entry's position is the byte index stored in _currentLanguage and in the registry;
        /// entry 0 is the fallback when no usable saved choice exists.
        /// </summary>
        public readonly (string Title, string Code, string HelpFile)[] AvailableLanguages = 
        {
            ("简体中文", "zh-Hans", "Help_CN.htm"),
            ("繁體中文", "zh-Hant", "Help_ZHT.htm"),
            ("English", "en", "Help_EN.htm"),
            ("日本語", "ja", "Help_JA.htm"),
            ("Deutsch", "de", "Help_DE.htm"),
            ("Français", "fr", "Help_FR.htm"),
            ("Italiano", "it", "Help_IT.htm"),
            ("Español", "es", "Help_ES.htm"),
            ("한국어", "ko", "Help_KO.htm"),
            ("Português", "pt", "Help_PT.htm"),
            ("Nederlands", "nl", "Help_NL.htm"),
            ("Русский", "ru", "Help_RU.htm"),
            ("Polski", "pl", "Help_PL.htm"),
            ("Svenska", "sv", "Help_SV.htm"),
            ("Bahasa Indonesia", "id", "Help_ID.htm"),
            ("ไทย", "th", "Help_TH.htm")
        };
        /// <summary>
        /// Maps an index saved under the older ordering to a language code. For example, legacy
        /// index 8 is "zh-Hant", which IndexOfCode resolves to position 1 here.
        /// </summary>
        private static readonly string[] LegacyLanguageOrder =
        {
            "zh-Hans", "en", "ja", "de", "fr", "it", "es", "ko", "zh-Hant", "pt", "nl", "ru", "pl", "sv", "id", "th"
        };
        /// <summary>
        /// A byte, so it is never negative; accessors still bound-check it against
        /// AvailableLanguages.
        /// </summary>
        private byte _currentLanguage;
        public event EventHandler<string> LanguageChanged;
        /// <summary>
        /// Flattened keys such as "app.name" map to a string, or to a string[] for JSON arrays.
        /// </summary>
        private Dictionary<string, object> _localizationData = new Dictionary<string, object>();
        private LocalizationLanguage()
        {
            try
            {
                var savedCode = Registry.CurrentUser.GetValue(LanguageCodeValue, null);
                // A saved code not in AvailableLanguages yields -1 and falls through to the legacy
                // index path.
                int codeIdx = savedCode is null ? -1 : IndexOfCode(savedCode.ToString());
                if (codeIdx >= 0)
                {
                    _currentLanguage = (byte)codeIdx;
                }
                else
                {
                    var savedIndex = Registry.CurrentUser.GetValue(LanguageIndexValue, null);
                    // A legacy value that is not an int or is out of range leaves the default
                    // index 0.
                    if (savedIndex is int idx && idx >= 0 && idx < LegacyLanguageOrder.Length)
                    {
                        int mapped = IndexOfCode(LegacyLanguageOrder[idx]);
                        if (mapped >= 0) _currentLanguage = (byte)mapped;
                    }
                    // When any legacy value existed, both values are rewritten with the resolved
                    // language, so the next start finds a valid code first.
                    if (savedIndex != null)
                    {
                        Registry.CurrentUser.SetValue(LanguageCodeValue, AvailableLanguages[_currentLanguage].Code);
                        Registry.CurrentUser.SetValue(LanguageIndexValue, (int)_currentLanguage);
                    }
                }
            }
            catch
            {
                // Any registry failure falls back to the first language.
                _currentLanguage = 0;
            }
            // Runs on every construction, so the map is filled before Instance is first returned.
            LoadLanguage(_currentLanguage);
        }
        private int IndexOfCode(string code)
        {
            for (int i = 0; i < AvailableLanguages.Length; i++)
                if (string.Equals(AvailableLanguages[i].Code, code, StringComparison.Ordinal))
                    return i;
            return -1;
        }

        // Help HTML file matching the current language (falls back to the first language).
        public string HelpFileName()
        {
            int idx = _currentLanguage;
            if (idx < 0 || idx >= AvailableLanguages.Length) idx = 0;
            return AvailableLanguages[idx].HelpFile;
        }
        /// <summary>
        /// Returns the index into AvailableLanguages, not the legacy ordering.
        /// </summary>
        public byte GetCurrentLanguage()
        {
            return _currentLanguage;
        }
        public string GetCurrentLanguageCode()
        {
            int idx = _currentLanguage;
            if (idx >= 0 && idx < AvailableLanguages.Length)
                return AvailableLanguages[idx].Code;
            // Reached only if the index is out of range; it equals entry 0's code.
            return "zh-Hans";
        }
        public void SetLanguage(byte languageIndex)
        {
            int idx = languageIndex;
            // Out-of-range indexes are ignored with no event and no state change.
            if (idx < 0 || idx >= AvailableLanguages.Length) return;
            _currentLanguage = languageIndex;
            // Registry write failures are swallowed, so the in-memory switch still happens even
            // when nothing is persisted.
            try
            {
                Registry.CurrentUser.SetValue(LanguageIndexValue, idx);
                Registry.CurrentUser.SetValue(LanguageCodeValue, AvailableLanguages[idx].Code);
            }
            catch (Exception)
            {
            }
            // Reloads before raising the event, so handlers that re-read strings get the new
            // language.
            LoadLanguage(languageIndex);
            string languageTitle = AvailableLanguages[idx].Title;
            LanguageChanged?.Invoke(this, languageTitle);
        }
        private void LoadLanguage(byte languageIndex)
        {
            int idx = languageIndex;
            if (idx < 0 || idx >= AvailableLanguages.Length) return;
            string langCode = AvailableLanguages[idx].Code;

            try
            {
                string jsonContent = EmbeddedAssets.ReadAllText(langCode + ".json");
                // If the file is absent, the previous language's strings stay loaded.
                if (jsonContent == null) return;

                using (var jsonDoc = JsonDocument.Parse(jsonContent))
                {
                    // Cleared only after a successful parse, so malformed JSON also keeps the
                    // previous strings.
                    _localizationData.Clear();
                    LoadJsonData(jsonDoc.RootElement, "");
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Recursively flattens objects into dotted keys. For example, {"app":{"name":"X"}} stores
        /// "app.name" = "X". Numbers, booleans and nulls are skipped. A later duplicate key
        /// overwrites an earlier one.
        /// </summary>
        private void LoadJsonData(JsonElement element, string prefix)
        {
            if (element.ValueKind == JsonValueKind.Object)
            {
                foreach (var property in element.EnumerateObject())
                {
                    var key = string.IsNullOrEmpty(prefix) ? property.Name : $"{prefix}.{property.Name}";
                    
                    if (property.Value.ValueKind == JsonValueKind.String)
                    {
                        _localizationData[key] = property.Value.GetString();
                    }
                    else if (property.Value.ValueKind == JsonValueKind.Array)
                    {
                        var list = new List<string>();
                        // Non-string array items are dropped, so [1,"a"] stores ["a"].
                        foreach (var item in property.Value.EnumerateArray())
                        {
                            if (item.ValueKind == JsonValueKind.String)
                            {
                                list.Add(item.GetString());
                            }
                        }
                        _localizationData[key] = list.ToArray();
                    }
                    else if (property.Value.ValueKind == JsonValueKind.Object)
                    {
                        LoadJsonData(property.Value, key);
                    }
                }
            }
        }
        /// <summary>
        /// An array value yields its first element. A missing key or an empty array returns
        /// defaultValue, or keyPath itself when defaultValue is empty. For example, a missing
        /// "messages.x" returns "messages.x".
        /// </summary>
        public string LocalizedString(string keyPath, string defaultValue = "")
        {
            if (_localizationData.TryGetValue(keyPath, out var value))
            {
                if (value is string str)
                {
                    return str;
                }
                if (value is string[] array && array.Length > 0)
                {
                    return array[0];
                }
            }
            return string.IsNullOrEmpty(defaultValue) ? keyPath : defaultValue;
        }
        public string LocalizedString(string keyPath, params object[] args)
        {
            // Resolves to the defaulted overload above, so a missing key gives back keyPath as the
            // template.
            string template = LocalizedString(keyPath);
            if (args != null && args.Length > 0)
            {
                try
                {
                    // A template with bad placeholders, such as "{2}" with two args, throws; the
                    // catch then returns it unformatted.
                    return string.Format(template, args);
                }
                catch
                {
                    return template;
                }
            }
            return template;
        }
        /// <summary>
        /// Returns the "aperture_values" array only when it was loaded from a JSON array; a plain
        /// string under that key gives an empty array.
        /// </summary>
        public string[] GetApertureValues()
        {
            if (_localizationData.TryGetValue("aperture_values", out var value) && value is string[] array)
            {
                return array;
            }
            return Array.Empty<string>();
        }
        public string GetLensModelTemplate()
        {
            // The default is used only when "lens_model_template" is missing or empty in the
            // loaded file.
            return LocalizedString("lens_model_template", "Lecia{0}mm {1}");
        }
        public string FormatLensModel(string focalLength, string aperture)
        {
            string template = GetLensModelTemplate();
            // Plain Replace is used instead of string.Format, so other braces in the template pass
            // through and cannot throw. For example, "Lecia{0}mm {1}" with "50" and "f/2" gives
            // "Lecia50mm f/2".
            return template.Replace("{0}", focalLength).Replace("{1}", aperture);
        }
        /// <summary>
        /// These helpers pass an empty default, so a missing entry shows its full key path, such as
        /// "app.name".
        /// </summary>
        public string AppName()
        {
            return LocalizedString("app.name", "");
        }
        public string WindowTitle()
        {
            return LocalizedString("app.window_title", "");
        }
        public string AppConfirmExit()
        {
            return LocalizedString("app.confirm_exit", "");
        }
        /// <summary>
        /// The section helpers prefix the key with a JSON section name; the args overloads format
        /// through the params lookup.
        /// </summary>
        public string ButtonTitle(string key)
        {
            return LocalizedString($"buttons.{key}", "");
        }
        public string ButtonTitle(string key, params object[] args)
        {
            return LocalizedString($"buttons.{key}", args);
        }
        public string LabelText(string key)
        {
            return LocalizedString($"labels.{key}", "");
        }
        public string LabelText(string key, params object[] args)
        {
            return LocalizedString($"labels.{key}", args);
        }
        public string LensLabel(string key)
        {
            return LocalizedString($"lens.{key}", "");
        }
        public string LensLabel(string key, params object[] args)
        {
            return LocalizedString($"lens.{key}", args);
        }
        public string Message(string key)
        {
            return LocalizedString($"messages.{key}", "");
        }
        public string Message(string key, params object[] args)
        {
            return LocalizedString($"messages.{key}", args);
        }
        public string Placeholder(string key)
        {
            return LocalizedString($"placeholder.{key}", "");
        }
        public string Placeholder(string key, params object[] args)
        {
            return LocalizedString($"placeholder.{key}", args);
        }
    }
    public static class StringExtensions
    {
        /// <summary>
        /// Treats the string itself as a key path. The first call anywhere builds the singleton,
        /// which reads the registry and loads the JSON.
        /// </summary>
        public static string Localized(this string key)
        {
            return LocalizationLanguage.Instance.LocalizedString(key);
        }
        public static string Localized(this string key, params object[] arguments)
        {
            return LocalizationLanguage.Instance.LocalizedString(key, arguments);
        }
    }
}
