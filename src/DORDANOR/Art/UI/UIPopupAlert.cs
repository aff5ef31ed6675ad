/*
 * Popup content that shows a text message. The static Open requests the "Alert" popup from
 * UIPopupManager, fills in the message, the optional header and the button callbacks, and then
 * opens it. OnReset clears the message after the base reset.
 */
using DORDANOR.Utilities.Singletons;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.Art.UI
{
    [AddComponentMenu("DORDANOR/UI/Popup Alert Template")]
    public class UIPopupAlert : UIPopupContent
    {
        [SerializeField] private Text messageText;

        [HideInInspector]
        public string message
        {
            set
            {
                if (messageText == null)
                {
                    Debug.LogWarning("Alert Popup : No message Text defined.");
                    return;
                }
                // Each "<br>" becomes a newline, so "a<br>b" shows on two lines.
                messageText.text = value.Replace("<br>", "\n");
            }
            get
            {
                if (messageText == null)
                {
                    Debug.LogWarning("Alert Popup : No message Text defined.");
                    return null;
                }
                return messageText.text;
            }
        }

        public override void OnReset()
        {
            base.OnReset();
            message = string.Empty;
        }

        public static UIPopupContent Open(string message, string headerLabel = "", Callback leftButtonCallback = null, Callback rightButtonCallback = null, bool closeAllPopups = false)
        {
            var popupRef = UIPopupManager.Instance.Request("Alert", true);
            var popup = popupRef as UIPopupAlert;

            // Unity's bool check fails both for null and for content that is not a UIPopupAlert.
            // In that case nothing is opened and null is returned.
            if (popup)
            {
                popup.message = message;

                if (!string.IsNullOrEmpty(headerLabel))
                {
                    popup.window.headerLabel = headerLabel;
                }

                if (leftButtonCallback != null)
                {
                    // The callbacks are added as listeners on the window's events each time Open
                    // runs.
                    popup.window.onLeftButtonClick.AddListener(delegate () {
                        leftButtonCallback();
                    });
                }

                if (rightButtonCallback != null)
                {
                    popup.window.onRightButtonClick.AddListener(delegate () {
                        rightButtonCallback();
                    });
                }

                UIPopupManager.Instance.Open(popup, closeAllPopups, UIPopupWindow.Animation.Undefined);

                return popup;
            }

            return null;
        }
    }
}
