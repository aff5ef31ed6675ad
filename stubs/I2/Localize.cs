// Stand-in for I2 Localization's Localize component: puts its term's translation on the widget a registered target handles.
using UnityEngine;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        /// <summary>
        /// The term to translate. Left empty, the target names it from its widget the first time,
        /// and it is kept so that later language changes still find it.
        /// </summary>
        public string Term;

        /// <summary>
        /// The translation being applied, set just before the target receives it.
        /// </summary>
        public static string MainTranslation;

        private LocalizeTarget target;

        protected void OnEnable()
        {
            LocalizationManager.OnLocalizeEvent += OnLocalize;
            OnLocalize();
        }

        protected void OnDisable()
        {
            LocalizationManager.OnLocalizeEvent -= OnLocalize;
        }

        private void OnLocalize()
        {
            if (target == null) { target = LocalizationManager.CreateTarget(this); }
            if (target == null) { return; }
            if (string.IsNullOrEmpty(Term))
            {
                string secondaryTerm;
                target.GetFinalTerms(this, Term, null, out Term, out secondaryTerm);
            }
            if (string.IsNullOrEmpty(Term)) { return; }
            MainTranslation = LocalizationManager.GetTranslation(Term);
            target.DoLocalize(this, MainTranslation, null);
        }
    }
}
