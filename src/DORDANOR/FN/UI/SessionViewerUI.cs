/*
 * Shows one training session, chosen from a dropdown, and passes its events on to child
 * SessionViewerComponents through its own C# events. The dropdown is filled from
 * TrainingSessionManager's session added and removed events. Picking a dropdown row runs
 * InitializeSession, which resets the viewer, subscribes to the chosen session and replays its
 * existing shots and comments. OnReset removes those subscriptions again and clears the shot
 * selection. Shots are held as a list of selected shots plus one active shot, whose playback
 * position runs from 0 to 1 in a coroutine. Refresh recomputes control visibility, interactability
 * and notifications from the session mode and the current session, and runs after most state
 * changes.
 */
using System;
using System.IO;
using System.Linq;
using Assets.Source.Data;
using Assets.Source.GameObjects;
using Assets.Source.GameObjects.Hardware;
using DORDANOR.Art.UI;
using DORDANOR.FN.Managers;
using DORDANOR.UI;
using DORDANOR.Utilities;
using DORDANOR.Utilities.Coroutines;
using DORDANOR.Utilities.Singletons;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Device = Assets.Source.GameObjects.Device;

namespace DORDANOR.FN.UI
{
	/// <summary>
	/// The RectTransform is required because SetLayoutMode and the condensed or expanded control
	/// switch both read or write it.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public class SessionViewerUI : UIComponent
	{
		#region Classes, Structs & Enums ====================================================================

		/// <summary>
		/// None is the default value of currentLayoutMode. SetLayoutMode has no case for it, so
		/// switching to None leaves the anchors as they were.
		/// </summary>
		public enum LayoutMode
		{
			None,
			SingleSession,
			MultiSession,
		}

		/// <summary>
		/// Read only by the MultiSession layout to pick the left or right half. SetLayoutMode
		/// returns early when the mode is unchanged, so changing only the position does not
		/// re-layout; set the position before changing the mode.
		/// </summary>
		public enum LayoutPosition
		{
			Left,
			Right
		}
		#endregion

		#region Fields & Properties =========================================================================

		/// <summary>
		/// Cached on first use. It stays null while sessionDropdown is unassigned, and that turns
		/// off the condensed or expanded switching in OnOpened and OnRectTransformChanged.
		/// </summary>
		private RectTransform SessionDropdownRectTransform
		{
			get
			{
				if (sessionDropdownRectTransform == null && sessionDropdown != null)
				{
					sessionDropdownRectTransform = sessionDropdown.GetComponent<RectTransform>();
				}

				return sessionDropdownRectTransform;
			}
		}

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

		public Session CurrentSession => currentSession;
		public Device CurrentDevice => currentSession?.Device;
		/// <summary>
		/// The first shooter of the current session. It is null when there is no session or the
		/// shooter list is null or empty. Most shot navigation and software zero checks go through
		/// it.
		/// </summary>
		public Shooter CurrentShooter => currentSession != null && currentSession.Shooters != null && currentSession.Shooters.Count > 0 ? currentSession.Shooters[0] : null;
		public Target CurrentTarget => CurrentShooter?.Targets[0];

		public LayoutPosition CurrentLayoutPosition
		{
			get
			{
				return currentLayoutPosition;
			}

			set
			{
				currentLayoutPosition = value;
			}
		}

		public Shot ActiveShot => activeShot;
		public System.Collections.Generic.List<Shot> SelectedShots => selectedShots;
		/// <summary>
		/// The setter writes the field directly and raises no OnShotSelectionModeChanged, unlike
		/// SetShotSelectionMode.
		/// </summary>
		public bool CanSelectMultipleShots
		{
			get
			{
				return canSelectMultipleShots;
			}

			set
			{
				canSelectMultipleShots = value;
			}
		}
		public bool IsPlayingShot => isPlayingShot;


		public UIDropdown SessionDropdown => sessionDropdown;

		[SerializeField]
		[Header("SESSION CONTROLS")]
		private UIDropdown sessionDropdown;
		/// <summary>
		/// Dropdown width, in layout units, below which RectTransformChanged shows the condensed
		/// controls. For example, a dropdown 350 wide is under 400, so the condensed controls are
		/// shown.
		/// </summary>
		[SerializeField]
		private float sessionDropdownMinSize = 400;
		/// <summary>
		/// Seconds the device communication toggles stay locked after
		/// DeviceCommunicationModeChanged.
		/// </summary>
		[SerializeField]
		private float deviceCommunicationDisableDuration = 5f;

		[SerializeField]
		private GameObject condensedControlsContainer;
		[SerializeField]
		private GameObject expandedControlsContainer;
		/// <summary>
		/// Each control array may hold several copies of the same control. Every handler loops over
		/// the whole array and skips null entries, so unassigned slots are allowed.
		/// </summary>
		[SerializeField]
		private Toggle[] deviceCommunicationToggles;
		[SerializeField]
		private Button[] restartSessionButtons;
		[SerializeField]
		private Toggle[] softwareZeroToggles;
		[SerializeField]
		private Button[] saveSessionButtons;
		[SerializeField]
		private Button[] printSessionButtons;
		[SerializeField]
		private UIDropdown[] skillDropdowns;
		[SerializeField]
		private UIDropdown[] bodyPositionDropdowns;

		[SerializeField]
		[Header("NOTIFICATIONS")]
		private GameObject notificationContainer;
		[SerializeField]
		private GameObject communicationPausedNotification;
		[SerializeField]
		private GameObject softwareZeroNotification;
		[SerializeField]
		private GameObject noNetworkConnectionNotification;
		[SerializeField]
		private GameObject waitingForSessionsNotification;
		[SerializeField]
		private GameObject selectSessionNotification;

		[SerializeField]
		private UnityEngine.UI.Text sessionCountText;

		/// <summary>
		/// Kept in selection order. When the active shot is unselected, entry 0 is promoted to
		/// active.
		/// </summary>
		private System.Collections.Generic.List<Shot> selectedShots = new System.Collections.Generic.List<Shot>();
		/// <summary>
		/// Maps each dropdown row to its session. Its count is the session count that Refresh
		/// shows, and it drives the waiting and select notifications.
		/// </summary>
		private System.Collections.Generic.Dictionary<UIDropdownItem, Session> sessionDropdownItems = new System.Collections.Generic.Dictionary<UIDropdownItem, Session>();

		private RectTransform rectTransform;
		private RectTransform sessionDropdownRectTransform;
		private Session currentSession;
		private Shot activeShot;
		private bool isPlayingShot;
		/// <summary>
		/// Normalised playback progress of the active shot, kept in 0..1 by
		/// SetShotPlaybackPosition.
		/// </summary>
		private float shotPlaybackPosition;
		/// <summary>
		/// The coroutine handles are passed by ref to CoroutineManager, so later StartCoroutine or
		/// StopCoroutine calls can reach the running instance.
		/// </summary>
		private System.Collections.IEnumerator shotPlaybackCoroutine;
		private System.Collections.IEnumerator rectTransformChangeCoroutine;
		private System.Collections.IEnumerator disableCommunicationToggleCoroutine;
		private bool canSelectMultipleShots;
		/// <summary>
		/// The selection mode saved when shift is pressed, so releasing shift restores the user's
		/// own setting rather than turning multi-select off.
		/// </summary>
		private bool previousMultiSelectState;
		private LayoutMode currentLayoutMode;
		private LayoutPosition currentLayoutPosition;
		/// <summary>
		/// Static, so it is shared by every viewer. With two viewers side by side, only one
		/// software zero popup can be open at a time.
		/// </summary>
		private static UIPopupAlert softwareZeroPopup;
		private UIPopupAlert restartSessionPopup;
		private PopupSaveSession saveSessionPopup;
		private UIPopupAlert fileExistsPopup;
		private PopupPrintSession printSessionPopup;
		/// <summary>
		/// Set by Open(bool) and cleared by OnReset. While it is true and no session is shown,
		/// SessionAdded selects the first dropdown row.
		/// </summary>
		private bool selectSessionIfAvailable;
		#endregion

		#region Events ======================================================================================

		public event Action OnSessionViewerReset;
		public event Action OnSessionViewerRectTransformChanged;

		public event Action<Session> OnSessionInitialized;
		public event Action OnSessionRestarted;
		public event Action OnSessionMetadataChanged;

		public event Action<TrainingFrame> OnTrainingFrameUpdated;

		/// <summary>
		/// The bool is true when the shot is replayed during InitializeSession or SessionRestarted,
		/// and false for a live shot.
		/// </summary>
		public event Action<Shot, bool> OnShotAdded;
		public event Action<Shot> OnShotRemoved;
		public event Action<Shot> OnShotSelected;
		public event Action<Shot> OnShotUnselected;

		public event Action<Shot, Comment> OnShotCommentAdded;
		public event Action<Shot, Comment> OnShotCommentRemoved;

		public event Action<float, bool> OnShotPlaybackChanged;
		public event Action<bool> OnShotSelectionModeChanged;

		public event Action<Shooter.SkillLevels> OnSkillChanged;
		public event Action<Shooter.BodyPositions> OnBodyPositionChanged;

		public event Action<bool> OnDeviceCommunicationModeChange;
		public event Action<bool> OnSoftwareZeroModeChanged;
		public event Action<Device, Device.Connection> OnDeviceStatusChanged;

		#endregion Events

		#region Unity Methods ===============================================================================

		/// <summary>
		/// Undoes the localisation and session manager subscriptions made in OnInitialized.
		/// </summary>
		private void OnDestroy()
		{
			LocalizationManager.OnLocalizeEvent -= UpdateLocalization;

			if (TrainingSessionManager.Instance != null)
			{
				TrainingSessionManager.Instance.OnSessionAdded -= SessionAdded;
				TrainingSessionManager.Instance.OnSessionRemoved -= SessionRemoved;
			}
		}

		/// <summary>
		/// Keyboard shortcuts are shift for temporary multi-select, the arrow keys to step through
		/// shots, and space to toggle playback.
		/// </summary>
		private void Update()
		{
			// When popup windows are open, don't check for keyboard shortcuts
			if (UIPopupManager.Instance.activePopups.Count > 0)
			{
				return;
			}

			// Holding shift buttons to select multiple shots
			// Release to revert to previous setting
			if (UnityEngine.Input.GetKeyDown(KeyCode.LeftShift) || UnityEngine.Input.GetKeyDown(KeyCode.RightShift))
			{
				// The current mode is saved before multi-select is forced on, so key up can
				// restore it.
				previousMultiSelectState = canSelectMultipleShots;
				SetShotSelectionMode(true);
			}
			else if (UnityEngine.Input.GetKeyUp(KeyCode.LeftShift) || UnityEngine.Input.GetKeyUp(KeyCode.RightShift))
			{
				SetShotSelectionMode(previousMultiSelectState);
			}

			if (UnityEngine.Input.GetKeyDown(KeyCode.LeftArrow))
			{
				SelectPreviousShot();
			}
			else if (UnityEngine.Input.GetKeyDown(KeyCode.RightArrow))
			{
				SelectNextShot();
			}

			// Space acts on key up and only when there is an active shot, toggling between play
			// and pause.
			if (UnityEngine.Input.GetKeyUp(KeyCode.Space) && activeShot != null)
			{
				PlayShot(!isPlayingShot);
			}
		}
		#endregion

		#region SessionViewerUI Methods =====================================================================

		/// <summary>
		/// Wires every listener once. The lambdas read currentSession when they fire, so they
		/// always act on whichever session is current at that moment, and they do nothing when
		/// there is none.
		/// </summary>
		protected override void OnInitialized()
		{
			LocalizationManager.OnLocalizeEvent += UpdateLocalization;

			if (waitingForSessionsNotification != null)
			{
				waitingForSessionsNotification.SetActive(true);
			}

			if (sessionDropdown != null)
			{
				sessionDropdown.OnSelectedItemsChanged.AddListener((selectedItems) =>
				{
					// An empty selection means the user cleared the dropdown. OnReset gets false
					// because the dropdown already has nothing selected.
					if (selectedItems == null || selectedItems.Count == 0)
					{
						OnReset(false);
						return;
					}

					UIDropdownItem selectedItem = selectedItems[0];

					// Rows not in sessionDropdownItems are ignored.
					if (sessionDropdownItems.ContainsKey(selectedItem))
					{
						InitializeSession(sessionDropdownItems[selectedItem]);
					}
				});
			}

			TrainingSessionManager.Instance.OnSessionAdded += SessionAdded;
			TrainingSessionManager.Instance.OnSessionRemoved += SessionRemoved;

			// Device CommunicationMode
			for (int i = 0; i < deviceCommunicationToggles.Length; i++)
			{
				Toggle communicationMode = deviceCommunicationToggles[i];

				if (communicationMode == null)
				{
					continue;
				}

				// The toggle only asks the session to change mode. The UI is updated when the
				// session reports back through OnDeviceCommunicationModeChanged, which lands in
				// DeviceCommunicationModeChanged.
				communicationMode.onValueChanged.AddListener((value) =>
				{
					if (currentSession != null)
					{
						currentSession.SetDeviceCommunicationMode(value);
					}
				});
			}

			// Restart Session
			for (int i = 0; i < restartSessionButtons.Length; i++)
			{
				Button button = restartSessionButtons[i];

				if (button == null)
				{
					continue;
				}

				button.onClick.AddListener(OpenRestartSessionPopup);
			}

			// Software Zero
			for (int i = 0; i < softwareZeroToggles.Length; i++)
			{
				Toggle softwareZero = softwareZeroToggles[i];

				if (softwareZero == null)
				{
					continue;
				}

				softwareZero.onValueChanged.AddListener((value) =>
				{
					if (currentSession != null)
					{
						currentSession.SetSoftwareZeroMode(value);
					}
				});
			}

			// Save Session
			for (int i = 0; i < saveSessionButtons.Length; i++)
			{
				Button button = saveSessionButtons[i];

				if (button == null)
				{
					continue;
				}

				button.onClick.AddListener(OpenSaveSessionPopup);
			}

			// Print Session
			for (int i = 0; i < printSessionButtons.Length; i++)
			{
				Button button = printSessionButtons[i];

				if (button == null)
				{
					continue;
				}

				button.onClick.AddListener(OpenPrintSessionPopup);
			}

			// Skill Level
			for (int i = 0; i < skillDropdowns.Length; i++)
			{
				UIDropdown skillLevel = skillDropdowns[i];

				if (skillLevel == null)
				{
					continue;
				}

				// The first selected item's UUID must be the exact name of a Shooter.SkillLevels
				// member. That is the same string ShooterSkillLevelChanged uses to select it, and
				// Enum.Parse throws ArgumentException for text that matches no member.
				skillLevel.OnSelectedItemsChanged.AddListener((selectedItems) =>
				{
					if (currentSession != null)
					{
						currentSession.SetShooterSkillLevel((Shooter.SkillLevels)Enum.Parse(typeof(Shooter.SkillLevels), selectedItems[0].UUID));
					}
				});
			}

			// Body Position
			for (int i = 0; i < bodyPositionDropdowns.Length; i++)
			{
				UIDropdown bodyPosition = bodyPositionDropdowns[i];

				if (bodyPosition == null)
				{
					continue;
				}

				bodyPosition.OnSelectedItemsChanged.AddListener((selectedItems) =>
				{
					if (currentSession != null)
					{
						// Uses the same UUID and member-name rule as the skill dropdowns, here for
						// Shooter.BodyPositions.
						currentSession.SetShooterBodyPosition((Shooter.BodyPositions)Enum.Parse(typeof(Shooter.BodyPositions), selectedItems[0].UUID));
					}
				});
			}


			// Passing true also finds components on inactive children, such as the hidden one of
			// the condensed or expanded containers, so they register too.
			SessionViewerComponent[] sessionViewerComponents = GetComponentsInChildren<SessionViewerComponent>(true);

			foreach (SessionViewerComponent viewerComponent in sessionViewerComponents)
			{
				viewerComponent.RegisterSessionViewer(this, true);
			}

			// On phones, every dropdown uses the UIManager's condensed entry selector.
			if (ApplicationManager.Instance.IsPhone)
			{
				if (sessionDropdown != null)
				{
					sessionDropdown.DropdownEntrySelector = MonoBehaviourSingleton<UIManager>.Instance.CondensedDropdownSelector;
				}

				for (int i = 0; i < skillDropdowns.Length; i++)
				{
					UIDropdown skillLevel = skillDropdowns[i];

					if (skillLevel == null)
					{
						continue;
					}

					skillLevel.DropdownEntrySelector = MonoBehaviourSingleton<UIManager>.Instance.CondensedDropdownSelector;
				}

				for (int i = 0; i < bodyPositionDropdowns.Length; i++)
				{
					UIDropdown bodyPosition = bodyPositionDropdowns[i];

					if (bodyPosition == null)
					{
						continue;
					}

					bodyPosition.DropdownEntrySelector = MonoBehaviourSingleton<UIManager>.Instance.CondensedDropdownSelector;
				}
			}
		}

		/// <summary>
		/// A framework reset also clears the dropdown selection.
		/// </summary>
		protected override void OnReset()
		{
			OnReset(true);
		}

		/// <summary>
		/// Open() runs first, so the flag is set only after OnOpened's Refresh. It is read later,
		/// when SessionAdded fires.
		/// </summary>
		public void Open(bool selectSessionIfAvailable)
		{
			Open();
			this.selectSessionIfAvailable = selectSessionIfAvailable;
		}

		/// <summary>
		/// The condensed or expanded check runs only when both containers and the dropdown
		/// transform exist.
		/// </summary>
		protected override void OnOpened(bool calledFromOnEnable)
		{
			if (condensedControlsContainer != null && expandedControlsContainer != null && SessionDropdownRectTransform != null)
			{
				CoroutineManager.Instance.StartCoroutine(ref rectTransformChangeCoroutine, RectTransformChanged());
			}

			Refresh();
		}

		/// <summary>
		/// Closing resets fully, so a reopened viewer shows no session until one is picked again.
		/// </summary>
		protected override void OnClosed(bool calledFromOnDisable)
		{
			OnReset(true);
		}

		protected override void OnRectTransformChanged(bool calledFromOpen, bool calledFromOnEnable)
		{
			if(OnSessionViewerRectTransformChanged != null)
			{
				OnSessionViewerRectTransformChanged();
			}

			// On open, OnOpened already starts the relayout coroutine, so it is not started a
			// second time here.
			if (calledFromOpen)
			{
				return;
			}

			if (condensedControlsContainer != null && expandedControlsContainer != null && SessionDropdownRectTransform != null)
			{
				CoroutineManager.Instance.StartCoroutine(ref rectTransformChangeCoroutine, RectTransformChanged());
			}
		}

		/// <summary>
		/// Multi-select mode toggles the clicked shot; adding it also adds its whole grouping.
		/// Single-select mode works like this. Clicking an unselected shot replaces the selection
		/// with that shot and its group. Clicking one of several selected shots that is grouped
		/// clears everything if it is the active shot; otherwise it reselects the group with the
		/// clicked shot active. Clicking an ungrouped selected shot just unselects it. For example,
		/// with A, B and C grouped, selected and A active, clicking B clears all, then adds B first
		/// so it becomes active, then adds A and C.
		/// </summary>
		public void SelectShot(Shot shot)
		{
			if (shot == null)
			{
				return;
			}

			if (canSelectMultipleShots)
			{
				if (selectedShots.Contains(shot))
				{
					UnselectShot(shot);
				}
				else
				{
					// The clicked shot is added before its group, so if nothing is active it
					// becomes the active shot.
					ShotSelected(shot);

					System.Collections.Generic.List<Shot> shotGrouping = shot.ShotGrouping;

					for (int i = 0; i < shotGrouping.Count; i++)
					{
						Shot groupedShot = shotGrouping[i];

						if (groupedShot == shot)
						{
							continue;
						}

						ShotSelected(groupedShot);
					}
				}
			}
			else
			{
				if (selectedShots.Contains(shot))
				{
					if (selectedShots.Count > 1)
					{
						if (shot.IsPartOfShotGrouping)
						{
							if (shot == activeShot)
							{
								UnselectAllShots();
							}
							else
							{
								UnselectAllShots();
								ShotSelected(shot);

								System.Collections.Generic.List<Shot> shotGrouping = shot.ShotGrouping;

								for (int i = 0; i < shotGrouping.Count; i++)
								{
									Shot groupedShot = shotGrouping[i];

									if (groupedShot == shot)
									{
										continue;
									}

									ShotSelected(groupedShot);
								}
							}
						}
						else
						{
							UnselectShot(shot);
						}
					}
					else
					{
						UnselectShot(shot);
					}
				}
				else
				{
					UnselectAllShots();
					ShotSelected(shot);

					if (shot.IsPartOfShotGrouping)
					{
						System.Collections.Generic.List<Shot> shotGrouping = shot.ShotGrouping;

						for (int i = 0; i < shotGrouping.Count; i++)
						{
							Shot groupedShot = shotGrouping[i];

							if (groupedShot == shot)
							{
								continue;
							}

							ShotSelected(groupedShot);
						}
					}
				}
			}
		}

		/// <summary>
		/// Steps by index within CurrentShooter's shot list and does nothing at the last shot. It
		/// goes through SelectShot, so the selection rules above still apply.
		/// </summary>
		public void SelectNextShot()
		{
			if (activeShot == null || CurrentShooter == null)
			{
				return;
			}

			int activeShotIndex = CurrentShooter.GetShotIndex(activeShot);

			if (activeShotIndex < CurrentShooter.GetShotCount() - 1)
			{
				SelectShot(CurrentShooter.GetShot(activeShotIndex + 1));
			}
		}

		public void SelectPreviousShot()
		{
			if (activeShot == null || CurrentShooter == null)
			{
				return;
			}

			int activeShotIndex = CurrentShooter.GetShotIndex(activeShot);

			if (activeShotIndex > 0)
			{
				SelectShot(CurrentShooter.GetShot(activeShotIndex - 1));
			}
		}

		/// <summary>
		/// When the active shot is removed, playback stops and rewinds. If selectNewShot is true,
		/// the first remaining selected shot is then promoted through ShotSelected. For example,
		/// with [A, B, C] selected and A active, unselecting A makes B active, and B starts playing
		/// unless the shooter is in software zero. OnShotSelected is raised again for B.
		/// </summary>
		public void UnselectShot(Shot shot, bool selectNewShot = true)
		{
			if (shot == null)
			{
				return;
			}

			if (!selectedShots.Contains(shot))
			{
				return;
			}

			selectedShots.Remove(shot);

			if (shot == activeShot)
			{
				activeShot = null;
				PlayShot(false);
				SetShotPlaybackPosition(0f);
			}

			if (OnShotUnselected != null)
			{
				OnShotUnselected(shot);
			}

			if (activeShot == null)
			{
				if (selectNewShot && selectedShots.Count > 0)
				{
					ShotSelected(selectedShots[0]);
				}
			}
		}

		/// <summary>
		/// Walks backwards because UnselectShot removes from the list. Passing false stops a new
		/// active shot from being promoted between removals.
		/// </summary>
		public void UnselectAllShots()
		{
			for (int i = selectedShots.Count - 1; i >= 0; i--)
			{
				UnselectShot(selectedShots[i], false);
			}
		}

		public void SetShotSelectionMode(bool canMultiSelect)
		{
			canSelectMultipleShots = canMultiSelect;

			if (OnShotSelectionModeChanged != null)
			{
				OnShotSelectionModeChanged(canSelectMultipleShots);
			}
		}

		/// <summary>
		/// Setting the same state again does nothing. Starting again after reaching the end rewinds
		/// to 0 first.
		/// </summary>
		public void PlayShot(bool toggle)
		{
			if (isPlayingShot == toggle)
			{
				return;
			}

			isPlayingShot = toggle;

			if (toggle)
			{
				if (shotPlaybackPosition >= 1f)
				{
					shotPlaybackPosition = 0f;
				}

				CoroutineManager.Instance.StartCoroutine(ref shotPlaybackCoroutine, PlayShot());
			}
			else
			{
				CoroutineManager.Instance.StopCoroutine(ref shotPlaybackCoroutine);
			}
		}

		public void SetShotPlaybackPosition(float shotPlaybackPosition)
		{
			// Clamped to 0..1. Reaching 1 clears isPlayingShot, and that ends the PlayShot
			// coroutine loop; listeners then get the clamped value. For example, 0.98 + 0.05
			// becomes 1.0 and playback stops.
			this.shotPlaybackPosition = Mathf.Clamp01(shotPlaybackPosition);

			if (this.shotPlaybackPosition >= 1f)
			{
				isPlayingShot = false;
			}

			if (OnShotPlaybackChanged != null)
			{
				OnShotPlaybackChanged(this.shotPlaybackPosition, isPlayingShot);
			}
		}

		/// <summary>
		/// SingleSession fills the parent with an 8-unit margin on every side. MultiSession takes
		/// half the width. On the Left, the pivot is at the left, the left edge sits 8 in, and the
		/// width is half minus 12, so the right edge is 4 short of the centre. The Right layout
		/// mirrors this with pivot 1 and x = -8, leaving an 8-unit gap between two panels.
		/// </summary>
		public void SetLayoutMode(LayoutMode layoutMode)
		{
			if (currentLayoutMode == layoutMode)
			{
				return;
			}

			currentLayoutMode = layoutMode;

			switch (currentLayoutMode)
			{
				case LayoutMode.SingleSession:

					RectTransform.anchorMin = Vector2.zero;
					RectTransform.anchorMax = Vector2.one;
					RectTransform.pivot = Vector2.zero;
					RectTransform.anchoredPosition = new Vector2(8f, 8f);
					RectTransform.sizeDelta = new Vector2(-16f, -16f);

					break;

				case LayoutMode.MultiSession:

					RectTransform.anchorMin = new Vector2(currentLayoutPosition == LayoutPosition.Left ? 0f : 0.5f, 0f);
					RectTransform.anchorMax = new Vector2(currentLayoutPosition == LayoutPosition.Left ? 0.5f : 1f, 1f);
					RectTransform.pivot = new Vector2(currentLayoutPosition == LayoutPosition.Left ? 0 : 1, 0);
					RectTransform.anchoredPosition = new Vector2(currentLayoutPosition == LayoutPosition.Left ? 8 : -8, 8f);
					RectTransform.sizeDelta = new Vector2(-12f, -16f);

					break;
			}
		}

		/// <summary>
		/// No popup is shown in Networked mode, or while one is already open. The static field is
		/// cleared on close, which allows the next one.
		/// </summary>
		private static void OpenSoftwareZeroPopup()
		{
			if (softwareZeroPopup != null || TrainingSessionManager.Instance.SessionMode == TrainingSessionManager.TrainingSessionMode.Networked)
			{
				return;
			}

			softwareZeroPopup = UIPopupManager.Instance.Request("Alert", true) as UIPopupAlert;

			if (softwareZeroPopup == null)
			{
				return;
			}

			SetSoftwareZeroPopupLocalizedContent();

			// The left button label is cleared, so only the right OK label is set.
			softwareZeroPopup.window.leftButtonLabel = string.Empty;

			softwareZeroPopup.window.onClose.AddListener
			(
				() =>
				{
					softwareZeroPopup = null;
				}
			);

			UIPopupManager.Instance.Open(softwareZeroPopup, false, UIPopupWindow.Animation.Undefined);
		}

		private static void SetSoftwareZeroPopupLocalizedContent()
		{
			if (softwareZeroPopup == null)
			{
				return;
			}

			softwareZeroPopup.message = ScriptLocalization.ScriptAccess.ENTERING_SOFTWARE_ZERO_MODE;
			softwareZeroPopup.window.headerLabel = ScriptLocalization.ScriptAccess.SOFTWARE_ZERO;
			softwareZeroPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.OK;
		}

		/// <summary>
		/// This must unsubscribe exactly the handlers that InitializeSession adds. The
		/// OnMetadataChanged removal takes away only one occurrence, so the subscription
		/// SessionAdded made for the dropdown label stays.
		/// </summary>
		private void OnReset(bool unselectSessions)
		{
			if (currentSession != null)
			{
				currentSession.OnRestart -= SessionRestarted;
				currentSession.OnMetadataChanged -= SessionMetadataChanged;
				currentSession.OnTrainingFrameUpdated -= TrainingFrameUpdated;

				currentSession.OnShotAdded -= ShotAdded;
				currentSession.OnShotRemoved -= ShotRemoved;
				currentSession.OnShotCommentAdded -= ShotCommentAdded;
				currentSession.OnShotCommentRemoved -= ShotCommentRemoved;

				currentSession.OnDeviceCommunicationModeChanged -= DeviceCommunicationModeChanged;
				currentSession.OnDeviceStatusChanged -= DeviceStatusChanged;
				currentSession.OnSoftwareZeroModeChanged -= SoftwareZeroModeChanged;

				currentSession.OnShooterSkillLevelChanged -= ShooterSkillLevelChanged;
				currentSession.OnShooterBodyPositionChanged -= ShooterBodyPositionChanged;
			}

			if (unselectSessions && sessionDropdown != null)
			{
				sessionDropdown.UnselectAllItems(true);
			}

			// Refresh below recomputes interactable, so the toggles do not stay locked when the
			// lock's end callback is cancelled here.
			CoroutineManager.Instance.StopCoroutine(ref disableCommunicationToggleCoroutine);

			// Playback is stopped and rewound while activeShot is still set, then the selection
			// state is cleared.
			PlayShot(false);
			SetShotPlaybackPosition(0f);

			selectSessionIfAvailable = false;
			currentSession = null;
			selectedShots.Clear();
			activeShot = null;

			Refresh();

			if(OnSessionViewerReset != null)
			{
				OnSessionViewerReset();
			}
		}

		/// <summary>
		/// Picking the session already shown is treated as a restart and replays its shots.
		/// Otherwise the old session is reset with false, so the dropdown keeps the new row
		/// selected, before subscribing to the new one.
		/// </summary>
		private void InitializeSession(Session session)
		{
			if (!isInitialized)
			{
				Initialize();
			}

			if (session == null)
			{
				return;
			}

			if (session == currentSession)
			{
				SessionRestarted();
				return;
			}

			OnReset(false);

			currentSession = session;
			currentSession.OnRestart += SessionRestarted;
			currentSession.OnMetadataChanged += SessionMetadataChanged;
			currentSession.OnTrainingFrameUpdated += TrainingFrameUpdated;

			currentSession.OnShotAdded += ShotAdded;
			currentSession.OnShotRemoved += ShotRemoved;
			currentSession.OnShotCommentAdded += ShotCommentAdded;
			currentSession.OnShotCommentRemoved += ShotCommentRemoved;

			currentSession.OnDeviceCommunicationModeChanged += DeviceCommunicationModeChanged;
			currentSession.OnDeviceStatusChanged += DeviceStatusChanged;
			currentSession.OnSoftwareZeroModeChanged += SoftwareZeroModeChanged;

			currentSession.OnShooterSkillLevelChanged += ShooterSkillLevelChanged;
			currentSession.OnShooterBodyPositionChanged += ShooterBodyPositionChanged;

			if(OnSessionInitialized != null)
			{
				OnSessionInitialized(currentSession);
			}

			// Only new sessions push communication mode and software zero into the UI. Calling
			// SoftwareZeroModeChanged with true refreshes instead of restarting.
			if (currentSession.Type == Session.SessionType.NewSession)
			{
				DeviceCommunicationModeChanged(currentSession.ConnectedToDevice);
			}
			if (currentSession.Type == Session.SessionType.NewSession)
			{
				SoftwareZeroModeChanged(CurrentShooter != null && CurrentShooter.IsInSoftwareZero, true);
			}

			// A known skill level is mirrored to the dropdowns. An Unknown level is replaced in
			// the session by the application settings default. This applies to every session type.
			if (CurrentShooter != null && CurrentShooter.SkillLevel != Shooter.SkillLevels.Unknown)
			{
				ShooterSkillLevelChanged(CurrentShooter.SkillLevel);
			}
			else
			{
				currentSession.SetShooterSkillLevel(MonoBehaviourSingleton<UIManager>.Instance.ApplicationSettingsScreen.SkillLevel);
			}

			// Body position is synced only for new sessions, with the same Unknown fallback to the
			// settings default.
			if (currentSession.Type == Session.SessionType.NewSession)
			{
				if (CurrentShooter != null && CurrentShooter.BodyPosition != Shooter.BodyPositions.Unknown)
				{
					ShooterBodyPositionChanged(CurrentShooter.BodyPosition);
				}
				else
				{
					currentSession.SetShooterBodyPosition(MonoBehaviourSingleton<UIManager>.Instance.ApplicationSettingsScreen.BodyPosition);
				}
			}

			// Controls are refreshed before shots are replayed, so listeners see the new session's
			// state.
			Refresh();

			if (CurrentShooter != null)
			{
				for (int i = 0; i < CurrentShooter.GetShotCount(); i++)
				{
					Shot shot = CurrentShooter.GetShot(i);

					if (shot != null)
					{
						// Existing shots are replayed with no auto-selection and flagged as
						// initialisation, and each shot's comments follow right after it.
						ShotAdded(CurrentShooter.GetShot(i), false, true);

						for (int j = 0; j < shot.Comments.Count; j++)
						{
							ShotCommentAdded(shot, shot.Comments[j]);
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears selection and playback, notifies listeners, then replays the shooter's shots
		/// without selecting them. Unlike InitializeSession, comments are not replayed here.
		/// </summary>
		private void SessionRestarted()
		{
			if (currentSession == null)
			{
				return;
			}

			UnselectAllShots();
			PlayShot(false);
			SetShotPlaybackPosition(0f);

			if(OnSessionRestarted != null)
			{
				OnSessionRestarted();
			}

			if (CurrentShooter != null)
			{
				for (int i = 0; i < CurrentShooter.GetShotCount(); i++)
				{
					ShotAdded(CurrentShooter.GetShot(i), false, true);
				}
			}

			Refresh();
		}

		/// <summary>
		/// Every session, not just the current one, is subscribed for metadata so its dropdown
		/// label stays current. The label is "first shooter name - session name".
		/// </summary>
		private void SessionAdded(Session session)
		{
			if (session == null || sessionDropdown == null)
			{
				return;
			}

			session.OnMetadataChanged += SessionMetadataChanged;

			if (TrainingSessionManager.Instance.SessionMode == TrainingSessionManager.TrainingSessionMode.Networked)
			{
				session.OnNetworkConnectionStatusChanged += SessionNetworkConnectionStatusChanged;
			}

			UIDropdownItem newItem = new UIDropdownItem(session.Shooters[0].Name + " - " + session.Name);

			sessionDropdownItems.Add(newItem, session);
			sessionDropdown.AddItem(newItem);

			// Selecting row 0 fires the dropdown listener, which runs InitializeSession. Without a
			// current session, OnReset refreshes counts and notifications; with one, Refresh is
			// enough.
			if (selectSessionIfAvailable && currentSession == null)
			{
				sessionDropdown.SelectItem(0);
			}
			else if (currentSession == null)
			{
				OnReset(true);
			}
			else
			{
				Refresh();
			}
		}

		/// <summary>
		/// Reverses SessionAdded's subscriptions and finds the row by a linear search over the map.
		/// A session with no row is ignored.
		/// </summary>
		private void SessionRemoved(Session session)
		{
			if (session == null || sessionDropdown == null)
			{
				return;
			}

			session.OnMetadataChanged -= SessionMetadataChanged;

			if (TrainingSessionManager.Instance.SessionMode == TrainingSessionManager.TrainingSessionMode.Networked)
			{
				session.OnNetworkConnectionStatusChanged -= SessionNetworkConnectionStatusChanged;
			}

			UIDropdownItem dropdownItem = null;

			foreach (System.Collections.Generic.KeyValuePair<UIDropdownItem, Session> keyValuePair in sessionDropdownItems)
			{
				if (keyValuePair.Value == session)
				{
					dropdownItem = keyValuePair.Key;
					break;
				}
			}

			if (dropdownItem == null)
			{
				return;
			}

			sessionDropdownItems.Remove(dropdownItem);
			sessionDropdown.RemoveItem(dropdownItem);
		}

		/// <summary>
		/// Every row for the session is relabelled. Only the shown session raises
		/// OnSessionMetadataChanged outward.
		/// </summary>
		private void SessionMetadataChanged(Session session)
		{
			if (session == null)
			{
				return;
			}

			foreach (System.Collections.Generic.KeyValuePair<UIDropdownItem, Session> keyValuePair in sessionDropdownItems)
			{
				if (keyValuePair.Value == session)
				{
					keyValuePair.Key.Text = session.Shooters[0].Name + " - " + session.Name;
				}
			}

			if (session != currentSession)
			{
				return;
			}

			if (OnSessionMetadataChanged != null)
			{
				OnSessionMetadataChanged();
			}
		}

		/// <summary>
		/// Appends a localised marker to the row label on disconnect and strips it on reconnect.
		/// For example, "Shooter - Run" becomes "Shooter - Run [ marker ]". Replace removes every
		/// occurrence of the marker, not just the last one.
		/// </summary>
		private void SessionNetworkConnectionStatusChanged(Session session, bool isNetworkConnected)
		{
			if (session == null)
			{
				return;
			}

			string disconnectedSymbol = " [ " + ScriptLocalization.ScriptAccess.DISCONNECTED + " ]";

			foreach (System.Collections.Generic.KeyValuePair<UIDropdownItem, Session> keyValuePair in sessionDropdownItems)
			{
				if (keyValuePair.Value == session)
				{
					if (isNetworkConnected)
					{
						if (keyValuePair.Key.Text.EndsWith(disconnectedSymbol))
						{
							keyValuePair.Key.Text = keyValuePair.Key.Text.Replace(disconnectedSymbol, "");
						}
					}
					else
					{
						keyValuePair.Key.Text = keyValuePair.Key.Text + disconnectedSymbol;
					}
				}
			}

			Refresh();
		}

		/// <summary>
		/// A live shot from the session is selected at once.
		/// </summary>
		private void ShotAdded(Shot shot)
		{
			ShotAdded(shot, true, false);
		}

		private void ShotAdded(Shot shot, bool selectShot, bool addedOnInitialization)
		{
			if (shot == null)
			{
				return;
			}

			if (OnShotAdded != null)
			{
				OnShotAdded(shot, addedOnInitialization);
			}

			if (selectShot)
			{
				SelectShot(shot);
			}
		}

		/// <summary>
		/// The shot is unselected first, so a new active shot is promoted before listeners drop it.
		/// </summary>
		private void ShotRemoved(Shot shot)
		{
			if (shot == null)
			{
				return;
			}

			if (selectedShots.Contains(shot))
			{
				UnselectShot(shot);
			}

			if (OnShotRemoved != null)
			{
				OnShotRemoved(shot);
			}
		}

		/// <summary>
		/// fromNetwork is not used in the body.
		/// </summary>
		private void ShotCommentAdded(Shot shot, Comment comment, bool fromNetwork = false)
		{
			if (shot == null || comment == null)
			{
				return;
			}

			if (OnShotCommentAdded != null)
			{
				OnShotCommentAdded(shot, comment);
			}
		}

		private void ShotCommentRemoved(Shot shot, Comment comment, bool fromNetwork = false)
		{
			if (shot == null || comment == null)
			{
				return;
			}

			if (OnShotCommentRemoved != null)
			{
				OnShotCommentRemoved(shot, comment);
			}
		}

		/// <summary>
		/// Adds without duplicates. The first shot selected when none is active becomes active, is
		/// rewound, and plays automatically unless CurrentShooter is in software zero.
		/// </summary>
		private void ShotSelected(Shot shot)
		{
			if (shot == null)
			{
				return;
			}

			if (!selectedShots.Contains(shot))
			{
				selectedShots.Add(shot);
			}

			if (activeShot == null)
			{
				activeShot = shot;
				SetShotPlaybackPosition(0f);
				PlayShot(!CurrentShooter.IsInSoftwareZero);
			}

			if (OnShotSelected != null)
			{
				OnShotSelected(shot);
			}
		}

		private void DeviceCommunicationModeChanged(bool isCommunicatingWithDevice)
		{
			// Refresh must run before the lock starts, because Refresh stops
			// disableCommunicationToggleCoroutine and would cancel it if called afterwards.
			Refresh();

			if(OnDeviceCommunicationModeChange != null)
			{
				OnDeviceCommunicationModeChange(isCommunicatingWithDevice);
			}

			// For deviceCommunicationDisableDuration seconds, the toggles show the reported state
			// and cannot be clicked. The end callback makes them interactable again.
			CoroutineManager.Instance.StartCoroutine
			(
				ref disableCommunicationToggleCoroutine,
				CoroutineManager.Instance.Duration
				(
					deviceCommunicationDisableDuration,
					() =>
					{
						for (int i = 0; i < deviceCommunicationToggles.Length; i++)
						{
							Toggle deviceCommunicationToggle = deviceCommunicationToggles[i];

							if (deviceCommunicationToggle == null)
							{
								continue;
							}

							deviceCommunicationToggle.isOn = isCommunicatingWithDevice;
							deviceCommunicationToggle.interactable = false;
						}
					},
					() =>
					{
						for (int i = 0; i < deviceCommunicationToggles.Length; i++)
						{
							Toggle deviceCommunicationToggle = deviceCommunicationToggles[i];

							if (deviceCommunicationToggle == null)
							{
								continue;
							}

							deviceCommunicationToggle.interactable = true;
						}
					}
				)
			);
		}

		private void DeviceStatusChanged(Device device, Device.Connection connection)
		{
			Refresh();

			if(OnDeviceStatusChanged != null)
			{
				OnDeviceStatusChanged(device, connection);
			}
		}

		private void SoftwareZeroModeChanged(bool isInSoftwareZero)
		{
			SoftwareZeroModeChanged(isInSoftwareZero, false);
		}

		/// <summary>
		/// A live change opens the popup when entering software zero and restarts the view, which
		/// clears selection and replays shots. During initialisation it only refreshes. The toggles
		/// are synced last.
		/// </summary>
		private void SoftwareZeroModeChanged(bool isInSoftwareZero, bool calledFromSessionInitialization)
		{
			if (isInSoftwareZero)
			{
				OpenSoftwareZeroPopup();
			}
			
			if (!calledFromSessionInitialization)
			{
				SessionRestarted();
			}
			else
			{
				Refresh();
			}

			if (OnSoftwareZeroModeChanged != null)
				OnSoftwareZeroModeChanged(isInSoftwareZero);

			for (int i = 0; i < softwareZeroToggles.Length; i++)
			{
				Toggle softwareZero = softwareZeroToggles[i];

				if (softwareZero == null)
				{
					continue;
				}

				softwareZero.isOn = isInSoftwareZero;
			}
		}

		/// <summary>
		/// Each dropdown is selected by the enum member name, matching the UUIDs parsed in
		/// OnInitialized.
		/// </summary>
		private void ShooterSkillLevelChanged(Shooter.SkillLevels skillLevel)
		{
			if(OnSkillChanged != null)
			{
				OnSkillChanged(skillLevel);
			}

			for (int i = 0; i < skillDropdowns.Length; i++)
			{
				UIDropdown skillDropdown = skillDropdowns[i];

				if (skillDropdown == null)
				{
					continue;
				}

				skillDropdown.SelectItemByUUID(skillLevel.ToString());
			}
		}

		private void ShooterBodyPositionChanged(Shooter.BodyPositions bodyPosition)
		{
			if(OnBodyPositionChanged != null)
			{
				OnBodyPositionChanged(bodyPosition);
			}

			for (int i = 0; i < bodyPositionDropdowns.Length; i++)
			{
				UIDropdown skillDropdown = bodyPositionDropdowns[i];

				if (skillDropdown == null)
				{
					continue;
				}

				skillDropdown.SelectItemByUUID(bodyPosition.ToString());
			}
		}

		private void TrainingFrameUpdated(TrainingFrame traingingFrame)
		{
			if (traingingFrame == null)
			{
				return;
			}

			if(OnTrainingFrameUpdated != null)
			{
				OnTrainingFrameUpdated(traingingFrame);
			}
		}

		/// <summary>
		/// No popup in Networked mode or while one is open. Confirming calls Restart, and the
		/// session reports back through OnRestart into SessionRestarted.
		/// </summary>
		private void OpenRestartSessionPopup()
		{
			if (restartSessionPopup != null || TrainingSessionManager.Instance.SessionMode == TrainingSessionManager.TrainingSessionMode.Networked)
			{
				return;
			}

			restartSessionPopup = UIPopupManager.Instance.Request("Alert", true) as UIPopupAlert;

			if (restartSessionPopup == null)
			{
				return;
			}

			SetRestartSessionPopupLocalizedContent();

			restartSessionPopup.window.onRightButtonClick.AddListener
			(
				() =>
				{
					if (currentSession != null)
					{
						currentSession.Restart();
					}
				}
			);

			restartSessionPopup.window.onClose.AddListener
			(
				() =>
				{
					restartSessionPopup = null;
				}
			);

			UIPopupManager.Instance.Open(restartSessionPopup, false, UIPopupWindow.Animation.Undefined);
		}

		private void SetRestartSessionPopupLocalizedContent()
		{
			if (restartSessionPopup == null)
			{
				return;
			}

			// The message is built when the popup opens or the language changes. The unsaved-data
			// warning is added only while the session is dirty.
			restartSessionPopup.message = ScriptLocalization.ScriptAccess.SURE_RESTART_SESSION;

			if (currentSession != null && currentSession.IsDirty)
			{
				restartSessionPopup.message += " " + ScriptLocalization.ScriptAccess.UNSAVED_DATA_WILL_BE_LOST;
			}

			restartSessionPopup.window.headerLabel = ScriptLocalization.ScriptAccess.RESTART_SESSION;
			restartSessionPopup.window.leftButtonLabel = ScriptLocalization.ScriptAccess.CANCEL;
			restartSessionPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.RESTART;
		}

		/// <summary>
		/// The popup is prefilled with the session and shooter names. Saving deletes the file at
		/// the current path if it has an xml extension, moves the session to the new save path, and
		/// updates its metadata. It then writes the file, asking before replacing an existing one;
		/// writing clears IsDirty and closes the save popup.
		/// </summary>
		private void OpenSaveSessionPopup()
		{
			if (currentSession == null || saveSessionPopup != null)
			{
				return;
			}

			saveSessionPopup = UIPopupManager.Instance.Request("SaveSession", true) as PopupSaveSession;

			if (saveSessionPopup == null)
			{
				return;
			}

			SetSaveSessionPopupLocalizedContent();

			if (!string.IsNullOrEmpty(CurrentSession.Name))
			{
				saveSessionPopup.fileName = currentSession.Name;
			}

			if (!string.IsNullOrEmpty(CurrentShooter.Name))
			{
				saveSessionPopup.shooterName = CurrentShooter.Name;
			}

			saveSessionPopup.window.onRightButtonClick.AddListener
			(
				() =>
				{
					if (Path.GetExtension(CurrentSession.Path).ToLower().Contains(".xml"))
					{
						ShotFile.Delete(CurrentSession.Path);
					}

					CurrentSession.Path = saveSessionPopup.GetSavePath();

					// Update session meta data
					CurrentShooter.Name = saveSessionPopup.shooterName;
					CurrentSession.Name = saveSessionPopup.fileName;
					CurrentSession.MetaDataUpdated();

					if (ShotFile.DoesShotFileExist(currentSession.Path))
					{
						// File already exists with given name - open confirmation alert popup
						if (fileExistsPopup != null)
						{
							// A replace prompt already open is closed before a new one is
							// requested.
							UIPopupManager.Instance.Close(fileExistsPopup);
						}

						fileExistsPopup = UIPopupManager.Instance.Request("Alert", true) as UIPopupAlert;

						if (fileExistsPopup == null)
						{
							return;
						}

						SetFileExistsPopupLocalizedContent();

						// On Replace, the existing file is deleted before writing, and the save
						// popup closes only after the write.
						fileExistsPopup.window.onRightButtonClick.AddListener(() =>
						{
							ShotFile.Delete(currentSession.Path);
							ShotFile.WriteShotFile(currentSession);
							currentSession.IsDirty = false;
							UIPopupManager.Instance.Close(saveSessionPopup);
						});

						fileExistsPopup.window.onClose.AddListener(
							() =>
							{
								fileExistsPopup = null;
							}
						);

						UIPopupManager.Instance.Open(fileExistsPopup, false, UIPopupWindow.Animation.Undefined);
					}
					else
					{
						ShotFile.WriteShotFile(currentSession);
						currentSession.IsDirty = false;
						UIPopupManager.Instance.Close(saveSessionPopup);
					}
				}
			);

			saveSessionPopup.window.onClose.AddListener
			(
				() =>
				{
					saveSessionPopup = null;
				}
			);

			UIPopupManager.Instance.Open(saveSessionPopup, false, UIPopupWindow.Animation.Undefined);
		}

		private void SetSaveSessionPopupLocalizedContent()
		{
			if (saveSessionPopup == null)
			{
				return;
			}

			saveSessionPopup.window.headerLabel = ScriptLocalization.ScriptAccess.SAVE_SESSION;
			saveSessionPopup.window.leftButtonLabel = ScriptLocalization.ScriptAccess.CANCEL;
			saveSessionPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.SAVE;
		}

		private void SetFileExistsPopupLocalizedContent()
		{
			if (fileExistsPopup == null)
			{
				return;
			}

			fileExistsPopup.message = ScriptLocalization.ScriptAccess.FILE_WITH_NAME_ALREADY_EXISTS;
			fileExistsPopup.window.headerLabel = ScriptLocalization.ScriptAccess.SAVE_FILE;
			fileExistsPopup.window.leftButtonLabel = ScriptLocalization.ScriptAccess.CANCEL;
			fileExistsPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.REPLACE;
		}

		private void OpenPrintSessionPopup()
		{
			if (printSessionPopup != null)
			{
				return;
			}

			printSessionPopup = UIPopupManager.Instance.Request("PrintSession", true) as PopupPrintSession;

			if (printSessionPopup == null)
			{
				return;
			}

			// The default file name is "shooter - session" when both have names, otherwise
			// whichever name exists, otherwise empty.
			bool currentSessionHasName = currentSession != null && !string.IsNullOrEmpty(currentSession.Name);
			bool shooterHasName = CurrentShooter != null && !string.IsNullOrEmpty(CurrentShooter.Name);
			string autoName = string.Empty;

			if (currentSessionHasName && shooterHasName)
			{
				autoName = CurrentShooter.Name + " - " + currentSession.Name;
			}
			else if (currentSessionHasName)
			{
				autoName = currentSession.Name;
			}
			else if (shooterHasName)
			{
				autoName = CurrentShooter.Name;
			}

			printSessionPopup.SessionViewer = this;
			printSessionPopup.Filename = autoName;

			SetPrintSessionPopupLocalizedContent();

			printSessionPopup.window.onClose.AddListener
			(
				() =>
				{
					printSessionPopup = null;
				}
			);

			printSessionPopup.window.onRightButtonClick.AddListener
			(
				() =>
				{
					// PrintDirectory is joined by plain concatenation, so it must already end with
					// a path separator.
					string fileName = MonoBehaviourSingleton<PrintManager>.Instance.PrintDirectory + printSessionPopup.Filename + ".pdf";

					if (File.Exists(fileName))
					{
						if (fileExistsPopup != null)
						{
							UIPopupManager.Instance.Close(fileExistsPopup);
						}

						fileExistsPopup = UIPopupManager.Instance.Request("Alert", true) as UIPopupAlert;

						if (fileExistsPopup == null)
						{
							return;
						}

						SetFileExistsPopupLocalizedContent();

						// Confirming the replace prompt prints with the same options as the direct
						// path, then closes the print popup.
						fileExistsPopup.window.onRightButtonClick.AddListener(() =>
						{
							MonoBehaviourSingleton<PrintManager>.Instance.PrintSession(this, printSessionPopup.Filename, printSessionPopup.SessionOverview, printSessionPopup.SessionDetails, printSessionPopup.SessionComments, printSessionPopup.ShotDetails);
							UIPopupManager.Instance.Close(printSessionPopup);
						});

						fileExistsPopup.window.onClose.AddListener(
							() =>
							{
								fileExistsPopup = null;
							}
						);

						UIPopupManager.Instance.Open(fileExistsPopup, false, UIPopupWindow.Animation.Undefined);
					}
					else
					{
						MonoBehaviourSingleton<PrintManager>.Instance.PrintSession(this, printSessionPopup.Filename, printSessionPopup.SessionOverview, printSessionPopup.SessionDetails, printSessionPopup.SessionComments, printSessionPopup.ShotDetails);
						UIPopupManager.Instance.Close(printSessionPopup);
					}
				}
			);

			UIPopupManager.Instance.Open(printSessionPopup, false, UIPopupWindow.Animation.Undefined);
		}

		private void SetPrintSessionPopupLocalizedContent()
		{
			if (printSessionPopup == null)
			{
				return;
			}

			printSessionPopup.window.headerLabel = ScriptLocalization.ScriptAccess.PRINT_SESSION;
			printSessionPopup.window.leftButtonLabel = ScriptLocalization.ScriptAccess.CANCEL;
			printSessionPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.PRINT;
		}

		/// <summary>
		/// Communication, restart and software zero controls show only in Connected mode; software
		/// zero is also hidden in field mode. They can be clicked only when the current session's
		/// device has a connection. Save, print and skill controls are always shown and need a
		/// session. Body position shows only in Connected mode.
		/// </summary>
		private void Refresh()
		{
			for (int i = 0; i < deviceCommunicationToggles.Length; i++)
			{
				Toggle deviceCommunicationToggle = deviceCommunicationToggles[i];

				if (deviceCommunicationToggle == null)
				{
					continue;
				}

				deviceCommunicationToggle.gameObject.SetActive(TrainingSessionManager.Instance.SessionMode == TrainingSessionManager.TrainingSessionMode.Connected);

				// Stopping the lock coroutine here is why DeviceCommunicationModeChanged refreshes
				// before starting it.
				CoroutineManager.Instance.StopCoroutine(ref disableCommunicationToggleCoroutine);

				deviceCommunicationToggle.interactable =
					currentSession != null
					&& CurrentDevice != null
					&& CurrentDevice.ConnectionStatus != Device.Connection.NoConnection;
			}

			for (int i = 0; i < restartSessionButtons.Length; i++)
			{
				Button restartSessionButton = restartSessionButtons[i];

				if (restartSessionButton == null)
				{
					continue;
				}

				restartSessionButton.gameObject.SetActive(TrainingSessionManager.Instance.SessionMode == TrainingSessionManager.TrainingSessionMode.Connected);

				restartSessionButton.interactable =
					currentSession != null
					&& CurrentDevice != null
					&& CurrentDevice.ConnectionStatus != Device.Connection.NoConnection;
			}

			for (int i = 0; i < softwareZeroToggles.Length; i++)
			{
				Toggle softwareZero = softwareZeroToggles[i];

				if (softwareZero == null)
				{
					continue;
				}

				softwareZero.gameObject.SetActive(TrainingSessionManager.Instance.SessionMode == TrainingSessionManager.TrainingSessionMode.Connected && !TrainingSessionManager.Instance.IsInFieldMode);

				softwareZero.interactable =
					currentSession != null
					&& CurrentDevice != null
					&& CurrentDevice.ConnectionStatus != Device.Connection.NoConnection;
			}

			for (int i = 0; i < saveSessionButtons.Length; i++)
			{
				Button button = saveSessionButtons[i];

				if (button == null)
				{
					continue;
				}

				button.gameObject.SetActive(true);
				button.interactable =
					currentSession != null;
			}

			for (int i = 0; i < printSessionButtons.Length; i++)
			{
				Button button = printSessionButtons[i];

				if (button == null)
				{
					continue;
				}

				button.gameObject.SetActive(true);
				button.interactable =
					currentSession != null;
			}

			for (int i = 0; i < skillDropdowns.Length; i++)
			{
				UIDropdown skillLevel = skillDropdowns[i];

				if (skillLevel == null)
				{
					continue;
				}

				skillLevel.gameObject.SetActive(true);
				skillLevel.interactable =
					currentSession != null;
			}

			for (int i = 0; i < bodyPositionDropdowns.Length; i++)
			{
				UIDropdown bodyPosition = bodyPositionDropdowns[i];

				if (bodyPosition == null)
				{
					continue;
				}

				bodyPosition.gameObject.SetActive(TrainingSessionManager.Instance.SessionMode == TrainingSessionManager.TrainingSessionMode.Connected);
				bodyPosition.interactable =
					currentSession != null;
			}

			// Session Count
			int sessionCount = sessionDropdownItems.Count;

			if (sessionCountText != null)
			{
				sessionCountText.text = sessionCount.ToString();
			}

			if (waitingForSessionsNotification != null)
			{
				waitingForSessionsNotification.SetActive(sessionCount == 0);
			}

			if (selectSessionNotification != null)
			{
				selectSessionNotification.SetActive(sessionCount > 0 && currentSession == null);
			}

			// Check Notification State
			bool isConnectedToDevice = currentSession == null || currentSession.ConnectedToDevice;
			bool isInSoftwareZero = currentSession != null && CurrentShooter != null && CurrentShooter.IsInSoftwareZero;
			bool isNetworkConnected = TrainingSessionManager.Instance.SessionMode != TrainingSessionManager.TrainingSessionMode.Networked || currentSession == null || currentSession.IsNetworkConnected;
			bool showNotifications = TrainingSessionManager.Instance.SessionMode != TrainingSessionManager.TrainingSessionMode.Unconnected && (!isConnectedToDevice || isInSoftwareZero || !isNetworkConnected);

			if (notificationContainer != null)
			{
				notificationContainer.SetActive(showNotifications);
			}

			// Individual Notifications
			if (!showNotifications)
			{
				// While the container is hidden, the individual notices keep their last state.
				return;
			}

			if (communicationPausedNotification != null)
			{
				communicationPausedNotification.SetActive(!isConnectedToDevice);
			}

			if (softwareZeroNotification != null)
			{
				softwareZeroNotification.SetActive(isInSoftwareZero);
			}

			if (noNetworkConnectionNotification != null)
			{
				noNetworkConnectionNotification.SetActive(!isNetworkConnected);
			}
		}

		/// <summary>
		/// Reapplies localised text to whichever popups are open; each setter skips a null popup.
		/// </summary>
		private void UpdateLocalization()
		{
			SetRestartSessionPopupLocalizedContent();
			SetSoftwareZeroPopupLocalizedContent();
			SetSaveSessionPopupLocalizedContent();
			SetFileExistsPopupLocalizedContent();
			SetPrintSessionPopupLocalizedContent();
		}

		#endregion

		#region Coroutines

		/// <summary>
		/// The duration is read once. Each frame adds deltaTime / duration, so a 2-second shot at
		/// 60 fps moves about 0.0083 per frame and ends after about 120 frames. A zero duration
		/// gives infinity, which clamps to 1 on the first step.
		/// </summary>
		private System.Collections.IEnumerator PlayShot()
		{
			float shotDuration = activeShot.GetShotDuration(true);

			while (isPlayingShot && shotPlaybackPosition >= 0f && shotPlaybackPosition <= 1f)
			{
				SetShotPlaybackPosition(shotPlaybackPosition + (UnityEngine.Time.deltaTime / shotDuration));
				yield return null;
			}
		}

		/// <summary>
		/// The expanded controls are shown and a frame is allowed to pass, so layout measures the
		/// dropdown at its expanded width before the choice is made. For example, a width of 380 is
		/// under 400, so the condensed controls are shown.
		/// </summary>
		private System.Collections.IEnumerator RectTransformChanged()
		{
			yield return Yielders.EndOfFrame;

			expandedControlsContainer.SetActive(true);
			condensedControlsContainer.SetActive(false);

			yield return Yielders.EndOfFrame;

			bool small = SessionDropdownRectTransform.rect.width < sessionDropdownMinSize;

			expandedControlsContainer.SetActive(!small);
			condensedControlsContainer.SetActive(small);
		}

		#endregion Coroutines
	}
}
