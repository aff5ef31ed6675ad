using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DORDANOR.UI
{
    /// <summary>
    /// Builds a hidden full-screen click catcher on the root canvas. It dims what lies behind a
    /// panel and runs a callback when clicked.
    /// </summary>
    [Serializable]
    public class UIBlocker
    {
        #region Accessors
        public bool IsInitialized
        {
            get
            {
                return isInitialized;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Calling this again does nothing once it has succeeded. If no root canvas is found it
        /// returns before any object is made, and a later call can try again.
        /// </summary>
        public void Initialize(Transform transform, Action onClickAction, int canvasSortingOrder)
        {
            // Errors
            if (isInitialized)
            {
                return;
            }

            // Validate or find the parent rect transform
            if (parentRectTransform == null)
            {
                // Falls back to the outermost canvas so the blocker covers the whole screen and
                // not only a nested canvas.
                Canvas rootCanvas = GetRootCanvas(transform);
                if (rootCanvas == null)
                {
                    // The object is not built on failure, so Open and Close do nothing.
                    isInitialized = false;
                    return;
                }

                parentRectTransform = rootCanvas.GetComponent<RectTransform>();
                if (parentRectTransform == null)
                {
                    isInitialized = false;
                    return;
                }
            }

            // Create the game object
            GameObject blockerGameObject = new GameObject("Blocker : " + transform.name)
            {
                hideFlags = HideFlags.HideAndDontSave
            };


            // Add the UI Component to the game object
            blocker = blockerGameObject.AddComponent<UIComponent>();

            // Add the Canvas Group to the game object
            CanvasGroup canvasGroup = blockerGameObject.AddComponent<CanvasGroup>();

            // Add the UI Component Animation to the game object
            UIComponentAnimation animation = blockerGameObject.AddComponent<UIComponentAnimation>();
            animation.Opacity = UIComponentAnimation.OpacityAnimation.FadeIn;
            animation.OpacityCanvasGroup = canvasGroup;
            blocker.Animation = animation;

            // If the parent has a layout group on it, we need to add a Layout Element component to the light blocker to keep it out of layout calculations
            if (parentRectTransform.GetComponent<LayoutGroup>() != null)
            {
                LayoutElement layoutElement = blockerGameObject.AddComponent<LayoutElement>();
                layoutElement.ignoreLayout = true;
            }

            // Add the Rect Transform
            blockerRectTransform = blockerGameObject.GetComponent<RectTransform>();
            if (blockerRectTransform == null)
            {
                blockerRectTransform = blockerGameObject.AddComponent<RectTransform>();
            }
            blockerRectTransform.SetParent(parentRectTransform, false);
            blockerRectTransform.anchorMin = Vector2.zero;
            blockerRectTransform.anchorMax = Vector2.one;
            blockerRectTransform.sizeDelta = Vector2.zero;

            // Add the Canvas
            blockerCanvas = blockerGameObject.AddComponent<Canvas>();
            blockerCanvas.overridePixelPerfect = false;
            blockerCanvas.overrideSorting = overrideCanvasSortingOrder;
            blockerCanvas.sortingOrder = canvasSortingOrder;

            // Add the Graphic Raycaster
            blockerGameObject.AddComponent<GraphicRaycaster>();

            // Add the button and configure it
            button = blockerGameObject.AddComponent<Button>();
            Navigation buttonNavigation = button.navigation;
            // With navigation off and no transition, the blocker cannot be selected by keyboard or
            // gamepad and shows no highlight.
            buttonNavigation.mode = Navigation.Mode.None;
            button.navigation = buttonNavigation;
            button.transition = Selectable.Transition.None;
            // The callback runs first, then the serialized onClicked event. A null callback is
            // skipped.
            button.onClick.AddListener(() => { if (onClickAction != null) onClickAction(); onClicked.Invoke(); });

            // Add the image and set it's color
            Image image = blockerGameObject.AddComponent<Image>();
            image.color = color;

            // Done
            isInitialized = true;

            // Always start it disabled
            blocker.Close(false);
        }
        public void Open()
        {
            // Error check
            if (isInitialized == false)
            {
                return;
            }

            // Open the blocker
            if (blockerRectTransform != null)
            {
                // Moving it to last sibling puts the blocker in front of earlier siblings. A panel
                // meant to sit above it must be made last sibling after this call.
                blockerRectTransform.SetAsLastSibling();
            }
            if (blocker != null)
            {
                blocker.Open();
            }
        }
        public void Close()
        {
            // Error check
            if (isInitialized == false)
            {
                return;
            }

            // Close the blocker
            if (blocker != null)
            {
                blocker.Close();
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// GetComponentsInParent lists canvases from nearest to farthest, so the last one is the
        /// root.
        /// </summary>
        private static Canvas GetRootCanvas(Transform transform)
        {
            Canvas[] canvases = transform.GetComponentsInParent<Canvas>();
            if (canvases == null || canvases.Length == 0)
            {
                return null;
            }

            return canvases[canvases.Length - 1];
        }
        #endregion

        #region Private Data
        [SerializeField]
        private RectTransform parentRectTransform;

        [SerializeField]
        private Color color = new Color(0, 0, 0, 0.5f);

        [SerializeField]
        private bool overrideCanvasSortingOrder = true;

        [SerializeField]
        private UnityEvent onClicked = new UnityEvent();

        private bool isInitialized;

        private UIComponent blocker;

        private Canvas blockerCanvas;

        private RectTransform blockerRectTransform;

        private Button button;
        #endregion
    }
}
