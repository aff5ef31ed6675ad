/*
 * Fades a popup blocker in and out through its CanvasGroup alpha. Open activates the object before
 * starting the fade towards 1. Close fades towards 0 and deactivates the object once that run
 * completes. Both start from the current alpha with the duration from UIPopupManager, and both
 * pass the same activeCoroutine field by reference to CoroutineManager.
 */
using DORDANOR.Utilities.Coroutines;
using DORDANOR.Utilities.Singletons;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.Art.UI
{
    [RequireComponent(typeof(GraphicRaycaster))]
    [RequireComponent(typeof(CanvasGroup))]
    [RequireComponent(typeof(Canvas))]
    [AddComponentMenu("DORDANOR/UI/Popup Blocker")]
    public class UIPopupBlocker : MonoBehaviour
    {
        private IEnumerator activeCoroutine;

        // Cache
        private CanvasGroup canvasGroup;
        /// <summary>
        /// Looked up on first use and then cached; RequireComponent keeps a CanvasGroup on this
        /// object.
        /// </summary>
        private CanvasGroup CanvasGroup
        {
            get
            {
                if (canvasGroup == null)
                {
                    canvasGroup = GetComponent<CanvasGroup>();
                }
                return canvasGroup;
            }
        }

        public void Open()
        {
            // Activated first so the blocker is visible while it fades in, including after a Close
            // that deactivated it.
            gameObject.SetActive(true);

            CoroutineManager.Instance.StartCoroutine(
                ref activeCoroutine,
                CoroutineManager.Instance.FloatDuration(
                    UIPopupManager.Instance.windowAnimationDuration,
                    CanvasGroup.alpha,
                    1f,
                    null,
                    delegate (float value)
                    {
                        CanvasGroup.alpha = value;
                    },
                    null,
                    true));
        }

        public void Close()
        {
            CoroutineManager.Instance.StartCoroutine(
                ref activeCoroutine,
                CoroutineManager.Instance.FloatDuration(
                    UIPopupManager.Instance.windowAnimationDuration,
                    CanvasGroup.alpha,
                    0f,
                    null,
                    delegate (float value)
                    {
                        CanvasGroup.alpha = value;
                    },
                    delegate
                    {
                        gameObject.SetActive(false);
                    },
                    true));
        }
    }
}
