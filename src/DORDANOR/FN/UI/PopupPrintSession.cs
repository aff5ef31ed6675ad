/*
 * Gathers print options for a session: a file name, three section toggles and a dropdown choosing
 * which shots get detailed. Awake records the controls' initial states as defaults for OnReset to
 * restore, and hooks every control to Validate. SessionViewer has to be set before the popup
 * opens, since OnOpen and ShotDetails read its current shooter and selected shots; OnReset clears
 * it. OnOpen disables options the current data cannot fill. Validate enables the window's right
 * button only with a file name and at least one section chosen.
 */
using DORDANOR.Art.UI;
using DORDANOR.Utilities.Singletons;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DORDANOR.UI;
using Assets.Source.GameObjects;

namespace DORDANOR.FN.UI {
    public class PopupPrintSession : UIPopupContent {

		[Header("Popup")]
		[SerializeField] private InputField fileNameInputField;
		[SerializeField] private Toggle sessionOverviewToggle;
		[SerializeField] private Toggle sessionDetailsToggle;
		[SerializeField] private Toggle sessionCommentsToggle;
		[SerializeField] private UIDropdown shotDetailsDropdown;

		private SessionViewerUI sessionViewer;
		public SessionViewerUI SessionViewer { get { return sessionViewer; } set { sessionViewer = value; } }

		/// <summary>
		/// Fallbacks returned by the section getters when a toggle is not assigned; Awake
		/// overwrites them with the toggles' starting values.
		/// </summary>
		private bool sessionOverviewToggleDefault = true;
		private bool sessionDetailsToggleDefault = true;
		private bool sessionCommentsToggleDefault;
		private int shotDetailsDropdownDefault;

		public string Filename
		{
			get
			{
				if(fileNameInputField != null) {
					return fileNameInputField.text;
				}

				return string.Empty;
			}
			set
			{
				if(fileNameInputField != null) {
					fileNameInputField.text = value;
				}
			}
		}


		public bool SessionOverview
		{
			get
			{
				if(sessionOverviewToggle != null) {
					return sessionOverviewToggle.isOn;
				}

				return sessionOverviewToggleDefault;
			}
		}

		public bool SessionDetails
		{
			get
			{
				if(sessionDetailsToggle != null)
				{
					return sessionDetailsToggle.isOn;
				}

				return sessionDetailsToggleDefault;
			}
		}

		public bool SessionComments
		{
			get
			{
				if(sessionCommentsToggle != null)
				{
					return sessionCommentsToggle.isOn;
				}

				return sessionCommentsToggleDefault;
			}
		}

		public List<Shot> ShotDetails
		{
			get
			{
				// Null means no shot details; the caller gets a list only when a shot source is
				// chosen and it holds shots.
				if(shotDetailsDropdown == null || sessionViewer == null) {
					return null;
				}
				
				List<Shot> shots = new List<Shot>();

				// Dropdown index 1 takes the current shooter's shots and index 2 the viewer's
				// selected shots. Any other index leaves the list empty, so, for example, index 0
				// yields null.
				switch (shotDetailsDropdown.SelectedIndexes[0]) {
					case 1:
						shots = sessionViewer.CurrentShooter.Shots;
						break;
					case 2:
						shots = sessionViewer.SelectedShots;
						break;
				}

				return shots.Count > 0 ? shots : null;
			}
		}

		private void Awake()
		{
			if(fileNameInputField != null) {
				// Uses onEndEdit, so the button state follows the file name only after editing
				// finishes rather than on each keystroke.
				fileNameInputField.onEndEdit.AddListener(
					(string value) => {
						Validate();
					}
				);
			}


			if(sessionOverviewToggle != null)
			{
				sessionOverviewToggleDefault = sessionOverviewToggle.isOn;

				sessionOverviewToggle.onValueChanged.AddListener(
					(bool value) => {
						Validate();
					}
				);
			}

			if(sessionDetailsToggle != null)
			{
				sessionDetailsToggleDefault = sessionDetailsToggle.isOn;

				sessionDetailsToggle.onValueChanged.AddListener(
					(bool value) => {
						Validate();
					}
				);
			}

			if(sessionCommentsToggle != null)
			{
				sessionCommentsToggleDefault = sessionCommentsToggle.isOn;

				sessionCommentsToggle.onValueChanged.AddListener(
					(bool value) => {
						Validate();
					}
				);
			}

			if(shotDetailsDropdown != null) {

				shotDetailsDropdownDefault = shotDetailsDropdown.SelectedIndexes[0];

				shotDetailsDropdown.OnSelectedIndexesChanged.AddListener(
					(List<int> value) => {
						Validate();
					}
				);
			}
		}

		public override void OnReset() {
			base.OnReset();

			sessionViewer = null;

			if(fileNameInputField != null) {
				fileNameInputField.text = string.Empty;
			}

			if (sessionOverviewToggle != null) {
				sessionOverviewToggle.isOn = sessionOverviewToggleDefault;
			}

			if (sessionDetailsToggle != null) {
				sessionDetailsToggle.isOn = sessionDetailsToggleDefault;
			}

			if(sessionCommentsToggle != null) {
				sessionCommentsToggle.isOn = sessionCommentsToggleDefault;
			}

			if(shotDetailsDropdown != null) {
				shotDetailsDropdown.SelectItem(shotDetailsDropdownDefault, true);
			}
		}

		public override void OnOpen() {
			
			base.OnOpen();
			
			int shotCount = 0;

			if(sessionViewer != null && sessionViewer.CurrentShooter != null) {
				shotCount = sessionViewer.CurrentShooter.Shots.Count;
			}

			if(sessionDetailsToggle != null) {
				
				// A section that cannot have content is switched off and locked; with zero shots,
				// details cannot be chosen.
				if(sessionDetailsToggle.isOn && shotCount == 0) {
					sessionDetailsToggle.isOn = false;
				}

				sessionDetailsToggle.interactable = shotCount > 0;
			}
			
			if(sessionCommentsToggle != null) {

				bool commentsFound = false;

				if(sessionViewer != null && sessionViewer.CurrentShooter != null) {
					// Stops at the first shot with any comment; comments are offered only if such
					// a shot exists.
					for(int i = 0; i < shotCount; i ++) {
						Shot shot = sessionViewer.CurrentShooter.Shots[i];
						if(shot != null && shot.Comments.Count > 0) {
							commentsFound = true;
							break;
						}
					}
				}

				if(sessionCommentsToggle.isOn && !commentsFound) {
					sessionCommentsToggle.isOn = false;
				}

				sessionCommentsToggle.interactable = commentsFound;
			}

			if(shotDetailsDropdown != null) {

				shotDetailsDropdown.interactable = shotCount > 0;
				// Item 2, the selected shots, is offered only when the viewer has at least one
				// selected shot.
				shotDetailsDropdown.Items[2].IsInteractable = sessionViewer != null && sessionViewer.SelectedShots.Count > 0;
			}

			Validate();
		}

		private void Validate() {
			window.rightButton.interactable = !string.IsNullOrEmpty(Filename) &&
				(SessionOverview || SessionDetails || SessionComments || ShotDetails != null);
		}
	}
}
