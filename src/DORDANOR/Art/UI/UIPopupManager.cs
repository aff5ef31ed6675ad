/*
 * Shows popup content inside pooled window frames on a Canvas. Initialize builds the window pool
 * and an optional blocker instance. Request takes a content template, given directly, through a
 * preset or by Resources name, pulls an instance from a per-template pool, binds it to a window
 * and applies size and settings. Open then raises blocker and window to the top and, at the end of
 * the frame, plays the open animation and records the popup as active. Request must come before
 * Open, since Open uses the window set on the content.
 */
using System.Collections;
using System.Collections.Generic;

using DORDANOR.Utilities.Singletons;
using DORDANOR.Utilities.ObjectPooling;

using UnityEngine;
using UnityEngine.Events;

namespace DORDANOR.Art.UI
{
    [RequireComponent(typeof(Canvas))]
    [AddComponentMenu("DORDANOR/UI/Popup Manager")]
    public class UIPopupManager : MonoBehaviourSingleton<UIPopupManager>
    {
        [Header("WINDOW")]
        [SerializeField] private UIPopupWindow windowPrefab = null;
        [SerializeField] private ObjectPool.Settings windowPoolSettings = null;

        [SerializeField] private UIPopupWindow.Animation windowAnimationIn = UIPopupWindow.Animation.ScaleBottom;
        [SerializeField] private UIPopupWindow.Animation windowAnimationOut = UIPopupWindow.Animation.ScaleTop;
        public float windowAnimationDuration = 0.15f;

        [Header("Popup Blocker")]
        public UIPopupBlocker blockerPrefab = null;

        /// <summary>
        /// Scene instance of the blocker, parented under this object and hidden until needed.
        /// </summary>
        private Transform blocker = null;
        private Canvas canvas = null;

        [HideInInspector] public ObjectPool popupWindowPool = null;
        /// <summary>
        /// Keyed by the content template asset, not by its instances, so every request for the same
        /// template draws from one pool.
        /// </summary>
        public Dictionary<UIPopupContent, ObjectPool> popupContentPools = new Dictionary<UIPopupContent, ObjectPool>();

        [HideInInspector] public List<UIPopupContent> activePopups = new List<UIPopupContent>();
        [HideInInspector] public UnityEvent onPopupActive = null;
        [HideInInspector] public UnityEvent onNoPopupActive = null;
        private bool isInitialized = false;

        protected UIPopupManager() { }

        protected override void Awake()
        {
            base.Awake();
            Initialize();
        }

        private void Initialize()
        {
            // Once setup has succeeded, repeated calls do nothing; after a missing window prefab
            // the flag stays false, so a later call runs setup again.
            if (isInitialized)
                return;

            if (windowPrefab == null)
            {
                Debug.LogWarning(this.GetType().Name + " : Window template not assigned. Please provide a UIWindow prefab.");
                isInitialized = false;
                return;
            }

  
            // Create popup blocker (if a prefab is assigned)
            if (blockerPrefab != null)
            {
                blocker = Instantiate(blockerPrefab, transform).transform;
                blocker.gameObject.SetActive(false);
                // From here on blockerPrefab points at the component on the scene instance, so
                // EndOfFrameOpen opens that instance rather than the asset.
                blockerPrefab = blocker.GetComponent<UIPopupBlocker>();
            }

            popupWindowPool = new ObjectPool(windowPrefab.gameObject, windowPoolSettings);
            ObjectPoolManager.Instance.RegisterObjectPool(popupWindowPool, transform);
            
            isInitialized = true;
        }
        public UIPopupContent Request(UIPopupPreset popupPreset, bool resetContent = true)
        {
            UIPopupContent content = popupPreset.contentTemplate;
            if (content != null)
            {
                // Overrides are passed only when the preset's flags are set; otherwise null goes
                // through and the content's own windowSize and windowSettings are applied.
                return Request(content, resetContent,
                    popupPreset.overrideWindowSize ? popupPreset.windowSizeOverride : null,
                    popupPreset.overrideWindowSettings ? popupPreset.windowSettingsOverride : null);
            }
                
            Debug.LogWarning("UI Popup Manager : Popup Preset does not have a Popup Content defined");

            return null;
        }

        public UIPopupContent Request(string popupName, bool resetContent = true)
        {
            if (string.IsNullOrEmpty(popupName))
            {
                Debug.LogWarning("UI Popup Manager : No name given to search for Popup Content or Popup Preset");
                return null;
            }

            // Content assets are searched first, so if a content and a preset share a name, the
            // content wins and the preset is never loaded.
            UIPopupContent popupContent = Resources.Load(popupName, typeof(UIPopupContent)) as UIPopupContent;
            if (popupContent != null)
                return Request(popupContent, resetContent);

            UIPopupPreset popupPreset = Resources.Load(popupName, typeof(UIPopupPreset)) as UIPopupPreset;
            if (popupPreset != null)
                return Request(popupPreset, resetContent);

            Debug.LogWarning("UI Popup Manager : Popup Content or Popup Preset with name " + popupName + " not found. Be sure that an asset with that name resides in a Resources folder.");

            return null;
        }

        public UIPopupContent Request(UIPopupContent popupContent, bool resetContent = true, UIPopupWindow.Size windowSizeOverride = null, UIPopupWindow.Settings windowSettingsOverride = null)
        {
            // Create a pool for the different instances of this content (if not existing yet)
            if (!popupContentPools.ContainsKey(popupContent))
            {
                // The pool enters the dictionary only when registration succeeds; a failed
                // registration leaves no entry, so the lookup below returns null and a later
                // request tries to register again.
                ObjectPool contentPool = new ObjectPool(popupContent.gameObject, popupContent.contentPoolSettings);
                if (ObjectPoolManager.Instance.RegisterObjectPool(contentPool, transform))
                    popupContentPools.Add(popupContent, contentPool);
            }

            ObjectPool templatePool;
            if (!popupContentPools.TryGetValue(popupContent, out templatePool))
            {
                Debug.LogWarning("UI Popup Manager : Popup Content pool can not be registered.");
                return null;
            }

            // Load an object of the content from the pool
            GameObject contentInstance = templatePool.Activate(true, transform);
            if (contentInstance == null)
            {
                Debug.LogWarning("UI Popup Manager : Popup Content can not be loaded from pool.");
                return null;
            }
            // From here popupContent refers to the pooled instance, not the template passed in.
            popupContent = contentInstance.GetComponent<UIPopupContent>();

            // Check if there is an open window we may use
            UIPopupWindow window;
            // An instance already on screen keeps its current window instead of taking a new one
            // from the window pool.
            if (activePopups.Contains(popupContent))
            {
                window = popupContent.window;
            }
            else
            {                
                // Load a window from the pool
                GameObject windowInstance = popupWindowPool.Activate(false, transform);
                window = windowInstance != null ? windowInstance.GetComponent<UIPopupWindow>() : null;
            }
            
            if (window == null)
            {
                Debug.LogWarning("UI Popup Manager : Popup Window can not be found to load Popup Content.");
                // Returns the content instance to its pool so a failed request does not leave it
                // active.
                templatePool.Deactivate(contentInstance);
                return null;
            }

            // Assign template and window to the content, and vice versa
            window.popupContent = popupContent;
            popupContent.transform.SetParent(window.body, false);
            popupContent.window = window;

            // Give the content an opportunity to reset its state
            if (resetContent)
                popupContent.OnReset();

            // Clear event listeners from buttons
            window.onCloseButtonClick.RemoveAllListeners();
            window.onLeftButtonClick.RemoveAllListeners();
            window.onCenterButtonClick.RemoveAllListeners();
            window.onRightButtonClick.RemoveAllListeners();

            // Apply properties from content to window
            window.Apply(windowSizeOverride ?? popupContent.windowSize);
            window.Apply(windowSettingsOverride ?? popupContent.windowSettings);

            return popupContent;
        }

        public void Open(UIPopupContent popup, bool closeAllPopups = false, UIPopupWindow.Animation animation = UIPopupWindow.Animation.Undefined)
        {
            if (closeAllPopups)
                MonoBehaviourSingleton<UIPopupManager>.Instance.CloseActivePopups();

            // The blocker is moved last first and the window after it, so the window is drawn
            // above the blocker and above earlier popups.
            if (blocker != null)
                blocker.transform.SetAsLastSibling();
            popup.window.transform.SetAsLastSibling();

            // The blocker, open animation and activePopups update all happen in EndOfFrameOpen, so
            // the popup is not yet listed as active when Open returns.
            StartCoroutine(EndOfFrameOpen(popup, animation));
        }

        public void Close(UIPopupContent popup, UIPopupWindow.Animation animation = UIPopupWindow.Animation.Undefined)
        {
            // Undefined means no explicit choice, so the inspector's out animation is used; a
            // popup without a window is ignored.
            if (animation == UIPopupWindow.Animation.Undefined)
                animation = windowAnimationOut;

            if (popup.window)
                popup.window.Close(animation);
        }

        public void CloseActivePopups()
        {
            for (int i = 0; i < activePopups.Count; i++)
                Close(activePopups[i]);
        }

        private IEnumerator EndOfFrameOpen(UIPopupContent popup, UIPopupWindow.Animation animation = UIPopupWindow.Animation.Undefined)
        {
            yield return new WaitForEndOfFrame();

            // The blocker opens only for the first popup, while activePopups is still empty; later
            // popups do not open it again.
            if (activePopups.Count == 0 && blockerPrefab != null)
                blockerPrefab.Open();

            if (animation == UIPopupWindow.Animation.Undefined)
                animation = windowAnimationIn;

            popup.window.Open(animation);
            // The popup is recorded only after its window has been told to open, and onPopupActive
            // fires for every opened popup, not only the first.
            activePopups.Add(popup);
            onPopupActive.Invoke();
        }
    }
}
