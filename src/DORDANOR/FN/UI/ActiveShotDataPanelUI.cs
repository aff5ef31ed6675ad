using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DORDANOR.FN.UI {

    /// <summary>
    /// The main panel of the ActiveShotDataUI class that displays any data associated with the current <see cref="Assets.Source.GameObjects.Shot"/>.
    /// </summary>
    public class ActiveShotDataPanelUI : DataViewerPanelUI {

        /// <summary>
        /// The default view that the panel shows when the client first enters the <see cref="Assets.Source.Controllers.SceneController.SessionViewer"/>.
        /// </summary>
        /// <remarks>This is set via the editor.</remarks>
        [SerializeField, Space(15.0f)]
        private View defaultView;

        /// <summary>
        /// The GameObject of the info screen that shows when there is no selected <see cref="Assets.Source.GameObjects.Shot"/> in the <see cref="QuickDraw2.Components.Areas.Area"/>.
        /// </summary>
        /// <remarks>This is set via the editor.</remarks>
        [SerializeField]
        private GameObject noActiveShotNotification;

#pragma warning disable 0649

        /// <summary>
        /// The toggle that switches the panel to the "Details" container that displays the <see cref="Assets.Source.GameObjects.Shot"/> details.
        /// </summary>
        /// <remarks>This is set via the editor.</remarks>
        [SerializeField, Header("DETAILS")]
        private Toggle detailsToggle;

        /// <summary>
        /// The container that displays the active <see cref="Assets.Source.GameObjects.Shot"/> details.
        /// </summary>
        /// <remarks>This is set via the editor.</remarks>
        [SerializeField]
        private GameObject detailsContainer;

        /// <summary>
        /// The UI component that displays the details of the <see cref="Assets.Source.GameObjects.Shot"/> in the "Details" container.
        /// </summary>
        /// <remarks>This is set via the editor.</remarks>
        [SerializeField]
        private ShotDataUI shotData;

        /// <summary>
        /// The toggle that switches the panel to the "Comments" container that displays the <see cref="Assets.Source.GameObjects.Shot"/> comments.
        /// </summary>
        /// <remarks>This is set via the editor.</remarks>
        [SerializeField, Header("COMMENTS")]
        private Toggle commentsToggle;

        /// <summary>
        /// The container that displays the active <see cref="Assets.Source.GameObjects.Shot"/> comments.
        /// </summary>
        /// <remarks>This is set via the editor.</remarks>
        [SerializeField]
        private GameObject commentsContainer;

        /// <summary>
        /// The UI component that displays the comments of the <see cref="Assets.Source.GameObjects.Shot"/> in the "Comments" container.
        /// </summary>
        /// <remarks>This is set via the editor.</remarks>
        [SerializeField]
        private ShotCommentsUI shotComments;

        /// <summary>
        /// The Text component that displays the comment count of the <see cref="Assets.Source.GameObjects.Shot"/>.
        /// </summary>
        /// <remarks>This is set via the editor.</remarks>
        [SerializeField]
        private Text commentCountText;

        /// <summary>
        /// The button that calls the <see cref="RemoveShot()"/> method.
        /// </summary>
        /// <remarks>This is set via the editor.</remarks>
        [SerializeField, Header("BUTTONS")]
        private Button removeShotButton;

        /// <summary>
        /// The button that calls the <see cref="UnselectShot()"/> method.
        /// </summary>
        /// <remarks>This is set via the editor.</remarks>
        [SerializeField]
        private Button unselectShotButton;

#pragma warning restore 0649

        /// <summary>
        /// Maps a <see cref="View"/> to a toggle.
        /// </summary>
        private Dictionary<View, Toggle> viewToToggle = new Dictionary<View, Toggle>();

        /// <summary>
        /// Maps a <see cref="View"/> to a container.
        /// </summary>
        private Dictionary<View, GameObject> viewToContainer = new Dictionary<View, GameObject>();

        /// <summary>
        /// The <see cref="Assets.Source.GameObjects.Shot"/> whose data will be displayed.
        /// </summary>
        private Assets.Source.GameObjects.Shot shot = null;

        /// <summary>
        /// Stores the reference to the currently open popup window.
        /// </summary>
        private DORDANOR.Art.UI.UIPopupAlert removeShotPopup = null;

        /// <summary>
        /// The currently displayed <see cref="View"/> of the panel.
        /// </summary>
        private View currentView;

        /// <summary>
        /// Called when the object this component is attached to is destroyed.
        /// </summary>
        protected override void OnDestroy() {
            // Runs the base cleanup first, then drops the localization subscription added in
            // OnInitialized so a destroyed panel is no longer called back when the language
            // changes.
            base.OnDestroy();

            // Remove ILocalize events
            LocalizationManager.OnLocalizeEvent -= this.UpdateLocalization;
        }

        /// <summary>
        /// Overridable method that is called by <see cref="SessionViewerComponent.Initialize(SessionViewerUI)" />. Inheriting classes should define all their initialization code in this method instead of Start()
        /// </summary>
        /// <remarks>Generally, Unity throws a NullReferenceException if any of its components are assigned and their Start method depends on another GameObject.
        /// To prevent this, it is best to create a stubbed version of Start (called OnInitialized in this case)
        /// that doesn't require any component assigned to the GameObject via the editor.</remarks>
        protected override void OnInitialized() {
            // Add ILocalize events
            LocalizationManager.OnLocalizeEvent += this.UpdateLocalization;

            // Add Views
            viewToToggle.Add(View.Details, detailsToggle);
            // Dictionary.Add throws on a duplicate key, so OnInitialized must run only once per
            // panel; a second call would throw here before any listener is wired.
            viewToToggle.Add(View.Comments, commentsToggle);
            // Null toggles or containers are still stored; every lookup below checks the stored
            // value for null, so an unassigned editor field is tolerated.
            viewToContainer.Add(View.Details, detailsContainer);
            viewToContainer.Add(View.Comments, commentsContainer);

            // Setup toggle events
            if (detailsToggle != null) {
                // The toggle reports both on and off; off only hides the matching container, while
                // on makes this view current and locks its toggle.
                detailsToggle.onValueChanged.AddListener((toggle) => {
                    this.SetView(View.Details, toggle);
                });
            }
            if (commentsToggle != null) {
                commentsToggle.onValueChanged.AddListener((toggle) => {
                    this.SetView(View.Comments, toggle);
                });
            }

            // Setup callbacks
            if (removeShotButton != null) {
                // Removal opens a confirmation popup first; the shot is removed only when the
                // right button of that popup is clicked.
                removeShotButton.onClick.AddListener(RemoveShot);
            }
            if (unselectShotButton != null) {
                unselectShotButton.onClick.AddListener(UnselectShot);
            }

            // Refresh UI
            this.Refresh();
        }

        /// <summary>
        /// Called after a call to <see cref="Initialize(SessionViewerUI)"/> but when the client is re-entering the <see cref="SceneController.SessionViewer"/>.
        /// </summary>
        protected override void OnReset() {
            // Clearing the shot before Refresh makes Refresh take its no-data branch, hiding every
            // container and disabling both buttons.
            this.shot = null;

            // Close any open popup windows without any transition
            if (removeShotPopup != null) {
                // A popup left open from the previous visit would still hold a removal callback
                // for a shot that is no longer shown, so it is closed at once with no animation.
                DORDANOR.Utilities.Singletons.MonoBehaviourSingleton<DORDANOR.Art.UI.UIPopupManager>.Instance.Close(removeShotPopup, DORDANOR.Art.UI.UIPopupWindow.Animation.Undefined);
                // The onClose listener would also clear this field, but it is set here as well so
                // the field is empty even if the close does not invoke that listener.
                removeShotPopup = null;
            }

            // Refresh UI
            this.Refresh();
        }

        /// <summary>
        /// Called after the panel UI has finished opening/animating.
        /// </summary>
        /// <param name="calledFromOnEnable">True if this method was called from OnEnable.</param>
        protected override void OnOpened(bool calledFromOnEnable) {
            // Only switches the toggle on; the toggle's value-changed listener does the actual
            // view switch, so nothing changes if the default view's toggle is unassigned.
            this.SetView(this.defaultView);
        }

        /// <summary>
        /// Called when this panel is added to the <see cref="DataViewerUI"/>.
        /// </summary>
        protected override void OnAddListeners() {
            // Add SessionViewer event listeners
            sessionViewer.OnSessionViewerReset += this.Reset;
            // Shot added and removed events are not handled here; this panel only follows
            // selection and comment changes of the shown shot.
            sessionViewer.OnSessionInitialized += this.OnSessionInitialized;
            sessionViewer.OnSessionRestarted += this.Reset;
            sessionViewer.OnShotSelected += this.OnShotSelected;
            sessionViewer.OnShotUnselected += this.OnShotUnselected;
            sessionViewer.OnShotCommentAdded += this.OnShotCommentAdded;
            sessionViewer.OnShotCommentRemoved += this.OnShotCommentRemoved;
        }
        /// <summary>
        /// Called when this panel is removed from the <see cref="DORDANOR.FN.UI.DataViewerUI"/>.
        /// </summary>
        protected override void OnRemoveListeners() {
            // Remove SessionViewer event listeners
            sessionViewer.OnSessionViewerReset -= this.Reset;
            // Must mirror OnAddListeners exactly, otherwise the session viewer keeps calling a
            // removed panel.
            sessionViewer.OnSessionInitialized -= this.OnSessionInitialized;
            sessionViewer.OnSessionRestarted -= this.Reset;
            sessionViewer.OnShotSelected -= this.OnShotSelected;
            sessionViewer.OnShotUnselected -= this.OnShotUnselected;
            sessionViewer.OnShotCommentAdded -= this.OnShotCommentAdded;
            sessionViewer.OnShotCommentRemoved -= this.OnShotCommentRemoved;
        }

        /// <summary>
        /// Called when the <see cref="Assets.Source.GameObjects.Session"/> is initialized.
        /// </summary>
        /// <param name="session">The session.</param>
        protected override void OnSessionInitialized(Assets.Source.GameObjects.Session session) {
            // Base
            base.OnSessionInitialized(session);

            // The remove button is hidden, not only disabled, outside Connected mode; Refresh then
            // only changes its interactable state.
            if ( removeShotButton != null) {
                // Enable/disable removing shots
                removeShotButton.gameObject.SetActive(Utilities.Singletons.MonoBehaviourSingleton<TrainingSessionManager>.Instance.SessionMode == TrainingSessionManager.TrainingSessionMode.Connected);
            }
        }
        /// <summary>
        /// Called when a <see cref="Assets.Source.GameObjects.Shot"/> is selected.
        /// </summary>
        /// <param name="shot">The selected shot.</param>
        protected override void OnShotSelected(Assets.Source.GameObjects.Shot shot) {
            base.OnShotSelected(shot);
            // Only the shot that became the session viewer's active shot is shown; other selection
            // events are ignored.
            if (shot != sessionViewer.ActiveShot) {
                return;
            }

            // Display the selected shot's data
            this.shot = shot;

            // Refresh UI
            this.Refresh();
        }

        /// <summary>
        /// Called when a <see cref="Assets.Source.GameObjects.Shot"/> is unselected.
        /// </summary>
        /// <param name="shot">The unselected shot.</param>
        protected override void OnShotUnselected(Assets.Source.GameObjects.Shot shot) {
            base.OnShotUnselected(shot);
            // An unselect of some other shot leaves the displayed shot unchanged.
            if (shot != this.shot) {
                return;
            }

            // Clear the displayed shot
            this.shot = null;

            // Refresh UI
            this.Refresh();
        }

        /// <summary>
        /// Called after a comment has been added to a <see cref="Assets.Source.GameObjects.Shot"/>.
        /// </summary>
        /// <param name="shot">The shot that had a comment added to it.</param>
        /// <param name="comment">The comment that was added to the shot.</param>
        protected override void OnShotCommentAdded(Assets.Source.GameObjects.Shot shot, Assets.Source.GameObjects.Comment comment) {
            base.OnShotCommentAdded(shot, comment);
            // Comment changes on other shots do not affect this panel's count.
            if (shot != this.shot) {
                return;
            }

            // Update the comment count
            this.UpdateCommentCount();
        }

        /// <summary>
        /// Called after a comment has been removed from a <see cref="Assets.Source.GameObjects.Shot"/>.
        /// </summary>
        /// <param name="shot">The shot that had a comment removed from it.</param>
        /// <param name="comment">The comment that was removed from the shot.</param>
        protected override void OnShotCommentRemoved(Assets.Source.GameObjects.Shot shot, Assets.Source.GameObjects.Comment comment) {
            base.OnShotCommentRemoved(shot, comment);
            if (shot != this.shot) {
                return;
            }

            // Update the comment count
            this.UpdateCommentCount();
        }

        /// <summary>
        /// Toggles what container is active.
        /// </summary>
        /// <param name="view">The <see cref="View"/> whose associated <see cref="GameObject"/> will be displayed.</param>
        public void SetView(View view) {
            Toggle toggle;
            // Setting isOn on an already-on toggle raises no value-changed event, so choosing the
            // current view does nothing.
            if (viewToToggle.TryGetValue(view, out toggle) && toggle != null) {
                toggle.isOn = true;
            }
        }

        /// <summary>
        /// Toggles what container is active.
        /// </summary>
        /// <param name="view">The <see cref="View"/> to toggle.</param>
        /// <param name="visibility">True if the <see cref="View"/> should be visible.</param>
        private void SetView(View view, bool visibility = true) {
            // Only the on transition changes currentView; an off event just hides the container of
            // the view it came from.
            if (visibility) {
                View previousView = currentView;
                currentView = view;

                // Disable the toggle
                Toggle toggle;
                if (viewToToggle.TryGetValue(view, out toggle) && toggle != null) {
                    // Disabling the current toggle stops the user from switching it off directly,
                    // so one view always stays selected.
                    toggle.enabled = false;
                }

                // Re-enable the toggle
                if (view != previousView) {
                    // The previous toggle is re-enabled before being turned off; its off event
                    // then goes back through SetView with visibility false and hides the old
                    // container.
                    if (viewToToggle.TryGetValue(previousView, out toggle) && toggle != null) {
                        toggle.enabled = true;
                        toggle.isOn = false;
                    }
                }
            }

            // Update the data container
            this.UpdateViewContainer(view, visibility);
        }

        /// <summary>
        /// Toggles the visibility of the associated <see cref="View"/> container.
        /// </summary>
        /// <param name="view">The <see cref="View"/> whose container will be updated.</param>
        /// <param name="visibility">True if the <see cref="View"/> container should be visible.</param>
        private void UpdateViewContainer(View view, bool visibility = true) {
            // Containers stay hidden whenever no shot is shown, even if their view is selected.
            bool visible = visibility && shot != null;

            GameObject container;
            if (viewToContainer.TryGetValue(view, out container) && container != null) {
                container.SetActive(visible);
            }
        }

        /// <summary>
        /// Updates the comment count.
        /// </summary>
        private void UpdateCommentCount() {
            if (commentCountText != null) {
                // Shows the count in parentheses, for example "(3)" for three comments, and "(0)"
                // when no shot is shown.
                commentCountText.text = string.Concat("(", (shot != null ? shot.Comments.Count.ToString() : "0"), ")");
            }
        }

        /// <summary>
        /// Updates the UI.
        /// </summary>
        private void Refresh() {
            // Check for no data
            if (shot == null) {

                // Update comment count
                this.UpdateCommentCount();

                // Hide containers
                foreach (View view in Enum.GetValues(typeof(View))) {
                    // Every enum value is hidden, not only the current view, so no stale container
                    // remains visible.
                    this.UpdateViewContainer(view, false);
                }

                // Update the data notification container
                if (noActiveShotNotification != null) {
                    noActiveShotNotification.SetActive(true);
                }

                // Update buttons
                if (removeShotButton != null) {
                    removeShotButton.interactable = false;
                }
                if (unselectShotButton != null) {
                    unselectShotButton.interactable = false;
                }

                // No need for further updating
                return;
            }

            // Update the detail and comment containers
            if (shotData != null) {
                // Detail and comment widgets are filled before the current container is shown, so
                // it never appears with the previous shot's data.
                shotData.InitializeShot(shot);
            }
            if (shotComments != null) {
                shotComments.Initialize(shot);
            }

            // Update comment count
            this.UpdateCommentCount();

            // Update the container
            this.UpdateViewContainer(currentView, true);

            // Update the notification
            if (noActiveShotNotification != null) {
                noActiveShotNotification.SetActive(false);
            }

            // Update buttons
            if (removeShotButton != null) {
                removeShotButton.interactable = true;
            }
            if (unselectShotButton != null) {
                unselectShotButton.interactable = true;
            }

        }

        /// <summary>
        /// Removes the active shot from the <see cref="SessionViewer"/>.
        /// </summary>
        private void RemoveShot() {
            // Abort if we don't have a link to the SessionViewer or there is no active shot
            if (sessionViewer == null || shot == null) {
                // Without an active shot there is nothing to remove, so no popup is requested.
                return;
            }

            // Get popup for removing shot
            this.removeShotPopup = Utilities.Singletons.MonoBehaviourSingleton<DORDANOR.Art.UI.UIPopupManager>.Instance.Request("Alert", true) as DORDANOR.Art.UI.UIPopupAlert;

            // Check if popup properly created
            if (removeShotPopup == null) {
                // If the popup manager could not supply an alert, removal silently does nothing.
                return;
            }

            // Setup popup layout
            removeShotPopup.message = ScriptLocalization.ScriptAccess.SURE_WANT_TO_REMOVE_SHOT;
            // The same four strings are set again in UpdateLocalization; both places must stay in
            // step when the texts change.
            removeShotPopup.window.headerLabel = ScriptLocalization.ScriptAccess.REMOVE_SHOT;
            removeShotPopup.window.leftButtonLabel = ScriptLocalization.ScriptAccess.CANCEL;
            removeShotPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.REMOVE;
            // Clears the field once the popup closes, so UpdateLocalization and OnReset stop
            // touching a closed popup.
            removeShotPopup.window.onClose.AddListener(() => {
                this.removeShotPopup = null;
            });
            Assets.Source.GameObjects.Shot shotToRemove = shot;
            removeShotPopup.window.onRightButtonClick.AddListener(() => {
                // The shot is captured when the popup opened, not read when the button is clicked.
                sessionViewer.CurrentSession.RemoveShot(shotToRemove);
            });

            // Open popup
            Utilities.Singletons.MonoBehaviourSingleton<DORDANOR.Art.UI.UIPopupManager>.Instance.Open(removeShotPopup, false, DORDANOR.Art.UI.UIPopupWindow.Animation.Undefined);
        }

        /// <summary>
        /// Unselects all the shots in the <see cref="SessionViewer"/>.
        /// </summary>
        private void UnselectShot() {
            // Abort if we don't have a link to the SessionViewer
            if (sessionViewer == null) {
                // Clears every selection in the viewer, not only the shown shot; the panel is then
                // cleared through the OnShotUnselected event.
                return;
            }

            // Unselect all shots
            sessionViewer.UnselectAllShots();
        }

        /// <summary>
        /// Updates the Localization text
        /// </summary>
        private void UpdateLocalization() {
            // Update popup
            if (removeShotPopup != null) {
                // Relabels an open confirmation popup when the language changes while it is
                // showing.
                removeShotPopup.message = ScriptLocalization.ScriptAccess.SURE_WANT_TO_REMOVE_SHOT;
                removeShotPopup.window.headerLabel = ScriptLocalization.ScriptAccess.REMOVE_SHOT;
                removeShotPopup.window.leftButtonLabel = ScriptLocalization.ScriptAccess.CANCEL;
                removeShotPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.REMOVE;
            }
        }

        /// <summary>
        /// The different views available for the panel.
        /// </summary>
        public enum View {
            /// <summary>
            /// Displays the <see cref="Assets.Source.GameObjects.Shot"/> details.
            /// </summary>
            Details,
            /// <summary>
            /// Displays the <see cref="Assets.Source.GameObjects.Shot"/> comments.
            /// </summary>
            Comments
        }
    }
}
