/*
 * Lets an inspector-configured component open an alert popup. Open requests contentTemplate,
 * passing the size and settings overrides only when their flags are set. If the result is a
 * UIPopupAlert, it sets the message and opens the popup without closing others; otherwise nothing
 * opens.
 */
using DORDANOR.Utilities.Singletons;
using UnityEngine;

namespace DORDANOR.Art.UI
{
    [AddComponentMenu("DORDANOR/UI/Popup Alert Component")]
    public class UIPopupAlertComponent : MonoBehaviour
    {
        public UIPopupContent contentTemplate;
        [Header("Popup Window")]
        public bool overrideWindowSize;
        public UIPopupWindow.Size windowSizeOverride;
        public bool overrideWindowSettings;
        public UIPopupWindow.Settings windowSettingsOverride;

        [Header("Popup Content")]
        public string message;

        public void Open()
        {
            var popupRef = UIPopupManager.Instance.Request(contentTemplate, true, overrideWindowSize ? windowSizeOverride : null, overrideWindowSettings ? windowSettingsOverride : null);
            var popup = popupRef as UIPopupAlert;

            if (popup)
            {
                popup.message = message;
                UIPopupManager.Instance.Open(popup, false, UIPopupWindow.Animation.Undefined);
            }
        }
    }
}
