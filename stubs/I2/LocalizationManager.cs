// Stand-in for I2 Localization's LocalizationManager: the global language source, the current language and the localize targets.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public delegate void OnLocalizeCallback();

        /// <summary>
        /// Raised after the current language changed.
        /// </summary>
        public static event OnLocalizeCallback OnLocalizeEvent;

        private static LanguageSourceData source;
        private static string currentLanguage;
        private static readonly List<LocalizeTargetDesc> targets = new List<LocalizeTargetDesc>();

        /// <summary>
        /// The global source, read once from the resource "I2Languages".
        /// </summary>
        private static LanguageSourceData Source
        {
            get
            {
                if (source == null)
                {
                    source = new LanguageSourceData();
                    TextAsset asset = Resources.Load("I2Languages", typeof(TextAsset)) as TextAsset;
                    if (asset != null) { source.Import_CSV(asset.text); }
                }
                return source;
            }
        }

        /// <summary>
        /// Starts as the source's first language. Setting a language the source does not hold is
        /// ignored; setting another one raises OnLocalizeEvent.
        /// </summary>
        public static string CurrentLanguage
        {
            get
            {
                if (currentLanguage == null && Source.Languages.Count > 0) { currentLanguage = Source.Languages[0]; }
                return currentLanguage;
            }
            set
            {
                if (!HasLanguage(value) || value == CurrentLanguage) { return; }
                currentLanguage = value;
                OnLocalizeEvent?.Invoke();
            }
        }

        public static bool HasLanguage(string language)
        {
            return Source.Languages.Contains(language);
        }

        /// <summary>
        /// The term's text in the current language; null for a term the source does not hold.
        /// </summary>
        public static string GetTranslation(string Term)
        {
            return Source.GetTranslation(Term, Source.Languages.IndexOf(CurrentLanguage));
        }

        /// <summary>
        /// Registering the same name again replaces the earlier description.
        /// </summary>
        public static void RegisterTarget(LocalizeTargetDesc desc)
        {
            targets.RemoveAll(target => target.Name == desc.Name);
            targets.Add(desc);
            targets.Sort((a, b) => b.Priority.CompareTo(a.Priority));
        }

        /// <summary>
        /// The target of the highest priority that finds its widget beside the component, or null.
        /// </summary>
        internal static LocalizeTarget CreateTarget(Localize cmp)
        {
            foreach (LocalizeTargetDesc desc in targets)
            {
                LocalizeTarget target = desc.CreateTarget(cmp);
                if (target != null) { return target; }
            }
            return null;
        }
    }
}
