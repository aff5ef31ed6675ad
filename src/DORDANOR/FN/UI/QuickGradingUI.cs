/*
 * Shows hold, aim and trigger grades for the shot the session viewer has selected, for a set time
 * after each change. OnInitialized builds one grade entry per category from the prefab. Session
 * viewer events then lead into Refresh, which grades the tracked shot with the current shooter's
 * skill level, passes the grades to SetGrading and starts a timed coroutine that opens and later
 * closes the panel. The tracked shot and the displayCoroutine handle are the shared state, and
 * OnReset clears both. Refresh also gives the three label columns one common width.
 */
using Assets.Source.GameObjects;
using DORDANOR.Utilities.Coroutines;
using DORDANOR.Utilities.Singletons;
using static Assets.Source.GameObjects.Shooter;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.FN.UI
{
	public class QuickGradingUI : SessionViewerComponent
	{
		[SerializeField] private GradeEntryUI gradeEntryPrefab = null;
		[SerializeField, Header("HOLD")] private Text holdText = null;
		[SerializeField] private LayoutElement holdLayoutElement = null;
		[SerializeField] private RectTransform holdGradeContainer = null;
		[Header("AIM"), SerializeField] private Text aimText = null;
		[SerializeField] private LayoutElement aimLayoutElement = null;
		[SerializeField] private RectTransform aimGradeContainer = null;
		[SerializeField, Header("TRIGGER")] private Text triggerText = null;
		[SerializeField] private LayoutElement triggerLayoutElement = null;
		[SerializeField] private RectTransform triggerGradeContainer = null;
		[SerializeField, Space(15)] private float displayDuration = 2f;

		/// <summary>
		/// Set only when the selected shot is the viewer's active shot, and cleared on unselect or
		/// reset.
		/// </summary>
		private Shot shot = null;
		private GradeEntryUI holdGradeEntry = null;
		private GradeEntryUI aimGradeEntry = null;
		private GradeEntryUI triggerGradeEntry = null;

		/// <summary>
		/// Passed by ref to CoroutineManager, so the display timer can be stopped when the panel is
		/// reset or closed early.
		/// </summary>
		private System.Collections.IEnumerator displayCoroutine = null;

		protected override void OnInitialized ()
		{
			// The null check on the entry stops repeated initialisation from building a second
			// entry, and any children already in the container are removed first. Object.Destroy
			// takes effect at the end of the frame, so childCount stays the same while the loop
			// runs.
			if (holdGradeEntry == null && holdGradeContainer != null)
			{
				for (int i = 0; i < holdGradeContainer.childCount; i++)
					Object.Destroy(holdGradeContainer.GetChild (i).gameObject);
				if (gradeEntryPrefab != null)
					holdGradeEntry = Object.Instantiate (gradeEntryPrefab, holdGradeContainer).GetComponent<GradeEntryUI> ();
			}
			if (aimGradeEntry == null && aimGradeContainer != null)
			{
				for (int i = 0; i < aimGradeContainer.childCount; i++)
					Object.Destroy(aimGradeContainer.GetChild (i).gameObject);
				if (gradeEntryPrefab != null)
					aimGradeEntry = Object.Instantiate (gradeEntryPrefab, aimGradeContainer).GetComponent<GradeEntryUI> ();
			}
			if (triggerGradeEntry == null && triggerGradeContainer != null)
			{
				for (int i = 0; i < triggerGradeContainer.childCount; i++)
					Object.Destroy(triggerGradeContainer.GetChild (i).gameObject);
				if (gradeEntryPrefab != null)
					triggerGradeEntry = Object.Instantiate (gradeEntryPrefab, triggerGradeContainer).GetComponent<GradeEntryUI> ();
			}

			// The panel starts closed, and grades appear only after a shot is selected.
			Close (false);
		}

		protected override void OnReset ()
		{
			shot = null;

			CoroutineManager.Instance.StopCoroutine (ref displayCoroutine);

			Close (false);
		}

		protected override void OnAddListeners ()
		{
			sessionViewer.OnSessionViewerReset += Reset;
			sessionViewer.OnSessionRestarted += Reset;
			sessionViewer.OnShotSelected += OnShotSelected;
			sessionViewer.OnShotUnselected += OnShotUnselected;
			sessionViewer.OnSkillChanged += OnSkillChanged;
		}

		protected override void OnRemoveListeners ()
		{
			sessionViewer.OnSessionViewerReset -= Reset;
			sessionViewer.OnSessionRestarted -= Reset;
			sessionViewer.OnShotSelected -= OnShotSelected;
			sessionViewer.OnShotUnselected -= OnShotUnselected;
			sessionViewer.OnSkillChanged -= OnSkillChanged;
		}

		protected override void OnShotSelected (Shot shot)
		{
			base.OnShotSelected (shot);

			// A selected shot that is not the viewer's active shot is ignored, so the panel grades
			// only the shot on display.
			if (shot != sessionViewer.ActiveShot)
				return;

			this.shot = shot;

			Refresh ();
		}

		protected override void OnShotUnselected (Shot shot)
		{
			base.OnShotUnselected (shot);

			// Only unselecting the shot this panel holds clears it, and unselecting any other shot
			// leaves the display as it is.
			if (shot != this.shot)
				return;

			this.shot = null;

			Refresh ();
		}

		protected override void OnSkillChanged (SkillLevels skill)
		{
			base.OnSkillChanged (skill);

			// The grade depends on skill level, so the same shot is graded again.
			Refresh ();
		}

		private void Refresh ()
		{
			// With no shot, no shooter, or a shooter in software zero there is nothing to grade,
			// so an open or opening panel is closed and its pending timer is stopped.
			if (shot == null || sessionViewer.CurrentShooter == null || sessionViewer.CurrentShooter.IsInSoftwareZero)
			{
				if (currentState == State.Open || currentState == State.Opening)
				{
					if (displayCoroutine != null)
						CoroutineManager.Instance.StopCoroutine (ref displayCoroutine);
					Close ();
				}
			}
			else
			{
				GradingManager.GradeInfo gradeInfo = GradingManager.GradeShot (shot, sessionViewer.CurrentShooter.SkillLevel);
				SetGrading (gradeInfo.HoldGrade, gradeInfo.AimGrade, gradeInfo.TriggerGrade);

				// Duration gets displayDuration seconds with Open and Close as its two callbacks,
				// so each refresh shows the panel and hides it again after the set time.
				CoroutineManager.Instance.StartCoroutine (ref displayCoroutine, CoroutineManager.Instance.Duration (displayDuration, () => { Open (); }, () => { Close (); }));
			}

			// A value of -1 unsets a LayoutElement's preferred width, which clears the last shared
			// width before the labels are measured again.
			if (holdLayoutElement != null)
				holdLayoutElement.preferredWidth = -1;
			if (aimLayoutElement != null)
				aimLayoutElement.preferredWidth = -1;
			if (triggerLayoutElement != null)
				triggerLayoutElement.preferredWidth = -1;

			// All three columns take the widest label's width so they line up. For example, labels
			// of 40, 55 and 48 give every column 55. This runs whether the panel was opened or
			// closed.
			float width = 0f;
			if (holdText != null && holdText.preferredWidth > width)
				width = holdText.preferredWidth;
			if (aimText != null && aimText.preferredWidth > width)
				width = aimText.preferredWidth;
			if (triggerText != null && triggerText.preferredWidth > width)
				width = triggerText.preferredWidth;

			if (holdLayoutElement != null)
				holdLayoutElement.preferredWidth = width;
			if (aimLayoutElement != null)
				aimLayoutElement.preferredWidth = width;
			if (triggerLayoutElement != null)
				triggerLayoutElement.preferredWidth = width;
		}

		private void SetGrading (GradeEntryUI.Grade holdGrade, GradeEntryUI.Grade aimGrade, GradeEntryUI.Grade triggerGrade)
		{
			if (holdGradeEntry != null)
				holdGradeEntry.SetGrade (holdGrade);
			if (aimGradeEntry != null)
				aimGradeEntry.SetGrade (aimGrade);
			if (triggerGradeEntry != null)
				triggerGradeEntry.SetGrade (triggerGrade);
		}
	}
}
