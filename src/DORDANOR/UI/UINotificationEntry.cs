using DORDANOR.Utilities.Coroutines;
using DORDANOR.Utilities.Singletons;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.UI
{
    /// <summary>
    /// Represents an instance of a notification.
    /// </summary>
    [AddComponentMenu("DORDANOR/UI/UI Notification Entry")]
    [RequireComponent(typeof(LayoutElement), typeof(RectTransform), typeof(CanvasGroup))]
    public class UINotificationEntry : MonoBehaviour
    {
        /// <summary>
        /// Text object that should be used to display the notification message.
        /// </summary>
        [SerializeField] private Text messageText;

        /// <summary>
        /// Image component that displays the notification's icon.
        /// </summary>
        [SerializeField] private Image iconImage;

        /// <summary>
        /// GameObject that contains the notification's close button.
        /// </summary>
        [SerializeField] private GameObject closeButtonContainer;

        /// <summary>
        /// Button that closes the notification.
        /// </summary>
        [SerializeField] private Button closeButton;

        /// <summary>
        /// GameObject that contains the optional buttons that can be added to the notification.
        /// </summary>
        [SerializeField] private GameObject optionalButtonContainer;

        /// <summary>
        /// Left optional button that can be added to the notification.
        /// </summary>
        [SerializeField] private Button leftButton;

        /// <summary>
        /// Text component for the notification's left button.
        /// </summary>
        [SerializeField] private Text leftButtonText;

        /// <summary>
        /// Middle optional button that can be added to the notification.
        /// </summary>
        [SerializeField] private Button middleButton;

        /// <summary>
        /// Text component for the notification's middle button.
        /// </summary>
        [SerializeField] private Text middleButtonText;

        /// <summary>
        /// Right optional button that can be added to the notification.
        /// </summary>
        [SerializeField] private Button rightButton;

        /// <summary>
        /// Text component for the notification's right button.
        /// </summary>
        [SerializeField] private Text rightButtonText;

        /// <summary>
        /// RectTransform component for the notification's content.
        /// </summary>
        /// <remarks>
        /// Used to get the size of the notification's content for animations.
        /// </remarks>
        [SerializeField] private RectTransform contentRectTransform;

        /// <summary>
        /// LayoutElement component for the notification's content.
        /// </summary>
        /// <remarks>
        /// Used to get the size of the notification's content for animations.
        /// </remarks>
        [SerializeField] private LayoutElement contentLayoutElement;

        /// <summary>
        /// Cached RectTransform component.
        /// </summary>
        private RectTransform rectTransform;

        /// <summary>
        /// Cached LayoutElement component.
        /// </summary>
        private LayoutElement layoutElement;

        /// <summary>
        /// Cached CanvasGroup component.
        /// </summary>
        private CanvasGroup canvasGroup;

        /// <summary>
        /// Reference to the coroutine that animates the notification.
        /// </summary>
        private IEnumerator animationCoroutine;

        /// <summary>
        /// The progress of the notification's animation.
        /// </summary>
        private float animationProgress;

        /// <summary>
        /// Event that is invoked when the notification is opened.
        /// </summary>
        public event System.Action OnOpened;

        /// <summary>
        /// Event that is invoked when the notification is closed.
        /// </summary>
        public event System.Action OnClosed;

        #region Properties

        /// <summary>
        /// Gets or sets the message displayed by the notification.
        /// </summary>
        public string Message
        {
            get
            {
                if (messageText != null)
                {
                    return messageText.text;
                }

                return string.Empty;
            }
            set
            {
                if (messageText != null)
                {
                    // The literal "<br>" tag becomes a real line break, so callers can pass
                    // multi-line messages as a single line of text; a null value throws here.
                    messageText.text = value.Replace("<br>", "\n");
                }
            }
        }

        /// <summary>
        /// Gets or sets the icon displayed by the notification.
        /// </summary>
        public Sprite Icon
        {
            get
            {
                if (iconImage == null)
                {
                    return null;
                }

                return iconImage.sprite;
            }
            set
            {
                if (iconImage != null)
                {
                    iconImage.sprite = value;
                    // The icon object is hidden when no sprite is given, so an entry reused from
                    // the pool never shows the previous icon or an empty frame.
                    iconImage.gameObject.SetActive(value != null);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the notification should show a close button.
        /// </summary>
        public bool UseCloseButton
        {
            get
            {
                if (closeButtonContainer == null || closeButton == null)
                {
                    return false;
                }

                // The visible state comes from the container, not the button itself, so both
                // references must be set for this to report true.
                return closeButtonContainer.gameObject.activeSelf;
            }
            set
            {
                if (closeButtonContainer != null && closeButton != null)
                {
                    closeButtonContainer.gameObject.SetActive(value);
                }
            }
        }

        /// <summary>
        /// Gets the notification's RectTransform component.
        /// </summary>
        private RectTransform RectTransform
        {
            get
            {
                if (rectTransform == null)
                {
                    rectTransform = GetComponent<RectTransform>();
                }

                return rectTransform;
            }
        }

        /// <summary>
        /// Gets the notification's LayoutElement component.
        /// </summary>
        private LayoutElement LayoutElement
        {
            get
            {
                if (layoutElement == null)
                {
                    layoutElement = GetComponent<LayoutElement>();
                }

                return layoutElement;
            }
        }

        /// <summary>
        /// Gets the notification's CanvasGroup component.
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

        #endregion

        #region MonoBehaviour Methods

        /// <summary>
        /// Hooks the close button up to close the notification.
        /// </summary>
        private void Awake()
        {
            if (closeButton != null)
            {
                // The lambda passes null so a close-button click only raises OnClosed and runs no
                // caller action.
                closeButton.onClick.AddListener(() => Close(null));
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Opens the notification.
        /// </summary>
        public void Show(string message, Sprite icon, float displayDuration = 0f, bool useCloseButton = true)
        {
            Message = message;
            Icon = icon;
            UseCloseButton = useCloseButton;

            if (contentLayoutElement != null)
            {
                // The minimum size is reapplied on every show, so changes to the manager's
                // settings take effect on reused pooled entries.
                contentLayoutElement.minHeight = UINotificationManager.Instance.MinimumNotificationHeight;
                contentLayoutElement.minWidth = UINotificationManager.Instance.MinimumNotificationWidth;
            }

            // The object is activated before the animation starts, because a coroutine needs an
            // active object and the content rect needs a layout pass.
            gameObject.SetActive(true);

            if (contentRectTransform != null)
            {
                // A progress of zero means a fresh or fully closed entry, so it starts transparent
                // and collapsed. A partial value means a close was interrupted, and the open
                // resumes from the current alpha and height.
                if (animationProgress == 0f)
                {
                    CanvasGroup.alpha = 0f;
                    LayoutElement.preferredHeight = 0f;
                }

                // Passing the same coroutine reference lets a new animation replace a running one,
                // so open and close never run together on one entry.
                CoroutineManager.Instance.StartCoroutine(ref animationCoroutine, Animate(true, displayDuration));
            }
            else
            {
                CanvasGroup.alpha = 1f;

                if (displayDuration > 0f)
                {
                    // Without a content rect there is no animation, so only the auto-close timer
                    // runs. With a duration of zero or less, the entry stays until it is closed by
                    // hand.
                    CoroutineManager.Instance.StartDurationCoroutine(ref animationCoroutine, displayDuration, null, () => Close(null));
                }
            }
        }

        /// <summary>
        /// Closes the notification.
        /// </summary>
        public void Close(System.Action onClosedAction = null)
        {
            if (contentRectTransform != null)
            {
                // Cleanup waits until the fade-out finishes. The entry then leaves the active
                // list, is reset to the collapsed state so the next Show starts fresh, and only
                // then goes back to the pool.
                CoroutineManager.Instance.StartCoroutine(ref animationCoroutine, Animate(false), () =>
                {
                    if (UINotificationManager.Instance.ActiveNotifications.Contains(this))
                    {
                        UINotificationManager.Instance.ActiveNotifications.Remove(this);
                    }

                    CanvasGroup.alpha = 0f;
                    LayoutElement.preferredHeight = 0f;
                    animationProgress = 0f;

                    UINotificationManager.Instance.NotificationObjectPool.Deactivate(gameObject);

                    // The per-call action runs before the OnClosed event. Both run after the
                    // object has been returned to the pool.
                    onClosedAction?.Invoke();
                    OnClosed?.Invoke();
                });
            }
            else
            {
                if (UINotificationManager.Instance.ActiveNotifications.Contains(this))
                {
                    UINotificationManager.Instance.ActiveNotifications.Remove(this);
                }

                CanvasGroup.alpha = 0f;
                animationProgress = 0f;

                if (animationCoroutine != null)
                {
                    CoroutineManager.Instance.StopCoroutine(animationCoroutine);
                    animationCoroutine = null;
                }

                UINotificationManager.Instance.NotificationObjectPool.Deactivate(gameObject);

                onClosedAction?.Invoke();
                OnClosed?.Invoke();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Animates the notification.
        /// </summary>
        /// <param name="isOpening">Is the notification opening?</param>
        private IEnumerator Animate(bool isOpening, float displayDuration = 0f)
        {
            // Wait for end of frame to ensure correct positioning
            yield return Yielders.EndOfFrame;

            // Closing runs progress backward, so it starts from the complement. For example, with
            // a duration of 0.25 and an open interrupted at 0.4, closing starts at 0.6, which
            // gives a time offset of 0.15 s and 0.1 s of animation left.
            float startProgress = isOpening ? animationProgress : 1f - animationProgress;

            float startTime = Time.time;
            float timeOffset = startProgress * UINotificationManager.Instance.AnimationDuration;
            float elapsedTime = timeOffset;
            float startProgressValue = CanvasGroup.alpha;
            float endProgressValue = isOpening ? 1 : 0;

            float startHeight = LayoutElement.preferredHeight;
            // The target height is measured after the end-of-frame wait, so it reflects the
            // content's laid-out size, including the message and buttons just set.
            float endHeight = isOpening ? contentRectTransform.rect.height : 0f;

            // Raycasts stay blocked during the animation so the buttons cannot be clicked while
            // the entry is fading or resizing.
            CanvasGroup.blocksRaycasts = false;

            while (elapsedTime < UINotificationManager.Instance.AnimationDuration)
            {
                // Elapsed time comes from Time.time rather than an accumulated delta, and it
                // starts at the offset so resumed animations keep the same total duration.
                elapsedTime = Time.time + timeOffset - startTime;

                animationProgress = Mathf.Clamp01(isOpening ? elapsedTime / UINotificationManager.Instance.AnimationDuration : 1f - elapsedTime / UINotificationManager.Instance.AnimationDuration);
                // The alpha and height lerps swap their endpoints when closing, so the same curve
                // evaluated at a falling progress eases the reverse animation.
                CanvasGroup.alpha = Mathf.Lerp(isOpening ? startProgressValue : endProgressValue, isOpening ? endProgressValue : startProgressValue, UINotificationManager.Instance.AnimationCurve.Evaluate(animationProgress));
                LayoutElement.preferredHeight = Mathf.Lerp(isOpening ? startHeight : endHeight, isOpening ? endHeight : startHeight, UINotificationManager.Instance.AnimationCurve.Evaluate(animationProgress));

                yield return null;
            }

            // Final values are snapped to the targets because the last frame can stop short of
            // progress 1 or 0.
            CanvasGroup.alpha = endProgressValue;
            LayoutElement.preferredHeight = endHeight;
            CanvasGroup.blocksRaycasts = true;

            if (isOpening && displayDuration > 0f)
            {
                yield return Yielders.Seconds(displayDuration);

                // The timed auto-close only starts after the open animation has finished, so the
                // visible time is the animation plus displayDuration.
                Close();
            }
        }

        #endregion
    }
}
