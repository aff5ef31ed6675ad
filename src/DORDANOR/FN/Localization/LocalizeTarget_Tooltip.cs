/*
 * Lets I2 Localization translate the Text of a UITooltip. The tooltip's current Text is the term
 * key, and the translation for it replaces that Text. Only the primary term is used, and
 * registration happens from the static constructor and before the first scene loads.
 */
using DORDANOR.UI;
using I2.Loc;
using UnityEngine;

namespace DORDANOR.FN.Localization
{
    public class LocalizeTarget_Tooltip : LocalizeTarget<UITooltip>
    {
        static LocalizeTarget_Tooltip()
        {
            AutoRegister();
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void AutoRegister()
        {
            LocalizationManager.RegisterTarget(new LocalizeTargetDesc_Type<UITooltip, LocalizeTarget_Tooltip>
            {
                Name = "Tooltip",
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
            // A missing or destroyed tooltip gives a null term; the Localize component's Main term
            // is never consulted.
            primaryTerm = mTarget ? mTarget.Text : null;
            secondaryTerm = null;
        }

        public override void DoLocalize(Localize cmp, string mainTranslation, string secondaryTranslation)
        {
            // Comparing first avoids assigning the same string again when the language is
            // re-applied.
            if (mainTranslation != null && mTarget.Text != mainTranslation)
            {
                mTarget.Text = mainTranslation;
            }
        }
    }
}
