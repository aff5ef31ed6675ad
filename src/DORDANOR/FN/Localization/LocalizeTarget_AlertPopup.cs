/*
 * Lets I2 Localization translate the message of a UIPopupAlertComponent. The popup's current
 * message serves as the term key, and the translation found for it is written back into message.
 * The secondary term is switched off.
 */
using DORDANOR.Art.UI;
using I2.Loc;
using UnityEngine;

namespace DORDANOR.FN.Localization
{
    public class LocalizeTarget_AlertPopup : LocalizeTarget<UIPopupAlertComponent>
    {
        /// <summary>
        /// Registration runs when the type is first touched and again, through
        /// RuntimeInitializeOnLoadMethod, before the first scene loads.
        /// </summary>
        static LocalizeTarget_AlertPopup()
        {
            AutoRegister();
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void AutoRegister()
        {
            LocalizationManager.RegisterTarget(new LocalizeTargetDesc_Type<UIPopupAlertComponent, LocalizeTarget_AlertPopup>
            {
                Name = "Alert Popup",
                Priority = 100
            });
        }

        public override eTermType GetPrimaryTermType(Localize cmp)
        {
            return eTermType.Text;
        }

        public override eTermType GetSecondaryTermType(Localize cmp)
        {
            return eTermType.Font;
        }

        public override bool CanUseSecondaryTerm()
        {
            return false;
        }

        public override bool AllowMainTermToBeRTL()
        {
            return true;
        }

        public override bool AllowSecondTermToBeRTL()
        {
            return false;
        }

        public override void GetFinalTerms(Localize cmp, string Main, string Secondary, out string primaryTerm, out string secondaryTerm)
        {
            // The Main term set on the Localize component is ignored because the message itself is
            // the term. A missing or destroyed popup yields null through Unity's object truth
            // test.
            primaryTerm = mTarget ? mTarget.message : null;
            secondaryTerm = null;
        }

        public override void DoLocalize(Localize cmp, string mainTranslation, string secondaryTranslation)
        {
            // Skips the write when the text already matches, so re-applying the same language
            // leaves message untouched.
            if (mainTranslation != null && mTarget.message != mainTranslation)
            {
                mTarget.message = mainTranslation;
            }
        }
    }
}
