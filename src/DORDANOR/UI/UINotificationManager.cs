using DORDANOR.Utilities.ObjectPooling;
using DORDANOR.Utilities.Singletons;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.UI
{
    /// <summary>
    /// Manages displaying notifications to the player.
    /// </summary>
    [AddComponentMenu("DORDANOR/UI/UI Notification Manager")]
    [RequireComponent(typeof(Canvas), typeof(GraphicRaycaster), typeof(RectTransform), typeof(VerticalLayoutGroup))]
    public class UINotificationManager : MonoBehaviourSingleton<UINotificationManager>
    {
        /// <summary>
        /// Defines where the notifications should appear on the screen.
        /// </summary>
        private enum Location
        {
            /// <summary>
            /// Bottom is the first member, so it is the default when the field has not been set.
            /// </summary>
            Bottom,
            Top,
        }

        /// <summary>
        /// Represents a notification that can be opened in-game.
        /// </summary>
        [System.Serializable]
        private struct UINotification
        {
            /// <summary>
            /// The name of the notification entry GameObject.
            /// </summary>
            public string name;

            /// <summary>
            /// The notification entry GameObject.
            /// </summary>
            public UINotificationEntry notificationEntry;
        }

        #region Serialized Fields

        /// <summary>
        /// The default notification entry object.
        /// </summary>
        [SerializeField,
         Space(15),
         Header("NOTIFICATION ENTRIES")] private UINotificationEntry defaultNotificationEntry;

        /// <summary>
        /// List of additional notifications that can be opened in-game beyond the default notification entry.
        /// </summary>
        [SerializeField] private List<UINotification> additionalNotificationEntries = new List<UINotification>();

        /// <summary>
        /// Where on the screen the notifications should appear.
        /// </summary>
        [SerializeField,
         Header("FORMATTING")] private Location screenLocation;

        /// <summary>
        /// The padding between the screen and the notifications.
        /// </summary>
        [SerializeField] private RectOffset screenPadding;

        /// <summary>
        /// The settings for the notification object pool.
        /// </summary>
        [SerializeField] private ObjectPool.Settings objectPoolSettings = new ObjectPool.Settings();

        /// <summary>
        /// The sorting order of the notification canvas (if using Screen Space - Overlay mode).
        /// </summary>
        [SerializeField] private int canvasSortingOrder = 30000;

        /// <summary>
        /// The default duration for a notification (if zero/negative, it will not automatically close).
        /// </summary>
        [SerializeField] private float defaultDuration = 5f;

        /// <summary>
        /// The spacing between notifications.
        /// </summary>
        [SerializeField] private float notificationSpacing = 6f;

        /// <summary>
        /// The minimum width of a notification.
        /// </summary>
        [SerializeField] private float minimumNotificationWidth = 200f;

        /// <summary>
        /// The minimum height of a notification.
        /// </summary>
        [SerializeField] private float minimumNotificationHeight = 60f;

        /// <summary>
        /// The duration of the notification animation.
        /// </summary>
        [SerializeField,
         Header("ANIMATION")] private float animationDuration = 0.25f;

        /// <summary>
        /// The animation curve for the notification animation.
        /// </summary>
        [SerializeField] private AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.6f, 0.5f, 2.4f, 2.4f), new Keyframe(1f, 1f));

        #endregion

        #region Private and Protected Fields

        /// <summary>
        /// The list of currently active notifications.
        /// </summary>
        private List<UINotificationEntry> activeNotifications = new List<UINotificationEntry>();

        /// <summary>
        /// Cached RectTransform component on this GameObject.
        /// </summary>
        private RectTransform rectTransform;

        /// <summary>
        /// Cached Canvas component on this GameObject.
        /// </summary>
        private Canvas canvas;

        /// <summary>
        /// Cached VerticalLayoutGroup component on this GameObject.
        /// </summary>
        private VerticalLayoutGroup verticalLayoutGroup;

        /// <summary>
        /// The object pool for notification entries.
        /// </summary>
        private ObjectPool notificationObjectPool;

        /// <summary>
        /// Whether the UINotificationManager has been successfully initialized.
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// Initializes a new instance of the <see cref="UINotificationManager"/> class.
        /// </summary>
        protected UINotificationManager() { }

        #endregion

        #region Properties

        /// <summary>
        /// Cached RectTransform component on this GameObject.
        /// </summary>
        public RectTransform RectTransform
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
        /// Cached Canvas component on this GameObject.
        /// </summary>
        public Canvas Canvas
        {
            get
            {
                if (canvas == null)
                {
                    canvas = GetComponent<Canvas>();
                }

                return canvas;
            }
        }

        /// <summary>
        /// Cached VerticalLayoutGroup component on this GameObject.
        /// </summary>
        public VerticalLayoutGroup VerticalLayoutGroup
        {
            get
            {
                if (verticalLayoutGroup == null)
                {
                    verticalLayoutGroup = GetComponent<VerticalLayoutGroup>();
                }

                return verticalLayoutGroup;
            }
        }

        /// <summary>
        /// List of all currently active notifications.
        /// </summary>
        public List<UINotificationEntry> ActiveNotifications => activeNotifications;

        /// <summary>
        /// The object pool for notification entries.
        /// </summary>
        public ObjectPool NotificationObjectPool => notificationObjectPool;

        /// <summary>
        /// The duration of the notification animation.
        /// </summary>
        public float AnimationDuration
        {
            get => animationDuration;
            set => animationDuration = value;
        }

        /// <summary>
        /// The animation curve for the notification animation.
        /// </summary>
        public AnimationCurve AnimationCurve
        {
            get => animationCurve;
            set => animationCurve = value;
        }

        /// <summary>
        /// The minimum width of a notification.
        /// </summary>
        public float MinimumNotificationWidth
        {
            get => minimumNotificationWidth;
            set => minimumNotificationWidth = value;
        }

        /// <summary>
        /// The minimum height of a notification.
        /// </summary>
        public float MinimumNotificationHeight
        {
            get => minimumNotificationHeight;
            set => minimumNotificationHeight = value;
        }

        #endregion

        #region MonoBehaviour Methods

        protected override void Awake()
        {
            base.Awake();

            // Without a default entry the manager stays uninitialized, and ShowNotification
            // returns null instead of throwing.
            if (defaultNotificationEntry == null)
            {
                isInitialized = false;

                return;
            }

            // Every notification is cloned from the default entry. The additional entries list is
            // not used by the pool.
            notificationObjectPool = new ObjectPool(defaultNotificationEntry.gameObject, objectPoolSettings);

            // If pool registration fails, the manager also stays uninitialized, so no entries are
            // ever activated from an unregistered pool.
            if (!ObjectPoolManager.Instance.RegisterObjectPool(notificationObjectPool, transform))
            {
                isInitialized = false;

                return;
            }

            RectTransform.anchorMin = Vector2.zero;
            RectTransform.anchorMax = Vector2.one;
            RectTransform.pivot = new Vector2(0.5f, 0.5f);
            // The rect is stretched to the full screen and shrunk by the padding. For example,
            // left 10 and right 30 give a width of screen minus 40, and a horizontal offset of (10
            // - 30) / 2 = -10.
            RectTransform.sizeDelta = new Vector2(-(screenPadding.left + screenPadding.right), -(screenPadding.top + screenPadding.bottom));
            // The padding values are ints, so the division by 2 truncates odd differences.
            rectTransform.anchoredPosition = new Vector2((screenPadding.left - screenPadding.right) / 2, (screenPadding.bottom - screenPadding.top) / 2);

            // The canvas is forced into overlay mode with a high sorting order so notifications
            // draw above other canvases.
            Canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            Canvas.overrideSorting = true;
            Canvas.sortingOrder = canvasSortingOrder;
            Canvas.pixelPerfect = true;

            VerticalLayoutGroup.padding = screenPadding;
            VerticalLayoutGroup.spacing = notificationSpacing;
            // The layout controls child height so that the entry's LayoutElement.preferredHeight,
            // which the animation drives, sets the visible height.
            VerticalLayoutGroup.childControlHeight = true;
            VerticalLayoutGroup.childControlWidth = true;
            VerticalLayoutGroup.childForceExpandHeight = false;
            VerticalLayoutGroup.childForceExpandWidth = false;

            if (screenLocation == Location.Bottom)
            {
                VerticalLayoutGroup.childAlignment = TextAnchor.LowerCenter;
            }
            else if (screenLocation == Location.Top)
            {
                VerticalLayoutGroup.childAlignment = TextAnchor.UpperCenter;
            }

            isInitialized = true;
        }

        /// <summary>
        /// Perform validation when the script is loaded or a value is changed in the Inspector.
        /// </summary>
        private void OnValidate()
        {
            // This mirrors Awake so the layout previews in the editor. The padding is copied into
            // a new RectOffset so the group does not share the serialized instance.
            VerticalLayoutGroup.spacing = notificationSpacing;
            VerticalLayoutGroup.childControlHeight = true;
            VerticalLayoutGroup.childControlWidth = true;
            VerticalLayoutGroup.childForceExpandHeight = false;
            VerticalLayoutGroup.childForceExpandWidth = false;

            VerticalLayoutGroup.padding = new RectOffset(screenPadding.left, screenPadding.right, screenPadding.top, screenPadding.bottom);

            if (screenLocation == Location.Bottom)
            {
                VerticalLayoutGroup.childAlignment = TextAnchor.LowerCenter;
            }
            else if (screenLocation == Location.Top)
            {
                VerticalLayoutGroup.childAlignment = TextAnchor.UpperCenter;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// This returns null when the manager is uninitialized, the pool is exhausted, or the
        /// prefab lacks a UINotificationEntry.
        /// </summary>
        public UINotificationEntry ShowNotification(string message, Sprite icon = null, float displayDuration = 0f, bool useCloseButton = true)
        {
            if (!isInitialized)
            {
                return null;
            }

            GameObject newNotification = NotificationObjectPool.Activate();

            if (newNotification == null)
            {
                return null;
            }

            UINotificationEntry notificationEntry = newNotification.GetComponent<UINotificationEntry>();

            if (notificationEntry == null)
            {
                return null;
            }

            // Show runs before the entry is added to the list. The Contains check stops a pooled
            // object that is already listed from being added twice.
            notificationEntry.Show(message, icon, displayDuration, useCloseButton);

            if (!activeNotifications.Contains(notificationEntry))
            {
                activeNotifications.Add(notificationEntry);
            }

            return notificationEntry;
        }

        public void CloseNotification(UINotificationEntry notification)
        {
            // Only entries this manager tracks as active are closed, so stale references are
            // ignored.
            if (notification == null || !activeNotifications.Contains(notification))
            {
                return;
            }

            notification.Close();
        }

        public void CloseAllNotifications()
        {
            // The loop runs backward because closing an entry without a content rect removes it
            // from the list during the loop.
            for (int i = activeNotifications.Count - 1; i >= 0; i--)
            {
                UINotificationEntry notification = activeNotifications[i];

                if (notification != null)
                {
                    notification.Close();
                }
            }
        }

        #endregion
    }
}
