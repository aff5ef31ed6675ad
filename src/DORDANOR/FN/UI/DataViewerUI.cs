/*
 * Drives a side panel of data views (session, all shots, active shot, device) from sets of
 * toggles, and fits the panel and control bars to the session viewer's shape. Every non-null
 * toggle's onValueChanged calls the private SetView, so changing a toggle's isOn is what opens or
 * closes panels, whether the user or this code changes it. Turning one view on switches the
 * previous view's toggles off, and that closes its panel in turn. Refresh disables toggles whose
 * data is missing. A coroutine, run on open and on size changes, picks the control bar and panel
 * width after layout.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Source.GameObjects;
using Assets.Source.GameObjects.Hardware;
using DORDANOR.Utilities;
using DORDANOR.Utilities.Coroutines;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.FN.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class DataViewerUI : SessionViewerComponent
	{
		public enum View
		{
			None,
			Session,
			AllShots,
			ActiveShot,
			Device
		}

		[SerializeField][Space(15)] private RectTransform panelContainer;
		/// <summary>
		/// Panel width in the non-maximized layout, applied as sizeDelta.x while both horizontal
		/// anchors sit at 0.
		/// </summary>
		[SerializeField] private float preferredPanelWidth = 360f;
		/// <summary>
		/// Session viewer width at or below which the panel is forced to fill its container; for
		/// example, a 400-wide viewer against 460 maximizes.
		/// </summary>
		[SerializeField] private float autoMaximizeWidth = 460f;
		[SerializeField] private GameObject leftControlsContainer;
		[SerializeField] private GameObject topControlsContainer;

		/// <summary>
		/// Entries are matched by view. SetView(View), SetViewToggleState and SetViewPanelState
		/// stop at the first matching entry, so a duplicate entry for the same view is only touched
		/// by initialization, the None reset and Refresh.
		/// </summary>
		[SerializeField] private List<DataViewUI> dataViews;
		[System.Serializable]
		public class DataViewUI
		{
			public View view;
			public Toggle[] toggles;
			public DataViewerPanelUI panel;
		}

		/// <summary>
		/// View last turned on through the private SetView. It changes only when a view is made
		/// visible, so closing panels leaves it set.
		/// </summary>
		private View currentView;
		private RectTransform rectTransform;
		private IEnumerator updatelayoutCoroutine;

		public RectTransform RectTransform
		{
			get
			{
				if (rectTransform == null) { rectTransform = GetComponent<RectTransform>(); }
				return rectTransform;
			}
		}
		public float PreferredPanelWidth { get { return preferredPanelWidth; } }
		public float AutoMaximizeWidth { get { return autoMaximizeWidth; } }
		/// <summary>
		/// Raised by SetPanelSize with the panel container's width after the new anchors and size
		/// are applied.
		/// </summary>
		public event System.Action<float> OnPanelSizeChanged = null;

		protected override void OnInitialized()
		{
			for (var i = 0; i < dataViews.Count; i++)
			{
				var dataView = dataViews[i];
				if (dataView == null) { continue; }

				// Setup panel ties
				if (dataView.panel != null) { dataView.panel.DataViewer = this; }

				// Setup toggles
				for (var j = 0; j < dataView.toggles.Length; j++)
				{
					var toggle = dataView.toggles[j];
					if (toggle == null) { continue; }

					// The lambda captures this iteration's dataView, so each toggle reports its
					// own entry's view, with the toggle's new state as visibility.
					toggle.onValueChanged.AddListener((value) => SetView(dataView.view, value));
				}
			}

			// Reset to None and then close the panel
			Reset();
			Open(false);
		}

		protected override void OnReset()
		{
			// Clears the toggles first; Refresh then locks out views whose session or device is
			// missing.
			SetView(View.None);
			Refresh();
		}

		protected override void OnOpened(bool calledFromOnEnable)
		{
			// Relayout needs a session viewer, because the coroutine reads its rect.
			if (sessionViewer != null) { CoroutineManager.Instance.StartCoroutine(ref updatelayoutCoroutine, UpdateLayoutCoroutine()); }
		}

		protected override void OnRectTransformChanged(bool calledFromOpen, bool calledFromOnEnable)
		{
			// Skipped when calledFromOpen is true, since OnOpened starts the same coroutine.
			if (!calledFromOpen && sessionViewer != null) { CoroutineManager.Instance.StartCoroutine(ref updatelayoutCoroutine, UpdateLayoutCoroutine()); }
		}

		protected override void OnAddListeners()
		{
			sessionViewer.OnSessionViewerReset += Reset;
			sessionViewer.OnSessionInitialized += OnSessionInitialized;
			sessionViewer.OnSoftwareZeroModeChanged += OnSoftwareZeroModeChanged;
		}

		protected override void OnRemoveListeners()
		{
			sessionViewer.OnSessionViewerReset -= Reset;
			sessionViewer.OnSessionInitialized -= OnSessionInitialized;
			sessionViewer.OnSoftwareZeroModeChanged -= OnSoftwareZeroModeChanged;
		}

		protected override void OnSessionInitialized(Session session)
		{
			base.OnSessionInitialized(session);
			Refresh();
		}

		protected override void OnSoftwareZeroModeChanged(bool isInSoftwareZero)
		{
			base.OnSoftwareZeroModeChanged(isInSoftwareZero);
			// Entering software zero mode closes all data views.
			if (isInSoftwareZero) { SetView(View.None); }
		}

		/// <summary>
		/// Public entry point. It only changes toggle states and leaves panels to the toggle
		/// listeners, except when a toggle is already off and its panel must be closed directly.
		/// </summary>
		public void SetView(View view)
		{
			// 'None' is not a view, so we need to handle it explicitly.
			if (view == View.None)
			{
				for (var i = 0; i < dataViews.Count; i++)
				{
					var dataView = dataViews[i];
					if (dataView == null) { continue; }

					for (var j = 0; j < dataView.toggles.Length; j++)
					{
						var toggle = dataView.toggles[j];
						if (toggle == null) { continue; }

						// Turning a toggle off fires its listener, which closes the panel. A
						// toggle that is already off fires nothing, so its panel is closed here
						// instead.
						if (toggle.isOn) { toggle.isOn = false; }
						else { SetView(dataView.view, false); }
					}
				}

				return;
			}

			for (var i = 0; i < dataViews.Count; i++)
			{
				var dataView = dataViews[i];
				if (dataView == null || dataView.view != view) { continue; }

				for (var j = 0; j < dataView.toggles.Length; j++)
				{
					var toggle = dataView.toggles[j];
					if (toggle == null) { continue; }
					// The listener fires only if the value changes, so a view that is already on
					// is left untouched.
					toggle.isOn = true;
				}

				return;
			}
		}

		/// <summary>
		/// Fills the container when maximize is requested or when the session viewer is at most
		/// autoMaximizeWidth wide. Otherwise it docks a full-height strip of preferredPanelWidth
		/// against the parent's left side.
		/// </summary>
		public void SetPanelSize(bool maximize)
		{
			if (panelContainer == null) { return; }

			// Calculate panel size
			if (sessionViewer != null)
			{
				if (sessionViewer.RectTransform.rect.width <= autoMaximizeWidth) { maximize = true; }
			}

			if (maximize)
			{
				// Anchors at the parent's corners with a zero sizeDelta make the rect match the
				// parent exactly.
				panelContainer.anchorMin = new Vector2(0f, 0f);
				panelContainer.anchorMax = new Vector2(1f, 1f);

				panelContainer.anchoredPosition = Vector2.zero;
				panelContainer.sizeDelta = new Vector2(0f, 0f);
			}
			else
			{
				panelContainer.anchorMin = new Vector2(0f, 0f);
				panelContainer.anchorMax = new Vector2(0f, 1f);

				panelContainer.anchoredPosition = Vector2.zero;
				// With both x anchors at 0, sizeDelta.x is the absolute width, for example 360; a
				// sizeDelta.y of 0 keeps the full height.
				panelContainer.sizeDelta = new Vector2(preferredPanelWidth, 0f);
			}

			if (OnPanelSizeChanged != null) { OnPanelSizeChanged(panelContainer.rect.width); }
		}

		/// <summary>
		/// Sets toggle availability from the data: each view needs a session, and Device also needs
		/// a current device. Unavailable toggles are switched off, which closes their panels
		/// through the listeners, and made non-interactable; available toggles keep their on state.
		/// </summary>
		private void Refresh()
		{
			var hasSession = sessionViewer != null && sessionViewer.CurrentSession != null;
			for (var i = 0; i < dataViews.Count; i++)
			{
				var dataView = dataViews[i];
				if (dataView == null || dataView.view == View.None) { continue; }

				if (dataView.view == View.Device)
				{
					var hasDevice = hasSession && sessionViewer.CurrentDevice != null;
					for (var j = 0; j < dataView.toggles.Length; j++)
					{
						var toggle = dataView.toggles[j];
						if (toggle == null) { continue; }

						toggle.isOn = hasDevice ? toggle.isOn : false;
						toggle.interactable = hasDevice;
					}
				}
				else
				{
					for (var j = 0; j < dataView.toggles.Length; j++)
					{
						var toggle = dataView.toggles[j];
						if (toggle == null) { continue; }

						toggle.isOn = hasSession ? toggle.isOn : false;
						toggle.interactable = hasSession;
					}
				}
			}
		}

		/// <summary>
		/// Target of the toggle listeners. When it turns a view on, it records that view as current
		/// and switches the prior view's toggles off. That re-enters this method with visibility
		/// false, which only closes the prior panel, so the recursion stops there. Finally the
		/// requested view's panel opens or closes.
		/// </summary>
		private void SetView(View view, bool visibility = true)
		{
			// Handle view toggle and visibility
			if (visibility)
			{
				var priorView = currentView;
				currentView = view;
				if (view != priorView) { SetViewToggleState(priorView, false); }
			}

			// Handle panel toggle
			SetViewPanelState(view, visibility);
		}

		private void SetViewToggleState(View view, bool toggleState)
		{
			for (var i = 0; i < dataViews.Count; i++)
			{
				var dataView = dataViews[i];
				if (dataView == null || dataView.view != view) { continue; }

				for (var j = 0; j < dataView.toggles.Length; j++)
				{
					var toggle = dataView.toggles[j];
					if (toggle == null) { continue; }

					toggle.isOn = toggleState;
				}

				return;
			}
		}

		/// <summary>
		/// A matching entry with no panel ends the search, just as the first panel found does.
		/// </summary>
		private void SetViewPanelState(View view, bool panelState)
		{
			for (var i = 0; i < dataViews.Count; i++)
			{
				var dataView = dataViews[i];
				if (dataView == null || dataView.view != view) { continue; }
				if (dataView.panel == null) { break; }

				if (panelState) { dataView.panel.Open(); }
				else { dataView.panel.Close(); }
				return;
			}
		}

		private IEnumerator UpdateLayoutCoroutine()
		{
			// Waits until end of frame so the session viewer's rect reflects this frame's layout
			// before its size is read.
			yield return Yielders.EndOfFrame;

			var width = sessionViewer.RectTransform.rect.width;
			var height = sessionViewer.RectTransform.rect.height;
			// Landscape or square shows the left controls and portrait shows the top ones, for
			// example 800x600 left and 600x800 top. The panel is then maximized only when the
			// width is at most autoMaximizeWidth, and otherwise set back to the preferred width.
			leftControlsContainer.SetActive(width >= height);
			topControlsContainer.SetActive(height > width);

			// NOTE: Update this solely on layout change, since that should be the only time this can change safely
			SetPanelSize(width <= autoMaximizeWidth);
		}
	}
}
