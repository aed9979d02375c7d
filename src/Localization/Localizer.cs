using System;
using System.Collections.Generic;
using System.Globalization;
using ForgeOracle.Plugin.Configuration;

namespace ForgeOracle.Plugin.Localization
{
    /// <summary>
    /// Reads the game language on every refresh, so switching it takes effect without reloading the
    /// plugin. Unknown keys fall back to English and then to the key itself, which keeps a missing
    /// translation visible instead of crashing the panel.
    /// </summary>
    internal sealed class Localizer
    {
        private readonly PluginConfig _config;
        /// <summary>
        /// English until the first Refresh picks the configured or game language.
        /// </summary>
        private Dictionary<string, string> _active = Texts.English;

        public Localizer(PluginConfig config)
        {
            _config = config;
        }

        public int Version { get; private set; }

        public void Refresh()
        {
            // Before the game localization exists, an empty language resolves to English under the
            // automatic option.
            string gameLanguage = global::Localization.instance?.GetSelectedLanguage() ?? string.Empty;
            var resolved = Resolve(_config.Language.Value, gameLanguage);

            // Version moves only on an actual table switch. It feeds the SelectionKey, so an
            // unchanged language never forces a rebuild.
            if (!ReferenceEquals(resolved, _active))
            {
                _active = resolved;
                Version++;
            }
        }

        public string Get(string key)
        {
            if (_active.TryGetValue(key, out string value) || Texts.English.TryGetValue(key, out value))
            {
                return value;
            }
            return key;
        }

        public string Format(string key, params object[] args)
        {
            // Invariant culture formats numbers identically in every language table.
            return string.Format(CultureInfo.InvariantCulture, Get(key), args);
        }

        private static Dictionary<string, string> Resolve(LanguageOption option, string gameLanguage)
        {
            return option switch
            {
                LanguageOption.English => Texts.English,
                LanguageOption.Spanish => Texts.Spanish,
                _ => gameLanguage == "Spanish" ? Texts.Spanish : Texts.English,
            };
        }
    }
}
