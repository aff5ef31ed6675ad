/*
 * Lets I2 Localization translate one item of a UIDropdown. The Localize component must be a
 * LocalizeDropdown, whose index picks the item. That item's Text serves as the term key and later
 * receives the translation, so each item needs its own LocalizeDropdown with its own index.
 */
using DORDANOR.UI;
using I2.Loc;
using UnityEngine;

namespace DORDANOR.FN.Localization
{
    public class LocalizeTarget_Dropdown : LocalizeTarget<UIDropdown>
    {
        static LocalizeTarget_Dropdown()
        {
            AutoRegister();
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void AutoRegister()
        {
            LocalizationManager.RegisterTarget(new LocalizeTargetDesc_Type<UIDropdown, LocalizeTarget_Dropdown>
            {
                Name = "Dropdown",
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
            // The as cast yields null for a plain Localize component, and reading index would then
            // throw NullReferenceException, so only a LocalizeDropdown can drive this target.
            LocalizeDropdown localizeDropdown = cmp as LocalizeDropdown;

            secondaryTerm = null;
            // With index 2, the third item's Text is the term, and DoLocalize writes the
            // translation back into that same item.
            primaryTerm = mTarget ? mTarget.Items[localizeDropdown.index].Text : null;
        }

        public override void DoLocalize(Localize cmp, string mainTranslation, string secondaryTranslation)
        {
            LocalizeDropdown localizeDropdown = cmp as LocalizeDropdown;

            // Writes only when the item text differs from the translation, so re-applying the same
            // language changes nothing.
            if (mainTranslation != null && mTarget.Items[localizeDropdown.index].Text != mainTranslation)
            {
                mTarget.Items[localizeDropdown.index].Text = mainTranslation;
            }
        }
    }
}
