// Stand-in for I2 Localization's LocalizeTarget and LocalizeTarget<T>: what a Localize component does to one kind of widget.
using UnityEngine;

namespace I2.Loc
{
    public abstract class LocalizeTarget
    {
        public abstract eTermType GetPrimaryTermType(Localize cmp);
        public abstract eTermType GetSecondaryTermType(Localize cmp);
        public abstract bool CanUseSecondaryTerm();
        public abstract bool AllowMainTermToBeRTL();
        public abstract bool AllowSecondTermToBeRTL();
        public abstract void GetFinalTerms(Localize cmp, string Main, string Secondary, out string primaryTerm, out string secondaryTerm);
        public abstract void DoLocalize(Localize cmp, string mainTranslation, string secondaryTranslation);
    }

    public abstract class LocalizeTarget<T> : LocalizeTarget where T : Object
    {
        /// <summary>
        /// The widget beside the Localize component.
        /// </summary>
        protected internal T mTarget;
    }
}
