/*
 * Button that asks UIManager to open the quit-application popup when clicked.
 */
using DORDANOR.Utilities.Singletons;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.FN.UI
{
    [RequireComponent(typeof(Button))]
    public class QuitApplicationButtonUI : MonoBehaviour
    {
        private Button button;
        /// <summary>
        /// Fetches the Button once and caches it; RequireComponent keeps one on the object.
        /// </summary>
        private Button Button
        {
            get
            {
                if (button == null)
                {
                    button = GetComponent<Button>();
                }
                return button;
            }
        }

        private void Awake()
        {
            if (Button != null)
            {
                Button.onClick.AddListener(delegate { UIManager.Instance.OpenQuitApplicationPopup(); });
            }
        }
    }
}
