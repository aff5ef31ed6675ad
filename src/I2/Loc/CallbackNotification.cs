/*
 * When called, OnModifyLocalization replaces {PLAYER_COLOR} in the current translation with the
 * translated Color/Red term, and skips empty text.
 */
using UnityEngine;
using I2.Loc;

namespace I2.Loc
{
    public class CallbackNotification : MonoBehaviour
    {
        public void OnModifyLocalization()
        {
            if (string.IsNullOrEmpty(Localize.MainTranslation))
            { return; }

            string playerColor = LocalizationManager.GetTranslation("Color/Red");

            Localize.MainTranslation = Localize.MainTranslation.Replace("{PLAYER_COLOR}", playerColor);
        }
    }
}
