/*
 * Lists the comments of one shot as pooled CommentEntryUI rows. Initialize captures a session
 * viewer and its active shot, and OnOpen then adds a row per comment. A dictionary from comment to
 * row blocks duplicate rows. It also lets both a row's delete callback and OnReset return rows to
 * the pool, which is fetched from the ObjectPoolManager on first use.
 */
using DORDANOR.Art.UI;
using DORDANOR.Utilities.ObjectPooling;
using DORDANOR.Utilities.Singletons;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Assets.Source.GameObjects;

namespace DORDANOR.FN.UI {
    public class PopupShotFeedback : UIPopupContent {

        [Header("POPUP")]
        [SerializeField] private ObjectPoolPreset entryObjectPoolPreset;
        [SerializeField] private Transform entryContainer;
		[SerializeField] private GameObject noCommentsNotification;
        [SerializeField] private ScrollRect scrollRect;

		private Dictionary<Comment, CommentEntryUI> shotCommentEntries = new Dictionary<Comment, CommentEntryUI>();

		private ObjectPool shotCommentEntryPool;
		private ObjectPool ShotCommentEntryPool {
			get {
				if(shotCommentEntryPool == null && entryObjectPoolPreset != null) {
					shotCommentEntryPool = ScriptableObjectSingleton<ObjectPoolManager>.Instance.GetObjectPoolFromPreset(entryObjectPoolPreset);
				}

				return shotCommentEntryPool;
			}
		}

		private SessionViewerUI sessionViewer;
		private Shot shot;

		public override void OnReset() {

			base.OnReset();

			// destroys originally placed prefab instance in project to be pooled
			if(shotCommentEntryPool == null && entryContainer != null) {
				// Runs only while no pool has been fetched yet, and starts at 1, so the child at
				// index 0 is kept.
				for(int i = 1; i < entryContainer.childCount; i++) {
					Destroy(entryContainer.GetChild(i).gameObject);
				}
			}

			if(ShotCommentEntryPool != null) {
				// Rows are deactivated before the dictionary is cleared, since after Clear nothing
				// in this class refers to them.
				foreach(var comment in shotCommentEntries) {
					ShotCommentEntryPool.Deactivate(comment.Value.gameObject, 0f);
				}
			}

			shot = null;
			sessionViewer = null;
			shotCommentEntries.Clear();

			if(scrollRect != null) {
				scrollRect.verticalNormalizedPosition = 1;
			}

			if(noCommentsNotification != null) {
				noCommentsNotification.SetActive(true);
			}
		}

		public override void OnOpen() {
			base.OnOpen();

			// Without a prior Initialize there is nothing to list.
			if(sessionViewer == null || shot == null) {
				return;
			}

			for(int i = 0; i < shot.Comments.Count; i++) {
				AddComment(shot.Comments[i]);
			}
		}

		public void Initialize(SessionViewerUI associatedSessionViewer) {
			sessionViewer = associatedSessionViewer;
			shot = sessionViewer.ActiveShot;
		}

		public void AddComment(Comment comment) {

			if(comment == null || entryContainer == null) {
				return;
			}

			// A comment already shown is skipped, so calling AddComment again for it adds no
			// second row.
			if(shotCommentEntries.ContainsKey(comment)) {
				return;
			}

			GameObject entryObject = ShotCommentEntryPool.Activate(true, entryContainer); 

			if(entryObject == null) {
				return;
			}
	
			CommentEntryUI entry = entryObject.GetComponent<CommentEntryUI>();

			if(entry == null) {
				return;
			}

			entry.Initialize(
				comment,
				(Comment commentToDelete) => {
					
					// The delete callback removes the comment from the shot, returns its row to
					// the pool and drops it from the dictionary. It then shows the notice if the
					// shot has no comments left.
					if(commentToDelete == null || shot == null) {
						return;
					}

					shot.RemoveComment(commentToDelete);
					ShotCommentEntryPool.Deactivate(shotCommentEntries[comment].gameObject, 0f);
					shotCommentEntries.Remove(comment);

					if(noCommentsNotification != null && shot != null) {
						noCommentsNotification.SetActive(shot.Comments.Count == 0);
					}
				}
			);

			shotCommentEntries.Add(comment, entry);

			if(noCommentsNotification != null && shot != null) {
				noCommentsNotification.SetActive(shot.Comments.Count == 0);
			}
		}
    }
}
