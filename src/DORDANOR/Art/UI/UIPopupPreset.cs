/*
 * An asset that stores a popup content template together with window size and settings overrides,
 * each with its own on/off flag.
 */
using UnityEngine;

namespace DORDANOR.Art.UI
{
    [CreateAssetMenu(fileName = "NewPopup", menuName = "DORDANOR/UI/Popup", order = 1)]
    [System.Serializable]
    public class UIPopupPreset : ScriptableObject
    {
        public UIPopupContent contentTemplate;

        [Header("Popup Window")]
        public bool overrideWindowSize;
        public UIPopupWindow.Size windowSizeOverride;
        public bool overrideWindowSettings;
        public UIPopupWindow.Settings windowSettingsOverride;
    }
}
