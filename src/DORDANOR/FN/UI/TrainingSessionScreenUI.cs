/*
 * Drives the header and bulk controls shown over one or more training sessions, forwarding button,
 * dropdown and toggle input to the TrainingSessionManager singleton so one action reaches every
 * session. OnInitialized does the wiring: it clones the primary session viewer as a hidden
 * secondary viewer, attaches all listeners, subscribes to manager events and then closes the
 * screen. OnOpened later shows or hides controls according to the manager's SessionMode. Manager
 * and session events flow back in to refresh the session count, lock communication buttons and
 * visibility toggles for a set time through CoroutineManager, and show network connection
 * notifications. Header layout is recomputed from the RectTransform width, and two confirmation
 * popups for restart and exit are tracked in fields so only one of each is open and their text can
 * be relocalized.
 */
using System.Collections;
using System.Collections.Generic;
using DORDANOR.Art.UI;
using DORDANOR.UI;
using DORDANOR.Utilities.Coroutines;
using I2.Loc;
using DORDANOR.Utilities.Singletons;
using UnityEngine;
using UnityEngine.Networking;
using Assets.Source.GameObjects;
using DORDANOR.Utilities;
using UnityEngine.UI;
using static Assets.Source.GameObjects.Shooter;
using DORDANOR.FN.Managers;
using DORDANOR.Networking.Core;

namespace DORDANOR.FN.UI
{
    /// <summary>
    /// Manager, network and localization subscriptions made in Start and OnInitialized are removed
    /// in OnDestroy. The serialized arrays may hold null slots, and every loop below skips them.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class TrainingSessionScreenUI : UIComponent
    {
        // Serialized Fields

        [Space(15f)]
        [SerializeField]
        private SessionViewerUI primarySessionViewer = null;

        /// <summary>
        /// When on, the secondary viewer is open. The toggle is shown only when the screen is wider
        /// than 1000, and OnClosed forces it off.
        /// </summary>
        [Header("HEADER")]
        [SerializeField]
        private Toggle viewerLayoutToggle = null;

        /// <summary>
        /// Each control is held as an array so the same action can appear in more than one place.
        /// Each entry gets the same listener.
        /// </summary>
        [SerializeField]
        private Button[] exitSessionButtons = null;

        [SerializeField]
        private GameObject condensedHeaderContainer = null;

        [SerializeField]
        private GameObject expandedHeaderContainer = null;

        /// <summary>
        /// Shown only while the manager holds more than one session. UpdateSessionCount sets this.
        /// </summary>
        [Header("MULTIPLE SESSION CONTROLS")]
        [SerializeField]
        private GameObject[] multipleSessionControlsContainers = null;

        /// <summary>
        /// Each label receives the manager's session count as text.
        /// </summary>
        [SerializeField]
        private Text[] sessionCountText = null;

        [SerializeField]
        private Button[] startAllCommunicationButtons = null;

        [SerializeField]
        private Button[] pauseAllCommunicationButtons = null;

        [SerializeField]
        private Button[] restartAllButtons = null;

        [SerializeField]
        private Button[] startSoftwareZeroAllButtons = null;

        [SerializeField]
        private Button[] stopSoftwareZeroAllButtons = null;

        /// <summary>
        /// Each selection is parsed into a SkillLevels value and applied through the manager. On
        /// phones these dropdowns use the UIManager's condensed selector.
        /// </summary>
        [SerializeField]
        private UIDropdown[] allSkillLevelsDropdowns = null;

        [SerializeField]
        private UIDropdown[] allBodyPositionsDropdowns = null;

        /// <summary>
        /// Shown only in Connected mode, and hidden in Saved and Networked.
        /// </summary>
        [Header("NETWORKED SESSION CONTROLS")]
        [SerializeField]
        private GameObject[] networkedSessionControlsContainers = null;

        /// <summary>
        /// Shows the viewer count reported by FNNetworkManager. OnInitialized starts it at 0.
        /// </summary>
        [SerializeField]
        private Text[] connectionCountText = null;

        /// <summary>
        /// Each toggle writes straight to the manager's network visibility. The manager's change
        /// event then syncs and locks all of them.
        /// </summary>
        [SerializeField]
        private Toggle[] sessionVisibilityToggles = null;

        /// <summary>
        /// Length of the lock on the Start/Pause All buttons, passed to CoroutineManager.Duration.
        /// The field defaults to 5.
        /// </summary>
        [SerializeField]
        private float deviceCommunicationDisableDuration = 5f;

        /// <summary>
        /// Length of the lock on the visibility toggles, passed to CoroutineManager.Duration. The
        /// field defaults to 5.
        /// </summary>
        [SerializeField]
        private float sessionVisibilityDisableDuration = 5f;

        // Cached Fields
        private RectTransform rectTransform = null;
        /// <summary>
        /// Set when the exit popup is requested and cleared by its onClose listener. A non-null
        /// value blocks a second popup and tells UpdateLocalization to relabel it.
        /// </summary>
        private UIPopupAlert exitSessionPopup = null;
        /// <summary>
        /// Same pattern as exitSessionPopup, for the restart-all popup.
        /// </summary>
        private UIPopupAlert restartSessionsPopup = null;
        /// <summary>
        /// Clone of primarySessionViewer made in OnInitialized. It is opened only through
        /// SetViewerLayout.
        /// </summary>
        private SessionViewerUI secondarySessionViewer = null;

        /// <summary>
        /// Slots passed by ref to CoroutineManager.StartCoroutine. Each lock has its own field, so
        /// the communication lock and the visibility lock never share one slot.
        /// </summary>
        private IEnumerator disableCommunicationToggleCoroutine = null;
        private IEnumerator disableNetworkVisibilityToggleCoroutine = null;
        /// <summary>
        /// Latest connection notification. Both connection handlers replace it, and OnClosed closes
        /// it.
        /// </summary>
        private UINotificationEntry connectionStatusNotification = null;

        // Properties

        private RectTransform RectTransform
        {
            // Looks up the RectTransform on first use and reuses it after that. RequireComponent
            // on the class guarantees that one exists.
            get
            {
                if(rectTransform == null)
                {
                    rectTransform = GetComponent<RectTransform>();
                }

                return rectTransform;
            }
        }

        // Event Listeners

        #region Event Listeners

        private void Start()
        {
            // Start runs once, whatever mode first opens the screen, so viewer-count updates are
            // subscribed for every later session too.
            FNNetworkManager.Instance.OnViewerCountChange += OnNetworkViewerCountChanged;

            // Connection events are also subscribed here. The handlers return early unless the
            // screen is open and a session is running.
            FNNetworkManager.Instance.HandleClientConnect += OnNetworkConnectionEstablished;
            FNNetworkManager.Instance.HandleStopClient += OnNetworkConnectionLost;
        }

        /// <summary>
        /// Undoes the subscriptions from Start and OnInitialized. Each singleton is null-checked,
        /// so the unsubscribe does not depend on which object is destroyed first.
        /// </summary>
        private void OnDestroy()
        {
            LocalizationManager.OnLocalizeEvent -= UpdateLocalization;

            if(MonoBehaviourSingleton<TrainingSessionManager>.Instance != null)
            {
                MonoBehaviourSingleton<TrainingSessionManager>.Instance.OnSessionAdded -= SessionAdded;
                MonoBehaviourSingleton<TrainingSessionManager>.Instance.OnSessionRemoved -= SessionRemoved;
                MonoBehaviourSingleton<TrainingSessionManager>.Instance.OnNetworkVisibilityChanged -= OnNetworkVisibilityChanged;
            }

            if (FNNetworkManager.Instance != null)
            {
                FNNetworkManager.Instance.OnViewerCountChange -= OnNetworkViewerCountChanged;
                FNNetworkManager.Instance.HandleClientConnect -= OnNetworkConnectionEstablished;
                FNNetworkManager.Instance.HandleStopClient -= OnNetworkConnectionLost;
            }
        }

        #endregion // Event Listeners

        #region UI Component Implementation

        /// <summary>
        /// Wires listeners and manager events, then calls Close(false), so the screen starts hidden
        /// until the session flow opens it.
        /// </summary>
        protected override void OnInitialized()
        {
            // Setup
            if(secondarySessionViewer == null && primarySessionViewer != null)
            {
                // The clone shares the primary's parent, so it sits in the same layout, and it is
                // closed at once. The null check on secondarySessionViewer keeps a repeated
                // initialization from cloning a second time.
                secondarySessionViewer = Instantiate(primarySessionViewer, primarySessionViewer.transform.parent) as SessionViewerUI;

                if (secondarySessionViewer != null)
                {
                    secondarySessionViewer.Close();
                }
            }

            // Relabels any open popup when the language changes.
            LocalizationManager.OnLocalizeEvent += UpdateLocalization;

            // Initialize
            MonoBehaviourSingleton<TrainingSessionManager>.Instance.OnSessionAdded += SessionAdded;
            MonoBehaviourSingleton<TrainingSessionManager>.Instance.OnSessionRemoved += SessionRemoved;
            MonoBehaviourSingleton<TrainingSessionManager>.Instance.OnNetworkVisibilityChanged += OnNetworkVisibilityChanged;

            // Shows 0 viewers until FNNetworkManager reports a count.
            OnNetworkViewerCountChanged(0);

            // Events
            for(int i = 0, count = exitSessionButtons.Length; i < count; i++)
            {
                Button button = exitSessionButtons[i];
                if(button == null) { continue; }

                button.onClick.AddListener(OpenExitSessionPopup);
            }

            // Start and Pause All call the manager with true and false. Each session that changes
            // mode then triggers DeviceCommunicationModeChanged, which locks these buttons for
            // deviceCommunicationDisableDuration.
            for(int i = 0, count = startAllCommunicationButtons.Length; i < count; i++)
            {
                Button button = startAllCommunicationButtons[i];
                if(button == null) { continue; }

                button.onClick.AddListener(() => { MonoBehaviourSingleton<TrainingSessionManager>.Instance.SetDeviceCommunicationMode(true); });
            }

            for(int i = 0, count = pauseAllCommunicationButtons.Length; i < count; i++)
            {
                Button button = pauseAllCommunicationButtons[i];
                if(button == null) { continue; }

                button.onClick.AddListener(()=> { MonoBehaviourSingleton<TrainingSessionManager>.Instance.SetDeviceCommunicationMode(false); });
            }

            // Restart goes through a confirmation popup rather than calling the manager directly.
            for(int i = 0, count = restartAllButtons.Length; i < count; i++)
            {
                Button button = restartAllButtons[i];
                if(button == null) { continue; }

                button.onClick.AddListener(OpenRestartSessionsPopup);
            }

            // OnOpened hides these buttons in field mode and outside Connected mode, so they can
            // only be pressed in a connected session that is not in field mode.
            for(int i = 0, count = startSoftwareZeroAllButtons.Length; i < count; i++)
            {
                Button button = startSoftwareZeroAllButtons[i];
                if(button == null) { continue; }

                button.onClick.AddListener(() => { MonoBehaviourSingleton<TrainingSessionManager>.Instance.SetSofwareZeroMode(true); });
            }

            for(int i = 0, count = stopSoftwareZeroAllButtons.Length; i < count; i++)
            {
                Button button = stopSoftwareZeroAllButtons[i];
                if(button == null) { continue; }

                button.onClick.AddListener(() => { MonoBehaviourSingleton<TrainingSessionManager>.Instance.SetSofwareZeroMode(false); });
            }

            for(int i = 0, count = allSkillLevelsDropdowns.Length; i < count; i++)
            {
                UIDropdown dropdown = allSkillLevelsDropdowns[i];

                if(dropdown == null) { continue; }

                // Only the first selected item is read, and its UUID must be the exact name of a
                // SkillLevels member, or Enum.Parse throws. The selection is cleared after the
                // value is sent. Because dropdown is declared inside the loop body, each lambda
                // captures its own dropdown.
                dropdown.OnSelectedItemsChanged.AddListener((List<UIDropdownItem> selectedItems) => {
                    MonoBehaviourSingleton<TrainingSessionManager>.Instance.SetShooterSkillLevel((SkillLevels)System.Enum.Parse(typeof(SkillLevels),selectedItems[0].UUID));
                    dropdown.UnselectAllItems(false);
                });
            }

            for(int i = 0, count = allBodyPositionsDropdowns.Length; i < count; i++)
            {
                UIDropdown dropdown = allBodyPositionsDropdowns[i];

                if(dropdown == null) { continue; }

                // Same pattern for BodyPositions: the first item's UUID must name a BodyPositions
                // member.
                dropdown.OnSelectedItemsChanged.AddListener((List<UIDropdownItem> selectedItems) => {
                    MonoBehaviourSingleton<TrainingSessionManager>.Instance.SetShooterBodyPosition((BodyPositions)System.Enum.Parse(typeof(BodyPositions), selectedItems[0].UUID));
                    dropdown.UnselectAllItems(false);
                });
            }

            if(viewerLayoutToggle != null)
            {
                // SetViewerLayout also runs when code changes isOn, as OnClosed and
                // OnRectTransformChanged do. Forcing the toggle off therefore closes the secondary
                // viewer.
                viewerLayoutToggle.onValueChanged.AddListener(SetViewerLayout);
            }

            for(int i = 0, count = sessionVisibilityToggles.Length; i < count; i++)
            {
                Toggle toggle = sessionVisibilityToggles[i];
                if(toggle == null) { continue; }

                // The method group binds to the manager instance fetched at this moment, so later
                // toggle changes go to that same instance.
                toggle.onValueChanged.AddListener(MonoBehaviourSingleton<TrainingSessionManager>.Instance.SetNetworkVisibilityMode);
            }

            // On phones both dropdown sets switch to the UIManager's condensed entry selector.
            // Other devices keep the selector assigned on each dropdown.
            if(ScriptableObjectSingleton<ApplicationManager>.Instance.IsPhone)
            {
                for(int i = 0, count = allSkillLevelsDropdowns.Length; i < count; i++)
                {
                    UIDropdown dropdown = allSkillLevelsDropdowns[i];
                    if(dropdown == null) { continue; }

                    dropdown.DropdownEntrySelector = MonoBehaviourSingleton<UIManager>.Instance.CondensedDropdownSelector;
                }

                for(int i = 0, count = allBodyPositionsDropdowns.Length; i < count; i++)
                {
                    UIDropdown dropdown = allBodyPositionsDropdowns[i];
                    if(dropdown == null) { continue; }

                    dropdown.DropdownEntrySelector = MonoBehaviourSingleton<UIManager>.Instance.CondensedDropdownSelector;
                }
            }

            Close(false);
        }

        /// <summary>
        /// Chooses control visibility from the manager's SessionMode each time the screen opens,
        /// then opens the primary viewer and refreshes the count. Saved and Networked hide the
        /// communication, restart and software-zero buttons, the body-position dropdowns and the
        /// networked containers, while skill levels stay visible. Connected shows all of them,
        /// except software zero in field mode. A mode outside these three cases leaves the
        /// visibility from the previous open unchanged.
        /// </summary>
        protected override void OnOpened(bool calledFromOnEnable)
        {
            // Keep the screen awake during a session
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            // Some components should not be active while viewing a saved training session
            switch(MonoBehaviourSingleton<TrainingSessionManager>.Instance.SessionMode)
            {
                // In Saved mode, skill-level dropdowns are the only bulk control this case leaves
                // visible.
                case TrainingSessionManager.TrainingSessionMode.Saved:
                    for(int i = 0, count = startAllCommunicationButtons.Length; i < count; i++)
                    {
                        Button button = startAllCommunicationButtons[i];
                        if(button == null) { continue; }

                        button.gameObject.SetActive(false);
                    }

                    for(int i = 0, count = pauseAllCommunicationButtons.Length; i < count; i++)
                    {
                        Button button = pauseAllCommunicationButtons[i];
                        if(button == null) { continue; }

                        button.gameObject.SetActive(false);
                    }

                    for(int i = 0, count = restartAllButtons.Length; i < count; i++)
                    {
                        Button button = restartAllButtons[i];
                        if(button == null) { continue; }

                        button.gameObject.SetActive(false);
                    }

                    for(int i = 0, count = startSoftwareZeroAllButtons.Length; i < count; i++)
                    {
                        Button button = startSoftwareZeroAllButtons[i];
                        if(button == null) { continue; }

                        button.gameObject.SetActive(false);
                    }

                    for(int i = 0, count = stopSoftwareZeroAllButtons.Length; i < count; i++)
                    {
                        Button button = stopSoftwareZeroAllButtons[i];
                        if(button == null) { continue; }

                        button.gameObject.SetActive(false);
                    }

                    for(int i = 0, count = allSkillLevelsDropdowns.Length; i < count; i++)
                    {
                        UIDropdown dropdown = allSkillLevelsDropdowns[i];
                        if(dropdown == null) { continue; }

                        dropdown.gameObject.SetActive(true);
                    }

                    for(int i = 0, count = allBodyPositionsDropdowns.Length; i < count; i++)
                    {
                        UIDropdown dropdown = allBodyPositionsDropdowns[i];
                        if(dropdown == null) { continue; }

                        dropdown.gameObject.SetActive(false);
                    }

                    for(int i = 0, count = networkedSessionControlsContainers.Length; i < count; i++)
                    {
                        GameObject go = networkedSessionControlsContainers[i];
                        if(go == null) { continue; }

                        go.SetActive(false);
                    }
                    break;
                // Connected is the only mode that shows device controls, body positions and the
                // networked containers.
                case TrainingSessionManager.TrainingSessionMode.Connected:
                    for(int i = 0, count = startAllCommunicationButtons.Length; i < count; i++)
                    {
                        Button button = startAllCommunicationButtons[i];
                        if(button == null) { continue; }

                        button.gameObject.SetActive(true);
                    }

                    for(int i = 0, count = pauseAllCommunicationButtons.Length; i < count; i++)
                    {
                        Button button = pauseAllCommunicationButtons[i];
                        if(button == null) { continue; }

                        button.gameObject.SetActive(true);
                    }

                    for(int i = 0, count = restartAllButtons.Length; i < count; i++)
                    {
                        Button button = restartAllButtons[i];
                        if(button == null) { continue; }

                        button.gameObject.SetActive(true);
                    }

                    for(int i = 0, count = startSoftwareZeroAllButtons.Length; i < count; i++)
                    {
                        Button button = startSoftwareZeroAllButtons[i];
                        if(button == null) { continue; }

                        // Software zero mode is disabled when in field mode
                        button.gameObject.SetActive(!MonoBehaviourSingleton<TrainingSessionManager>.Instance.IsInFieldMode);
                    }

                    for(int i = 0, count = stopSoftwareZeroAllButtons.Length; i < count; i++)
                    {
                        Button button = stopSoftwareZeroAllButtons[i];
                        if(button == null) { continue; }

                        // Software zero mode is disabled when in field mode
                        button.gameObject.SetActive(!MonoBehaviourSingleton<TrainingSessionManager>.Instance.IsInFieldMode);
                    }

                    for(int i = 0, count = allSkillLevelsDropdowns.Length; i < count; i++)
                    {
                        UIDropdown dropdown = allSkillLevelsDropdowns[i];
                        if(dropdown == null) { continue; }

                        dropdown.gameObject.SetActive(true);
                    }

                    for(int i = 0, count = allBodyPositionsDropdowns.Length; i < count; i++)
                    {
                        UIDropdown dropdown = allBodyPositionsDropdowns[i];
                        if(dropdown == null) { continue; }

                        dropdown.gameObject.SetActive(true);
                    }

                    for(int i = 0, count = networkedSessionControlsContainers.Length; i < count; i++)
                    {
                        GameObject go = networkedSessionControlsContainers[i];
                        if(go == null) { continue; }

                        go.SetActive(true);
                    }
                    break;
                // Networked applies exactly the same visibility as Saved.
                case TrainingSessionManager.TrainingSessionMode.Networked:
                    for(int i = 0, count = startAllCommunicationButtons.Length; i < count; i++)
                    {
                        Button button = startAllCommunicationButtons[i];
                        if(button == null) { continue; }

                        button.gameObject.SetActive(false);
                    }

                    for(int i = 0, count = pauseAllCommunicationButtons.Length; i < count; i++)
                    {
                        Button button = pauseAllCommunicationButtons[i];
                        if(button == null) { continue; }

                        button.gameObject.SetActive(false);
                    }

                    for(int i = 0, count = restartAllButtons.Length; i < count; i++)
                    {
                        Button button = restartAllButtons[i];
                        if(button == null) { continue; }

                        button.gameObject.SetActive(false);
                    }

                    for(int i = 0, count = startSoftwareZeroAllButtons.Length; i < count; i++)
                    {
                        Button button = startSoftwareZeroAllButtons[i];
                        if(button == null) { continue; }

                        button.gameObject.SetActive(false);
                    }

                    for(int i = 0, count = stopSoftwareZeroAllButtons.Length; i < count; i++)
                    {
                        Button button = stopSoftwareZeroAllButtons[i];
                        if(button == null) { continue; }

                        button.gameObject.SetActive(false);
                    }

                    for(int i = 0, count = allSkillLevelsDropdowns.Length; i < count; i++)
                    {
                        UIDropdown dropdown = allSkillLevelsDropdowns[i];
                        if(dropdown == null) { continue; }

                        dropdown.gameObject.SetActive(true);
                    }

                    for(int i = 0, count = allBodyPositionsDropdowns.Length; i < count; i++)
                    {
                        UIDropdown dropdown = allBodyPositionsDropdowns[i];
                        if(dropdown == null) { continue; }

                        dropdown.gameObject.SetActive(false);
                    }

                    for(int i = 0, count = networkedSessionControlsContainers.Length; i < count; i++)
                    {
                        GameObject go = networkedSessionControlsContainers[i];
                        if(go == null) { continue; }

                        go.SetActive(false);
                    }
                    break;
            }

			if(primarySessionViewer != null)
			{       
				// Passes false only in Networked mode, and true in every other mode.
				primarySessionViewer.Open(MonoBehaviourSingleton<TrainingSessionManager>.Instance.SessionMode != TrainingSessionManager.TrainingSessionMode.Networked);
            }

            // Also sets the multi-session containers, which the switch above does not touch.
            UpdateSessionCount();
        }

        protected override void OnClosed(bool calledFromOnDisable)
        {
            // Restores the system screen sleep setting
            Screen.sleepTimeout = SleepTimeout.SystemSetting;

            // Reset stuff
            if(viewerLayoutToggle != null)
            {
                // When this changes the value, the toggle's listener closes the secondary viewer,
                // so the next open starts with one viewer.
                viewerLayoutToggle.isOn = false;
            }

            // Reset notification field
            if(connectionStatusNotification != null)
            {
                // Closes the current notification with no follow-up callback.
                connectionStatusNotification.Close(null);
            }
        }

        /// <summary>
        /// Recomputes header layout from the current width. isExpanded is the exact negation of
        /// isCondensed, so exactly one header container is active. For example, width 900 on a
        /// tablet gives condensed false, expanded true and a hidden layout toggle. Width 1200 also
        /// shows the toggle, and any width on a phone gives the condensed header.
        /// </summary>
        protected override void OnRectTransformChanged(bool calledFromOpen, bool calledFromOnEnable)
        {
            bool isCondensed = ScriptableObjectSingleton<ApplicationManager>.Instance.IsPhone || RectTransform.rect.width < 800;
            bool isExpanded = ScriptableObjectSingleton<ApplicationManager>.Instance.IsPhone == false && RectTransform.rect.width >= 800;

            if(condensedHeaderContainer != null)
            {
                condensedHeaderContainer.SetActive(isCondensed);
            }

            if(expandedHeaderContainer != null)
            {
                expandedHeaderContainer.SetActive(isExpanded);
            }

            if(viewerLayoutToggle != null)
            {
                bool isToggleable = RectTransform.rect.width > 1000;

                // At 1000 or below, the toggle is forced off before it is hidden, which closes the
                // secondary viewer. Above 1000 the user's choice is kept.
                viewerLayoutToggle.isOn = viewerLayoutToggle.isOn && isToggleable;
                viewerLayoutToggle.gameObject.SetActive(isToggleable);
            }
        }

        #endregion // UI Component Implementation

        #region Training Session Screen UI

        /// <summary>
        /// The null checks cover the case where no primary viewer was assigned, so no clone exists.
        /// </summary>
        private void SetViewerLayout(bool toggle)
        {
            if (toggle)
            {
                if (secondarySessionViewer != null)
                {
                    secondarySessionViewer.Open();
                }
            }
            else
            {
                if (secondarySessionViewer != null)
                {
                    secondarySessionViewer.Close();
                }
            }
        }

        /// <summary>
        /// Subscribes to the new session's communication event so its mode changes lock the bulk
        /// buttons. SessionRemoved unsubscribes to match.
        /// </summary>
        private void SessionAdded(Session session)
        {
            if(session == null) { return; }

            session.OnDeviceCommunicationModeChanged += DeviceCommunicationModeChanged;
            UpdateSessionCount();
        }

        private void SessionRemoved(Session session)
        {
            if(session == null) { return; }

            session.OnDeviceCommunicationModeChanged -= DeviceCommunicationModeChanged;
            UpdateSessionCount();
        }

        /// <summary>
        /// For example, with 1 session the labels show "1" and the multi-session containers hide.
        /// With 2 sessions they show "2" and the containers appear.
        /// </summary>
        private void UpdateSessionCount()
        {
            int count = MonoBehaviourSingleton<TrainingSessionManager>.Instance.Sessions.Count;

            for(int i = 0, c = sessionCountText.Length; i < c; i++)
            {
                Text text = sessionCountText[i];
                if(text == null) { continue; }

                text.text = count.ToString();
            }

            for(int i = 0, c = multipleSessionControlsContainers.Length; i < c; i++)
            {
                GameObject go = multipleSessionControlsContainers[i];
                if(go == null) { continue; }

                go.SetActive(count > 1);
            }
        }

        /// <summary>
        /// Runs for every subscribed session whose communication mode changes, and ignores the new
        /// value, so the lock is the same for start and pause. The same ref field is passed every
        /// time, so all sessions drive one shared slot rather than one each.
        /// </summary>
        private void DeviceCommunicationModeChanged(bool isCommunicatingWithDevice)
        {
            // Delay Start/Pause All buttons to prevent spamming
            MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref disableCommunicationToggleCoroutine,
                MonoBehaviourSingleton<CoroutineManager>.Instance.Duration(deviceCommunicationDisableDuration,
                    // Disable all communication buttons
                    () =>
                    {
                        for(int i = 0, count = startAllCommunicationButtons.Length; i < count; i++)
                        {
                            Button button = startAllCommunicationButtons[i];
                            if(button == null) { continue; }

                            button.interactable = false;
                        }

                        for (int i = 0, count = pauseAllCommunicationButtons.Length; i < count; i++)
                        {
                            Button button = pauseAllCommunicationButtons[i];
                            if (button == null) { continue; }

                            button.interactable = false;
                        }
                    },
                    // Reenable all communicatio buttons
                    () =>
                    {
                        for(int i = 0, count = startAllCommunicationButtons.Length; i < count; i++)
                        {
                            Button button = startAllCommunicationButtons[i];
                            if(button == null) { continue; }

                            button.interactable = true;
                        }

                        for (int i = 0, count = pauseAllCommunicationButtons.Length; i < count; i++)
                        {
                            Button button = pauseAllCommunicationButtons[i];
                            if (button == null) { continue; }

                            button.interactable = true;
                        }
                    }));
        }

        /// <summary>
        /// Unlike the communication lock, this first copies isPublic into every toggle, so they
        /// agree with the manager even if the change came from elsewhere. Setting isOn raises
        /// onValueChanged when the value differs, which calls SetNetworkVisibilityMode again with
        /// the same value.
        /// </summary>
        private void OnNetworkVisibilityChanged(bool isPublic)
        {
            // Delay session visibility toggles to prevent spamming
            MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref disableNetworkVisibilityToggleCoroutine,
                MonoBehaviourSingleton<CoroutineManager>.Instance.Duration(sessionVisibilityDisableDuration,
                    // Disable all session visibility toggles
                    () =>
                    {
                        for(int i = 0, count = sessionVisibilityToggles.Length; i < count; i++)
                        {
                            Toggle toggle = sessionVisibilityToggles[i];
                            if(toggle == null) { continue; }

                            toggle.isOn = isPublic;
                            toggle.interactable = false;
                        }
                    },
                    // Reenable all session visibility toggles
                    () =>
                    {
                        for(int i = 0, count = sessionVisibilityToggles.Length; i < count; i++)
                        {
                            Toggle toggle = sessionVisibilityToggles[i];
                            if(toggle == null) { continue; }

                            toggle.interactable = true;
                        }
                    }));
        }

        private void OnNetworkConnectionEstablished(NetworkConnection connection)
        {
            // Ignored unless the screen is open and the manager reports InSession.
            if (IsOpen == false || MonoBehaviourSingleton<TrainingSessionManager>.Instance.InSession == false) { return; }

            // Replace the notification currently shown, if any
            if(connectionStatusNotification != null)
            {
                // The new notification is shown from the close callback, so the old one finishes
                // closing first and the field is reassigned only then.
                connectionStatusNotification.Close(() => connectionStatusNotification = MonoBehaviourSingleton<UINotificationManager>.Instance.ShowNotification(GoogleTranslation.TitleCase(ScriptLocalization.ScriptAccess.NETWORK_CONNECTION_ESTABLISHED), null, 2.5f, true));
            }
			else
			{
                // Otherwise show a new notification
                connectionStatusNotification = MonoBehaviourSingleton<UINotificationManager>.Instance.ShowNotification(GoogleTranslation.TitleCase(ScriptLocalization.ScriptAccess.NETWORK_CONNECTION_ESTABLISHED), null, 2.5f, true);
            }
        }

        private void OnNetworkConnectionLost()
        {
            // Same guard as OnNetworkConnectionEstablished.
            if (IsOpen == false || MonoBehaviourSingleton<TrainingSessionManager>.Instance.InSession == false) { return; }

            // Replace the notification currently shown, if any
            if(connectionStatusNotification != null)
            {
                // Same replacement as OnNetworkConnectionEstablished, with the lost message and 0f
                // in place of 2.5f.
                connectionStatusNotification.Close(() => connectionStatusNotification = MonoBehaviourSingleton<UINotificationManager>.Instance.ShowNotification(GoogleTranslation.TitleCase(ScriptLocalization.ScriptAccess.NETWORK_CONNECTION_LOST), null, 0f, true));
            }
			else
			{
                // Otherwise show a new notification
                connectionStatusNotification = MonoBehaviourSingleton<UINotificationManager>.Instance.ShowNotification(GoogleTranslation.TitleCase(ScriptLocalization.ScriptAccess.NETWORK_CONNECTION_LOST), null, 0f, true);
            }
        }

        /// <summary>
        /// Writes the reported count into every connection label. Nothing else on the screen reads
        /// it.
        /// </summary>
        private void OnNetworkViewerCountChanged(int connectionCount)
        {
            for(int i = 0, count = connectionCountText.Length; i < count; i++)
            {
                Text text = connectionCountText[i];
                if(text == null) { continue; }

                text.text = connectionCount.ToString();
            }
        }

        #endregion // Training Session Screen UI

        #region Popup Alerts

        /// <summary>
        /// The field acts as an open flag: a second click while the popup is up returns early, and
        /// onClose resets it. If the popup manager returns nothing of type UIPopupAlert, the field
        /// stays null, so a later click can try again.
        /// </summary>
        private void OpenRestartSessionsPopup()
        {
            if(restartSessionsPopup != null) { return; }

            restartSessionsPopup = MonoBehaviourSingleton<UIPopupManager>.Instance.Request("Alert", true) as UIPopupAlert;
            if(restartSessionsPopup == null) { return; }

            restartSessionsPopup.message = ScriptLocalization.ScriptAccess.SURE_RESTART_ALL_SESSIONS;
            // The dirty check runs when the popup is built. UpdateLocalization checks it again on
            // a language change.
            if(MonoBehaviourSingleton<TrainingSessionManager>.Instance.AreAnySessionsDirty)
            {
                restartSessionsPopup.message += " " + ScriptLocalization.ScriptAccess.UNSAVED_DATA_WILL_BE_LOST;
            }

            restartSessionsPopup.window.headerLabel = ScriptLocalization.ScriptAccess.RESTART_SESSION;
            restartSessionsPopup.window.leftButtonLabel = ScriptLocalization.ScriptAccess.CANCEL;
            restartSessionsPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.RESTART;

            // Only the right button is wired to an action here.
            restartSessionsPopup.window.onRightButtonClick.AddListener(() => { MonoBehaviourSingleton<TrainingSessionManager>.Instance.RestartTraining(); });

            restartSessionsPopup.window.onClose.AddListener(() => { restartSessionsPopup = null; });

            MonoBehaviourSingleton<UIPopupManager>.Instance.Open(restartSessionsPopup, false, UIPopupWindow.Animation.Undefined);
        }

        /// <summary>
        /// Mirrors OpenRestartSessionsPopup with the exit texts and ExitTraining.
        /// </summary>
        private void OpenExitSessionPopup()
        {
			if (exitSessionPopup != null) { return; }

			exitSessionPopup = MonoBehaviourSingleton<UIPopupManager>.Instance.Request("Alert", true) as UIPopupAlert;

			if (exitSessionPopup == null) { return; }

			exitSessionPopup.message = ScriptLocalization.ScriptAccess.SURE_EXIT_SESSION;
			if (MonoBehaviourSingleton<TrainingSessionManager>.Instance.AreAnySessionsDirty)
			{
				exitSessionPopup.message += " " + ScriptLocalization.ScriptAccess.UNSAVED_DATA_WILL_BE_LOST;
			}

			exitSessionPopup.window.headerLabel = ScriptLocalization.ScriptAccess.EXIT_SESSION;
			exitSessionPopup.window.leftButtonLabel = ScriptLocalization.ScriptAccess.CANCEL;
			exitSessionPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.EXIT;

			exitSessionPopup.window.onRightButtonClick.AddListener(() => { MonoBehaviourSingleton<TrainingSessionManager>.Instance.ExitTraining(); });

			exitSessionPopup.window.onClose.AddListener(() => { exitSessionPopup = null; });

			MonoBehaviourSingleton<UIPopupManager>.Instance.Open(exitSessionPopup, false, UIPopupWindow.Animation.Undefined);
        }

        #endregion // Popup Alerts

        /// <summary>
        /// Rebuilds the text of whichever popups are open, using the same strings as when they were
        /// built. The dirty state is read again, so the unsaved-data sentence can appear or
        /// disappear.
        /// </summary>
        private void UpdateLocalization()
        {
            if(exitSessionPopup != null)
            {
                exitSessionPopup.message = ScriptLocalization.ScriptAccess.SURE_EXIT_SESSION;
                if(MonoBehaviourSingleton<TrainingSessionManager>.Instance.AreAnySessionsDirty)
                {
                    exitSessionPopup.message += " " + ScriptLocalization.ScriptAccess.UNSAVED_DATA_WILL_BE_LOST;
                }

                exitSessionPopup.window.headerLabel = ScriptLocalization.ScriptAccess.EXIT_SESSION;
                exitSessionPopup.window.leftButtonLabel = ScriptLocalization.ScriptAccess.CANCEL;
                exitSessionPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.EXIT;
            }

            if(restartSessionsPopup != null)
            {
                restartSessionsPopup.message = ScriptLocalization.ScriptAccess.SURE_RESTART_ALL_SESSIONS;
                if(MonoBehaviourSingleton<TrainingSessionManager>.Instance.AreAnySessionsDirty)
                {
                    restartSessionsPopup.message += " " + ScriptLocalization.ScriptAccess.UNSAVED_DATA_WILL_BE_LOST;
                }

                restartSessionsPopup.window.headerLabel = ScriptLocalization.ScriptAccess.RESTART_SESSION;
                restartSessionsPopup.window.leftButtonLabel = ScriptLocalization.ScriptAccess.CANCEL;
                restartSessionsPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.RESTART;
            }
        }
    }
}
