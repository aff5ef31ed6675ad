/*
 * I2 Localize component whose index selects which UIDropdown item LocalizeTarget_Dropdown
 * translates.
 */
using DORDANOR.UI;
using I2.Loc;
using UnityEngine;

namespace DORDANOR.FN.Localization
{
    [AddComponentMenu("DORDANOR/FN/Localization/Localize Dropdown")]
    [RequireComponent(typeof(UIDropdown))]
    public class LocalizeDropdown : Localize
    {
        public int index;
    }
}
