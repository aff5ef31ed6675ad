/*
 * Shows the comments of one shot in a Unity panel, with one pooled entry per comment placed in a
 * container and a map that links each comment to its entry. Initialize first calls Reset, then
 * stores the shot and viewer, writes the shot's label and adds entries for the comments the shot
 * already has. After that, session viewer events add or remove entries only when they concern the
 * stored shot. Adding and deleting both go through the current session, and the resulting events
 * update this panel. When the panel itself is deactivated from its pool, it drops its listeners
 * and returns every entry.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Assets.Source.GameObjects;
using DORDANOR.Utilities.ObjectPooling;

using I2.Loc;

namespace DORDANOR.FN.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ShotCommentsUI : SessionViewerComponent, IObjectPoolObject
    {
        #region Data
        /// <summary>
        /// Shows the shot's number plus one, or empty text while no shot is bound.
        /// </summary>
        [SerializeField] private Text shotNumberText = null;

        [SerializeField] private Button newCommentButton = null;

        [SerializeField] private GameObject focus = null;

        [Header("COMMENT ENTRIES")]
        [SerializeField] private ObjectPoolPreset commentEntry = null;
        [SerializeField] private Transform commentEntryContainer = null;

        /// <summary>
        /// Keyed by comment so a comment gets at most one entry and its entry can be found again
        /// for removal.
        /// </summary>
        private Dictionary<Comment, CommentEntryUI> commentEntries = new Dictionary<Comment, CommentEntryUI>();
        #endregion

        #region Variables
        private Shot shot = null;

        /// <summary>
        /// Looked up from the pool manager on first use and cached; it stays null while no preset
        /// is assigned.
        /// </summary>
        private ObjectPool CommentEntryPool
        {
            get
            {
                if (commentEntryPool == null && commentEntry != null)
                {
                    commentEntryPool = Utilities.Singletons.ScriptableObjectSingleton<ObjectPoolManager>.Instance.GetObjectPoolFromPreset(commentEntry);
                }
                return commentEntryPool;
            }
        }
        private ObjectPool commentEntryPool = null;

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
        private RectTransform rectTransform = null;

        /// <summary>
        /// Non-null while a new-comment popup is open, which blocks a second popup and lets
        /// language changes relabel it.
        /// </summary>
        private PopupNewShotFeedback newCommentPopup = null;
        #endregion

        #region Unity Functions
        protected override void OnDestroy()
        {
            // Drops the localization subscription made in OnInitialized so the event no longer
            // reaches a destroyed component.
            LocalizationManager.OnLocalizeEvent -= UpdateLocalization;
            base.OnDestroy();
        }
        #endregion

        #region SessionViewerComponent
        protected override void OnInitialized()
        {
            LocalizationManager.OnLocalizeEvent += UpdateLocalization;

            if (commentEntryContainer != null)
            {
                // Destroy all comment entries
                for (int i = 0; i < commentEntryContainer.childCount; i++)
                {
                    // Object.Destroy takes effect at the end of the frame, so childCount stays the
                    // same during the loop and every child is reached.
                    Object.Destroy(commentEntryContainer.GetChild(i).gameObject);
                }
                // Turn off container
                commentEntryContainer.gameObject.SetActive(false);
            }

            if (newCommentButton != null)
            {
                newCommentButton.onClick.AddListener(NewComment);
            }
        }

        protected override void OnReset()
        {
            // Remove existing comment entries
            if (CommentEntryPool != null)
            {
                // Entries go back to the pool before the map is cleared below, because after
                // clearing they could no longer be found.
                foreach (KeyValuePair<Comment, CommentEntryUI> entry in commentEntries)
                {
                    CommentEntryPool.Deactivate(entry.Value.gameObject);
                }
            }

            // Turn off container
            if (commentEntryContainer != null)
            {
                commentEntryContainer.gameObject.SetActive(false);
            }

            // Re-set variables
            shot = null;
            commentEntries.Clear();
        }

        protected override void OnAddListeners()
        {
            sessionViewer.OnSessionViewerReset += Reset;

            sessionViewer.OnShotRemoved += OnShotRemoved;
            sessionViewer.OnShotCommentAdded += OnShotCommentAdded;
            sessionViewer.OnShotCommentRemoved += OnShotCommentRemoved;
        }

        protected override void OnRemoveListeners()
        {
            sessionViewer.OnSessionViewerReset -= Reset;

            sessionViewer.OnShotRemoved -= OnShotRemoved;
            sessionViewer.OnShotCommentAdded -= OnShotCommentAdded;
            sessionViewer.OnShotCommentRemoved -= OnShotCommentRemoved;
        }

        protected override void OnShotRemoved(Shot shot)
        {
            base.OnShotRemoved(shot);
            // Only a removed shot numbered lower than this one refreshes the label; removing a
            // later shot leaves it as it is.
            if (this.shot != null && shot.number < this.shot.number)
            {
                UpdateShotNumber();
            }
        }

        protected override void OnShotCommentAdded(Shot shot, Comment comment)
        {
            base.OnShotCommentAdded(shot, comment);
            // Events for other shots are ignored; the test compares references.
            if (shot != this.shot)
            {
                return;
            }
            AddComment(comment);
        }

        protected override void OnShotCommentRemoved(Shot shot, Comment comment)
        {
            base.OnShotCommentRemoved(shot, comment);
            if (shot != this.shot)
            {
                return;
            }
            RemoveComment(comment);
        }
        #endregion

        #region IObjectPollObject
        public void OnActivateFromPool()
        {
        }

        public void OnDeactivateFromPool()
        {
            // Listeners are removed first so no session event arrives while entries are being
            // returned to the pool.
            RemoveListeners();
            OnReset();
        }
        #endregion

        #region Shot
        public void Initialize(Shot shot)
        {
            // Reuses the session viewer the component already holds.
            Initialize(shot, sessionViewer);
        }

        public void Initialize(Shot shot, SessionViewerUI sessionViewer)
        {
            // Reset variables
            Reset();

            // Assign reference
            this.shot = shot;
            this.sessionViewer = sessionViewer;

            // Update shot number
            UpdateShotNumber();

            // Update comments
            for (int i = 0; i < shot.Comments.Count; i++)
            {
                // AddComment skips null and already-mapped comments, so a repeated comment
                // reference yields a single entry.
                AddComment(shot.Comments[i]);
            }
        }

        public void UpdateShotNumber()
        {
            if (shotNumberText != null)
            {
                // Shot numbers start at zero, so number 0 is shown as "1" and number 4 as "5".
                shotNumberText.text = shot == null ? string.Empty : (shot.number + 1).ToString();
            }
        }

        public void SetFocus(bool toggle)
        {
            if (focus != null)
            {
                focus.SetActive(toggle);
            }
        }
        #endregion

        #region Comment
        public void AddComment(Comment comment)
        {
            if (comment == null || commentEntryContainer == null)
            {
                return;
            }

            // Check to see if it already has this comment
            if (commentEntries.ContainsKey(comment))
            {
                return;
            }

            // Request comment entry from pool
            GameObject commentEntryObj = CommentEntryPool.Activate(true, commentEntryContainer);
            if (commentEntryObj == null)
            {
                return;
            }
            CommentEntryUI commentEntryUI = commentEntryObj.GetComponent<CommentEntryUI>();
            if (commentEntryUI == null)
            {
                return;
            }

            // Turn on container
            commentEntryContainer.gameObject.SetActive(true);

            // Initialize comment entry
            commentEntryUI.Initialize(comment, (Comment commentToDelete) =>
            {
                // Check params
                if (commentToDelete == null || shot == null)
                {
                    return;
                }

                // Callback to remove comment
                if (sessionViewer != null && sessionViewer.CurrentSession != null)
                {
                    sessionViewer.CurrentSession.RemoveShotComment(shot, commentToDelete);
                }
            });

            // Add entry to the dictionary
            commentEntries.Add(comment, commentEntryUI);
        }

        public void RemoveComment(Comment comment)
        {
            // Check params
            if (comment == null)
            {
                return;
            }

            // Check to see if it has comment
            if (!commentEntries.ContainsKey(comment))
            {
                return;
            }

            // Deactivate entry
            CommentEntryPool.Deactivate(commentEntries[comment].gameObject);
            // Removed from the map after deactivation, because the entry was looked up through
            // this key.
            commentEntries.Remove(comment);

            // Turn off container
            commentEntryContainer.gameObject.SetActive(commentEntries.Count > 0);
        }
        #endregion

        #region New Comment
        private void NewComment()
        {
            // Check params
            if (sessionViewer == null || shot == null || newCommentPopup != null)
            {
                return;
            }

            // Open popup
            newCommentPopup = Art.UI.UIPopupManager.Instance.Request("NewShotComment") as PopupNewShotFeedback;
            if (newCommentPopup == null)
            {
                return;
            }
            // Set callback
            newCommentPopup.window.headerLabel = ScriptLocalization.ScriptAccess.NEW_COMMENT;
            newCommentPopup.window.leftButtonLabel = ScriptLocalization.ScriptAccess.CANCEL;
            newCommentPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.ADD_COMMENT;
            newCommentPopup.window.onRightButtonClick.AddListener(() =>
            {
                // Callback to add a new comment
                if (sessionViewer != null && sessionViewer.CurrentSession != null)
                {
                    // The comment is built from the popup's fields when the button is confirmed,
                    // with the current UTC time as file-time ticks in text form. It is not added
                    // to this panel here; the session's comment-added event does that.
                    sessionViewer.CurrentSession.AddShotComment(shot, new Comment(newCommentPopup.author, System.DateTime.Now.ToFileTimeUtc().ToString(), newCommentPopup.feedback, newCommentPopup.color));
                }
            });
            // Clearing the reference when the popup closes lets the button open a new popup.
            newCommentPopup.window.onClose.AddListener(() => { newCommentPopup = null; });

            Art.UI.UIPopupManager.Instance.Open(newCommentPopup);
        }
        #endregion

        #region Localization
        /// <summary>
        /// Keeps the open popup's labels in the current language when the localization changes.
        /// </summary>
        private void UpdateLocalization()
        {
            // Update localization for new comment popup
            if (newCommentPopup != null)
            {
                newCommentPopup.window.headerLabel = ScriptLocalization.ScriptAccess.NEW_COMMENT;
                newCommentPopup.window.leftButtonLabel = ScriptLocalization.ScriptAccess.CANCEL;
                newCommentPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.ADD_COMMENT;
            }
        }
        #endregion
    }
}
