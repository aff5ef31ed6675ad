using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DORDANOR.FN.UI {
    /// <summary>
    /// The main panel of the <see cref="DataViewerUI"/> class that displays various data related to all the <see cref="Assets.Source.GameObjects.Shot"/>(s) of the current <see cref="Assets.Source.GameObjects.Shooter"/>.
    /// </summary>
    public class AllShotsDataPanelUI : DataViewerPanelUI {

        /// <summary>
        /// The different views available for the panel.
        /// </summary>
        public enum View {
            /// <summary>
            /// The enum order is the order in which Refresh hides containers; the values also key
            /// both view dictionaries.
            /// </summary>
            Overview,
            Details,
            Comments
        }

        /// <summary>
        /// The default view that the panel shows when the client first enters the <see cref="Assets.Source.Controllers.SceneController.SessionViewer"/>.
        /// </summary>
        /// <remarks>This is set via the editor.</remarks>
        [Space(15.0f), SerializeField]
        private View defaultView = View.Overview;

        /// <summary>
        /// The notification UI that shows when the current <see cref="Assets.Source.GameObjects.Shooter"/> doesn't have any <see cref="Assets.Source.GameObjects.Shot"/>(s) (i.e. data).
        /// </summary>
        /// <remarks>This is set via the editor.</remarks>
        [SerializeField]
        private GameObject noShotsNotification = null;

        /// <summary>
        /// Toggle that switches the panel to the overview container.
        /// </summary>
        [Header("OVERVIEW"), SerializeField]
        private Toggle overviewToggle = null;

        /// <summary>
        /// The container that displays by default an overview of the data associated with the <see cref="Assets.Source.GameObjects.Shooter"/>'s <see cref="Assets.Source.GameObjects.Shot"/>(s).
        /// </summary>
        /// <remarks>This is set via the editor.</remarks>
        [SerializeField]
        private GameObject overviewContainer = null;

        /// <summary>
        /// The toggle that switches the panel to the "Comments" container that displays the <see cref="Assets.Source.GameObjects.Shooter"/>'s <see cref="Assets.Source.GameObjects.Shot"/> comments.
        /// </summary>
        /// <remarks>This is set via the editor.</remarks>
        [SerializeField, Header("COMMENTS")]
        private Toggle commentsToggle = null;

        /// <summary>
        /// The container that displays the <see cref="Assets.Source.GameObjects.Shooter"/>'s <see cref="Assets.Source.GameObjects.Shot"/> comments.
        /// </summary>
        /// <remarks>This is set via the editor.</remarks>
        [SerializeField]
        private GameObject commentsContainer = null;

        /// <summary>
        /// The Text component that displays the comment count of the <see cref="Assets.Source.GameObjects.Shooter"/>'s comments.
        /// </summary>
        /// <remarks>This is set via the editor.</remarks>
        [SerializeField]
        private Text commentCountText = null;

        /// <summary>
        /// The toggle that switches the panel to the "Details" container that displays the <see cref="Assets.Source.GameObjects.Shooter"/>'s <see cref="Assets.Source.GameObjects.Shot"/> details.
        /// </summary>
        /// <remarks>This is set via the editor.</remarks>
        [Header("DETAILS"), SerializeField]
        private Toggle detailsToggle = null;

        /// <summary>
        /// The container that displays the <see cref="Assets.Source.GameObjects.Shooter"/>'s <see cref="Assets.Source.GameObjects.Shot"/> details.
        /// </summary>
        /// <remarks>This is set via the editor.</remarks>
        [SerializeField]
        private GameObject detailsContainer = null;

        /// <summary>
        /// Maps a <see cref="View"/> to a toggle.
        /// </summary>
        private Dictionary<View, Toggle> viewToToggle = new Dictionary<View, Toggle>();

        /// <summary>
        /// Maps a <see cref="View"/> to a container.
        /// </summary>
        private Dictionary<View, GameObject> viewToContainer = new Dictionary<View, GameObject>();

        /// <summary>
        /// The amount of comments across all shots.
        /// </summary>
        private int commentCount = 0;

        /// <summary>
        /// The currently displayed <see cref="View"/> of the panel.
        /// </summary>
        private View currentView = View.Overview;

        /// <summary>
        /// Overridable method that is called by <see cref="SessionViewerComponent.Initialize(SessionViewerUI)" />. Inheriting classes should define all their initialization code in this method instead of Start()
        /// </summary>
        /// <remarks>Generally, Unity throws a NullReferenceException if any of its components are assigned and their Start method depends on another GameObject.
        /// To prevent this, it is best to create a stubbed version of Start (called OnInitialized in this case)
        /// that doesn't require any component assigned to the GameObject via the editor.</remarks>
        protected override void OnInitialized() {
            // Add Views
            viewToToggle.Add(View.Overview, overviewToggle);
            // Dictionary.Add throws on duplicate keys, so this initialization must run only once.
            viewToToggle.Add(View.Details, detailsToggle);
            viewToToggle.Add(View.Comments, commentsToggle);
            viewToContainer.Add(View.Overview, overviewContainer);
            viewToContainer.Add(View.Details, detailsContainer);
            viewToContainer.Add(View.Comments, commentsContainer);

            // Setup toggle events and default view
            if (overviewToggle != null) {
                overviewToggle.onValueChanged.AddListener((toggle) => {
                    this.SetView(View.Overview, toggle);
                });
                // Only the default view's toggle starts on; its listener, already attached above,
                // makes that view current.
                overviewToggle.isOn = defaultView == View.Overview;
            }
            if (detailsToggle != null) {
                detailsToggle.onValueChanged.AddListener((toggle) => {
                    this.SetView(View.Details, toggle);
                });
                detailsToggle.isOn = defaultView == View.Details;
            }
            if (commentsToggle != null) {
                commentsToggle.onValueChanged.AddListener((toggle) => {
                    this.SetView(View.Comments, toggle);
                });
                commentsToggle.isOn = defaultView == View.Comments;
            }

            // Refresh UI
            this.Refresh();
        }

        /// <summary>
        /// Called after a call to <see cref="Initialize(SessionViewerUI)"/> but when the client is re-entering the <see cref="SceneController.SessionViewer"/>.
        /// </summary>
        protected override void OnReset() {
            // De-initalize necessary objects
            this.commentCount = 0;

            // Refresh UI
            this.Refresh();
        }

        /// <summary>
        /// Called after the panel UI has finished opening/animating.
        /// </summary>
        /// <param name="calledFromOnEnable">True if this method was called from OnEnable.</param>
        protected override void OnOpened(bool calledFromOnEnable) {
            // Has no effect if the default view is already on, because an unchanged isOn raises no
            // event.
            this.SetView(this.defaultView);
        }

        /// <summary>
        /// Called after the panel UI has finished closing/animating.
        /// </summary>
        /// <param name="calledFromOnDisable">True if this method was called from OnDisable.</param>
        protected override void OnClosed(bool calledFromOnDisable) {
            // Restore panel size
            dataViewer.SetPanelSize(false);
        }

        /// <summary>
        /// OnAddListeners is called when this panel is added to the <see cref="DORDANOR.FN.UI.DataViewerUI"/>.
        /// </summary>
        protected override void OnAddListeners() {
            // Add SessionViewer event listeners
            sessionViewer.OnSessionViewerReset += this.Reset;
            // Selection events are not followed; this panel shows all of the shooter's shots
            // whatever is selected.
            sessionViewer.OnSessionRestarted += this.Reset;
            sessionViewer.OnShotAdded += this.OnShotAdded;
            sessionViewer.OnShotRemoved += this.OnShotRemoved;
            sessionViewer.OnShotCommentAdded += this.OnShotCommentAdded;
            sessionViewer.OnShotCommentRemoved += this.OnShotCommentRemoved;
        }
        /// <summary>
        /// OnRemoveListeners is called when this panel is removed from the <see cref="DORDANOR.FN.UI.DataViewerUI"/>.
        /// </summary>
        protected override void OnRemoveListeners() {
            // Remove SessionViewer event listeners
            sessionViewer.OnSessionViewerReset -= this.Reset;
            // Must mirror OnAddListeners exactly.
            sessionViewer.OnSessionRestarted -= this.Reset;
            sessionViewer.OnShotAdded -= this.OnShotAdded;
            sessionViewer.OnShotRemoved -= this.OnShotRemoved;
            sessionViewer.OnShotCommentAdded -= this.OnShotCommentAdded;
            sessionViewer.OnShotCommentRemoved -= this.OnShotCommentRemoved;
        }

        /// <summary>
        /// Called after a <see cref="Assets.Source.GameObjects.Shot"/> has been added.
        /// </summary>
        /// <param name="shot">The shot.</param>
        /// <param name="addedOnInitialization">True if the shot was added during the <see cref="Assets.Source.GameObjects.Session"/> initialization.</param>
        protected override void OnShotAdded(Assets.Source.GameObjects.Shot shot, bool addedOnInitialization) {
            // Base
            base.OnShotAdded(shot, addedOnInitialization);

            // Refresh UI
            this.Refresh();
        }

        /// <summary>
        /// Called after a shot has been removed.
        /// </summary>
        /// <param name="shot">The removed shot.</param>
        protected override void OnShotRemoved(Assets.Source.GameObjects.Shot shot) {
            // Base
            base.OnShotRemoved(shot);

            // Update comment count
            this.commentCount -= shot.Comments.Count;

            // Refresh UI
            this.Refresh();
        }

        /// <summary>
        /// Called after a comment has been added to a <see cref="Assets.Source.GameObjects.Shot"/>.
        /// </summary>
        /// <param name="shot">The shot that had a comment added to it.</param>
        /// <param name="comment">The comment that was added to the shot.</param>
        protected override void OnShotCommentAdded(Assets.Source.GameObjects.Shot shot, Assets.Source.GameObjects.Comment comment) {
            // Base
            base.OnShotCommentAdded(shot, comment);

            // Increment comment count
            this.commentCount++;

            // Refresh UI
            this.Refresh();
        }

        /// <summary>
        /// Called after a comment has been removed from a <see cref="Assets.Source.GameObjects.Shot"/>.
        /// </summary>
        /// <param name="shot">The shot that had a comment removed from it.</param>
        /// <param name="comment">The comment that was removed from the shot.</param>
        protected override void OnShotCommentRemoved(Assets.Source.GameObjects.Shot shot, Assets.Source.GameObjects.Comment comment) {
            // Base
            base.OnShotCommentRemoved(shot, comment);

            // Decrement comment count
            this.commentCount--;

            // Refresh UI
            this.Refresh();
        }

        /// <summary>
        /// Toggles what container is active.
        /// </summary>
        /// <param name="view">The <see cref="View"/> whose associated <see cref="GameObject"/> will be displayed.</param>
        public void SetView(View view) {
            Toggle toggle;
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
            if (visibility) {
                // Panel width follows the view; only Details asks the data viewer for its larger
                // size, and OnClosed restores the normal size.
                View previousView = currentView;
                currentView = view;

                // Resize the panel for the details container
                dataViewer.SetPanelSize(currentView == View.Details);

                // Disable the toggle
                Toggle toggle;
                if (viewToToggle.TryGetValue(view, out toggle) && toggle != null) {
                    // Locking the current toggle keeps one view always selected.
                    toggle.enabled = false;
                }

                // Re-enable the toggle
                if (view != previousView) {
                    // Turning the previous toggle off goes back through SetView with visibility
                    // false and hides its container.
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
            // Containers are shown only when the current shooter has at least one shot.
            bool visible = visibility && sessionViewer != null && sessionViewer.CurrentShooter != null && sessionViewer.CurrentShooter.GetShotCount() > 0;

            GameObject container;
            if (viewToContainer.TryGetValue(view, out container) && container != null) {
                container.SetActive(visible);
            }
        }

        /// <summary>
        /// Updates the comment count
        /// </summary>
        private void UpdateCommentCount() {
            // Make sure we didn't leak any comments
            if (commentCount < 0) {
                // Keeps the count from going negative, for example when a reset to 0 is followed
                // by a removal event; the label then shows "(0)".
                commentCount = 0;
            }

            if (commentCountText != null) {
                commentCountText.text = string.Concat("(", commentCount, ")");
            }
        }

        /// <summary>
        /// Updates the UI.
        /// </summary>
        private void Refresh() {
            // Check for no data
            if (sessionViewer == null || sessionViewer.CurrentShooter == null || sessionViewer.CurrentShooter.GetShotCount() == 0) {

                // Update comment count
                this.UpdateCommentCount();

                // Hide containers
                foreach (View view in Enum.GetValues(typeof(View))) {
                    // All containers are hidden when there are no shots; the selected view is kept
                    // for when shots arrive.
                    this.UpdateViewContainer(view, false);
                }

                // Update the data notification container
                if (noShotsNotification != null) {
                    // The notification stays shown until the current shooter has at least one
                    // shot.
                    noShotsNotification.SetActive(true);
                }

                // No need for further updating
                return;
            }

            // Update comment count
            this.UpdateCommentCount();

            // Update the container
            this.UpdateViewContainer(currentView, true);

            // Update the notification
            if (noShotsNotification != null) {
                noShotsNotification.SetActive(false);
            }
        }
    }
}
