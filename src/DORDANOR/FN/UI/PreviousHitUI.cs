/*
 * Pooled button for one earlier shot. Initialize binds the shot and a click action and sets a
 * localized tooltip. Clear, which also runs when the pool deactivates the object, drops them so a
 * reused instance carries nothing over.
 */
using System;
using Assets.Source.GameObjects;
using DORDANOR.UI;
using DORDANOR.Utilities.ObjectPooling;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.FN.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class PreviousHitUI : MonoBehaviour, IObjectPoolObject
	{
		[SerializeField] private Button button;
		[SerializeField] private UITooltip tooltip;

		private Shot shot;
		private RectTransform rectTransform;

		public RectTransform RectTransform
		{
			get
			{
				if (rectTransform == null) { rectTransform = GetComponent<RectTransform>(); }
				return rectTransform;
			}
		}

		private void Awake()
		{
			LocalizationManager.OnLocalizeEvent += UpdateLocalization;
		}

		private void OnDestroy()
		{
			LocalizationManager.OnLocalizeEvent -= UpdateLocalization;
		}

		public void Clear()
		{
			shot = null;
			
			if (tooltip != null) { tooltip.Text = string.Empty; }
			if (button != null) { button.onClick.RemoveAllListeners(); }
		}

		public void Initialize(Shot associatedShot, Action clickAction)
		{
			// Clearing first keeps click listeners from piling up when a pooled instance is
			// initialized again.
			Clear();

			shot = associatedShot;
			if (button != null && clickAction != null)
			{
				button.onClick.AddListener(() => { clickAction.Invoke(); });
			}
			// Shot numbers are shown one-based, so number 0 reads as the SHOT text followed by 1.
			// associatedShot must be non-null whenever a tooltip is assigned.
			if (tooltip != null) { tooltip.Text = ScriptLocalization.ScriptAccess.SHOT + " " + (shot.number + 1); }
		}

		public void OnActivateFromPool() { }
		public void OnDeactivateFromPool()
		{
			Clear();
		}

		private void UpdateLocalization()
		{
			// Rebuilds the tooltip in the new language only while a shot is bound.
			if (shot != null && tooltip != null) { tooltip.Text = ScriptLocalization.ScriptAccess.SHOT + " " + (shot.number + 1); }
		}
	}
}
