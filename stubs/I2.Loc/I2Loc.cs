// Stand-in for I2 Localization (I2.Loc), including the studio's added LocalizationManager.localisationActivated flag:
// languages and translated terms come from LanguageSourceAsset data (content assets, or sources added by the host or a
// test); with none, the only language is "English" and every term translates to itself.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace I2.Loc
{
    /// <summary>One term and its translation in each language of its source, in the source's language order.</summary>
    [Serializable]
    public class TermData
    {
        public string term = "";
        public List<string> translations = new List<string>();
    }

    /// <summary>A language source: its languages and terms. The content JSON fills these fields.</summary>
    public class LanguageSourceAsset : ScriptableObject
    {
        public List<string> languages = new List<string>();
        public List<TermData> terms = new List<TermData>();
    }

    public static class LocalizationManager
    {
        public delegate void OnLocalizeCallback();

        /// <summary>Raised when the current language changes.</summary>
        public static event OnLocalizeCallback OnLocalizeEvent;

        /// <summary>Raised when the current language changes, after OnLocalizeEvent.</summary>
        public static event OnLocalizeCallback OnUpdateLocalization;

        /// <summary>The studio's switch: when false the game's LocalizationHandler skips I2 altogether.</summary>
        public static bool localisationActivated { get; set; }

        static readonly List<LanguageSourceAsset> addedSources = new List<LanguageSourceAsset>();
        static string currentLanguage;

        /// <summary>A fresh process: no handlers, no added sources, the default language.</summary>
        internal static void Reset()
        {
            OnLocalizeEvent = null;
            OnUpdateLocalization = null;
            localisationActivated = false;
            addedSources.Clear();
            currentLanguage = null;
        }

        /// <summary>Stand-in only: adds a source besides the LanguageSourceAsset content assets.</summary>
        public static void AddSource(LanguageSourceAsset source)
        {
            if (source != null && !addedSources.Contains(source)) addedSources.Add(source);
        }

        /// <summary>Stand-in only: removes a source added with AddSource.</summary>
        public static void RemoveSource(LanguageSourceAsset source) => addedSources.Remove(source);

        /// <summary>The sources read: those added, then the LanguageSourceAsset content assets.</summary>
        static List<LanguageSourceAsset> Sources()
        {
            addedSources.RemoveAll(s => s == null);
            return addedSources.Concat(Content.AllOf<LanguageSourceAsset>()).Distinct().ToList();
        }

        static List<string> Languages()
        {
            var all = new List<string>();
            foreach (LanguageSourceAsset s in Sources())
                foreach (string l in s.languages ?? new List<string>())
                    if (!string.IsNullOrEmpty(l) && !all.Contains(l)) all.Add(l);
            if (all.Count == 0) all.Add("English");
            return all;
        }

        /// <summary>The current language; at first the first language of the sources ("English" with none).
        /// Setting a supported language that differs from the current one switches to it and raises
        /// OnLocalizeEvent and OnUpdateLocalization; an unsupported one is ignored.</summary>
        public static string CurrentLanguage
        {
            get
            {
                List<string> languages = Languages();
                if (currentLanguage == null || !languages.Contains(currentLanguage)) currentLanguage = languages[0];
                return currentLanguage;
            }
            set
            {
                string supported = SupportedLanguage(value, true);
                if (supported == null || supported == CurrentLanguage) return;
                currentLanguage = supported;
                OnLocalizeEvent?.Invoke();
                OnUpdateLocalization?.Invoke();
            }
        }

        /// <summary>All languages of the sources, in order (no language is ever disabled here).</summary>
        public static List<string> GetAllLanguages(bool SkipDisabled = true) => Languages();

        /// <summary>Whether a language is supported; with AllowDiscartingRegion, "English (Canada)" matches "English".</summary>
        public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true) =>
            SupportedLanguage(Language, AllowDiscartingRegion) != null;

        static string SupportedLanguage(string language, bool allowDiscardingRegion)
        {
            if (string.IsNullOrEmpty(language)) return null;
            List<string> languages = Languages();
            string exact = languages.FirstOrDefault(l => string.Equals(l, language, StringComparison.OrdinalIgnoreCase));
            if (exact != null || !allowDiscardingRegion) return exact;
            string bare = WithoutRegion(language);
            return languages.FirstOrDefault(l => string.Equals(WithoutRegion(l), bare, StringComparison.OrdinalIgnoreCase));
        }

        static string WithoutRegion(string language)
        {
            int i = language.IndexOf('(');
            return (i < 0 ? language : language.Substring(0, i)).Trim();
        }

        /// <summary>The term's translation in the current language, or the term itself when it has none.</summary>
        internal static string Translate(string term)
        {
            if (string.IsNullOrEmpty(term)) return term ?? "";
            string language = CurrentLanguage;
            foreach (LanguageSourceAsset s in Sources())
            {
                int index = s.languages?.IndexOf(language) ?? -1;
                if (index < 0) continue;
                TermData data = s.terms?.FirstOrDefault(t => t != null && t.term == term);
                if (data?.translations != null && index < data.translations.Count && !string.IsNullOrEmpty(data.translations[index]))
                    return data.translations[index];
            }
            return term;
        }
    }

    /// <summary>A term to translate: made from the term, it reads as the term's translation in the current language.</summary>
    [Serializable]
    public struct LocalizedString
    {
        public string mTerm;

        public LocalizedString(string term) => mTerm = term;

        public static implicit operator LocalizedString(string term) => new LocalizedString(term);
        public static implicit operator string(LocalizedString s) => s.ToString();

        public override string ToString() => LocalizationManager.Translate(mTerm);
    }
}
