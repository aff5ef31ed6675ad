/*
 * Shows one pooled tooltip panel next to a pointer. The text is clamped to a maximum width, and
 * the panel can wait before appearing, fade in and out, and hide itself after a set time. All of
 * these settings come from the UITooltipManager singleton. Show stores the pointer event and its
 * owning tooltip, sets the text, and then either activates at once or schedules activation through
 * CoroutineManager, keeping the timer in activeCoroutine and the alpha tween in fadeCoroutine.
 * Hide fades alpha to zero and then calls Close, which stops both coroutines, removes this entry
 * from the tooltip's and the manager's active collections, resets all state and hands the object
 * to the manager's pool. While following the pointer, LateUpdate calls Position every frame, and
 * Position flips the placement when the panel crosses a canvas edge.
 */
using DORDANOR.Utilities.Coroutines;
using DORDANOR.Utilities.Singletons;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DORDANOR.UI
{
	/// <summary>
	/// The required components let the lazy GetComponent properties below always find a CanvasGroup
	/// and a RectTransform on this object.
	/// </summary>
	[RequireComponent(typeof(CanvasGroup))]
	[RequireComponent(typeof(RectTransform))]
	[AddComponentMenu("DORDANOR/UI/UI Tooltip Entry")]
	public class UITooltipEntry : MonoBehaviour
	{
		#region Variables

		/// <summary>
		/// Optional; every member checks it for null, and without it Awake leaves the alpha and
		/// alignment untouched.
		/// </summary>
		[SerializeField]
		private Text tooltipText = null;

		private RectTransform rectTransform;
		private CanvasGroup canvasGroup;
		private RectTransform textRectTransform;
		private LayoutElement textLayoutElement;

		/// <summary>
		/// Handle of the running alpha tween, passed by ref to CoroutineManager so a later start or
		/// stop works on the same field.
		/// </summary>
		private IEnumerator fadeCoroutine;
		/// <summary>
		/// Handle of the activation-delay or active-duration timer, kept apart from the fade so
		/// either can be stopped alone.
		/// </summary>
		private IEnumerator activeCoroutine;

		/// <summary>
		/// Which canvas edges the last Position check found crossed; Position sets them and Close
		/// clears them.
		/// </summary>
		private bool isOffTop;
		private bool isOffBottom;
		private bool isOffRight;
		private bool isOffLeft;

		/// <summary>
		/// When true, LateUpdate repositions every frame; when false, Position runs only once, at
		/// activation.
		/// </summary>
		private bool shouldMove = false;
		/// <summary>
		/// True for mouse input, false for touch; chooses between the manager's MouseEventSettings
		/// and TouchEventSettings.
		/// </summary>
		private bool fromMouseEvent = true;
		private PointerEventData pointerEventData = null;
		private UITooltip tooltip = null;

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets the displayed text.
		/// </summary>
		public string Text
		{
			get
			{
				if (tooltipText != null)
					return tooltipText.text;

				// With no Text component the tooltip reports empty text, and setting it does
				// nothing.
				return string.Empty;
			}
			set
			{
				if (tooltipText != null)
				{
					// The <br> markers become real line breaks before the width is measured, so
					// each line is measured separately.
					tooltipText.text = value.Replace("<br>", "\n");

					if (UITooltipManager.Instance.ForceUppercase)
						tooltipText.text = tooltipText.text.ToUpper();

					// Resets the layout width to the maximum before measuring, so an earlier
					// narrower width does not carry over.
					TextLayoutElement.preferredWidth = UITooltipManager.Instance.MaximumTextWidth;

					// Adds two units to the measured width and clamps the result to the maximum.
					// With a maximum of 300, text measuring 120 gives 122, and text measuring 500
					// gives 300, so it wraps inside 300.
					float width = tooltipText.preferredWidth + 2f;

					if (width > UITooltipManager.Instance.MaximumTextWidth)
						width = UITooltipManager.Instance.MaximumTextWidth;

					TextLayoutElement.preferredWidth = width;
				}
			}
		}

		/// <summary>
		/// Lazy getters cache their component on first use, so they work even if Show runs before
		/// Awake.
		/// </summary>
		private RectTransform RectTransform
		{
			get
			{
				if (rectTransform == null)
					rectTransform = GetComponent<RectTransform>();

				return rectTransform;
			}
		}

		private CanvasGroup CanvasGroup
		{
			get
			{
				if (canvasGroup == null)
					canvasGroup = GetComponent<CanvasGroup>();

				return canvasGroup;
			}
		}

		private RectTransform TextRectTransform
		{
			get
			{
				if (textRectTransform == null && tooltipText != null)
					textRectTransform = tooltipText.GetComponent<RectTransform>();

				return textRectTransform;
			}
		}

		private LayoutElement TextLayoutElement
		{
			get
			{
				// Adds a LayoutElement when the text has none. A preferredWidth of -1 means unset
				// in Unity layout and flexibleWidth 0 stops stretching, so only the width chosen
				// by the Text setter counts.
				if (textLayoutElement == null && tooltipText != null)
				{
					textLayoutElement = tooltipText.GetComponent<LayoutElement>();

					if (textLayoutElement == null)
						textLayoutElement = tooltipText.gameObject.AddComponent<LayoutElement>();

					textLayoutElement.preferredWidth = -1;
					textLayoutElement.flexibleWidth = 0;
				}

				return textLayoutElement;
			}
		}

		#endregion
		#region Unity Functions

		/// <summary>
		/// Called when this object is first loaded.
		/// </summary>
		private void Awake()
		{
			// Zero anchors make the edge checks in Position treat anchoredPosition as a distance
			// from the parent's lower-left corner.
			RectTransform.anchorMin = Vector2.zero;
			RectTransform.anchorMax = Vector2.zero;

			if (tooltipText == null)
				return;

			tooltipText.alignment = TextAnchor.MiddleCenter;
			// Starts invisible; Hide relies on an alpha of zero to mean the tooltip never
			// appeared.
			CanvasGroup.alpha = 0f;
		}

		/// <summary>
		/// Called after all Update functions have been called.
		/// </summary>
		private void LateUpdate()
		{
			// Runs after Update, so each frame uses that frame's final pointer position.
			if (!shouldMove)
				return;

			Position();
		}

		#endregion
		#region Tooltip Display

		/// <summary>
		/// Shows the tooltip.
		/// </summary>
		/// <param name="text">Displayed text.</param>
		/// <param name="pointerEventData">Pointer event information.</param>
		/// <param name="tooltip">Associated tooltip object.</param>
		public void Show(string text, PointerEventData pointerEventData, UITooltip tooltip)
		{
			// A missing pointer event cannot be positioned, so the entry is released instead.
			if (pointerEventData == null)
			{
				Close();
				return;
			}

			this.pointerEventData = pointerEventData;
			// Unity gives mouse pointers negative ids and touches ids of zero or more.
			this.fromMouseEvent = pointerEventData.pointerId < 0;
			this.tooltip = tooltip;

			// The text is set first, so the width is already fixed when Position measures the
			// rect.
			Text = text;

			float activationDelay = fromMouseEvent
				? UITooltipManager.Instance.MouseEventSettings.ActivationDelay
				: UITooltipManager.Instance.TouchEventSettings.ActivationDelay;
			float fadeDuration = UITooltipManager.Instance.FadeDuration;
			float activeDuration = UITooltipManager.Instance.ActiveDuration;

			// && binds tighter than ||, so the mouse or the touch FollowPointer flag is used to
			// match the input kind.
			shouldMove = fromMouseEvent && UITooltipManager.Instance.MouseEventSettings.FollowPointer ||
				!fromMouseEvent && UITooltipManager.Instance.TouchEventSettings.FollowPointer;

			// Chooses one of four schedules from the delay, fade and active-duration settings. For
			// example, with a delay of 0.5, a fade of 0.2 and an active time of 3, the first
			// delegate activates and fades in after the delay, and the second runs Hide(false)
			// when the coroutine ends.
			if (activationDelay > 0f)
			{
				if (fadeDuration > 0f)
				{
					if (activeDuration > 0f)
					{
						CoroutineManager.Instance.StartCoroutine(ref activeCoroutine,
							CoroutineManager.Instance.DelayDuration(activationDelay, activeDuration,
							delegate
							{
								// For either input kind, clearing eligibleForClick on the stored
								// event stops the press that opened the tooltip from also counting
								// as a click.
								if (UITooltipManager.Instance.DisableClickOnTouchActivation)
									this.pointerEventData.eligibleForClick = false;

								gameObject.SetActive(true);

								if (!shouldMove)
									Position();

								Fade(fadeDuration, 1f, null);
							},
							delegate
							{
								// Hide(false) keeps shouldMove, so a tooltip that follows the
								// pointer keeps following it while it fades out.
								Hide(false);
							}));
					}
					else
					{
						CoroutineManager.Instance.StartCoroutine(ref activeCoroutine,
							CoroutineManager.Instance.Delay(activationDelay,
							delegate
							{
								if (UITooltipManager.Instance.DisableClickOnTouchActivation)
									this.pointerEventData.eligibleForClick = false;

								gameObject.SetActive(true);

								if (!shouldMove)
									Position();

								Fade(fadeDuration, 1f, null);
							}));
					}
				}
				else
				{
					if (activeDuration > 0f)
					{
						CoroutineManager.Instance.StartCoroutine(ref activeCoroutine,
							CoroutineManager.Instance.DelayDuration(activationDelay, activeDuration,
							delegate
							{
								if (UITooltipManager.Instance.DisableClickOnTouchActivation)
									this.pointerEventData.eligibleForClick = false;

								gameObject.SetActive(true);

								if (!shouldMove)
									Position();

								CanvasGroup.alpha = 1f;
							},
							delegate
							{
								Hide(false);
							}));
					}
					else
					{
						// Starting the delay timer replaces any earlier timer. Any fade still
						// running is stopped once the delay ends, so a stale fade cannot
						// overwrite the alpha.
						CoroutineManager.Instance.StartCoroutine(ref activeCoroutine,
							CoroutineManager.Instance.Delay(activationDelay,
							delegate
							{
								CoroutineManager.Instance.StopCoroutine(ref fadeCoroutine);

								if (UITooltipManager.Instance.DisableClickOnTouchActivation)
									this.pointerEventData.eligibleForClick = false;

								gameObject.SetActive(true);

								if (!shouldMove)
									Position();

								CanvasGroup.alpha = 1f;
							}));
					}
				}

				return;
			}

			// No activation delay, so the tooltip becomes visible in this call unless an
			// active-duration timer is scheduled.
			if (fadeDuration > 0f)
			{
				if (activeDuration > 0f)
				{
					CoroutineManager.Instance.StartCoroutine(ref activeCoroutine,
						CoroutineManager.Instance.Duration(activeDuration,
						delegate
						{
							if (UITooltipManager.Instance.DisableClickOnTouchActivation)
								this.pointerEventData.eligibleForClick = false;

							gameObject.SetActive(true);

							if (!shouldMove)
								Position();

							Fade(fadeDuration, 1f, null);
						},
						delegate
						{
							Hide(false);
						}));
				}
				else
				{
					// Stops a timer left over from an earlier Show so it cannot hide or reactivate
					// this new display.
					CoroutineManager.Instance.StopCoroutine(ref activeCoroutine);

					if (UITooltipManager.Instance.DisableClickOnTouchActivation)
						this.pointerEventData.eligibleForClick = false;

					gameObject.SetActive(true);

					if (!shouldMove)
						Position();

					Fade(fadeDuration, 1f, null);
				}
			}
			else
			{
				if (activeDuration > 0f)
				{
					CoroutineManager.Instance.StartCoroutine(ref activeCoroutine,
						CoroutineManager.Instance.Duration(activeDuration,
						delegate
						{
							if (UITooltipManager.Instance.DisableClickOnTouchActivation)
								this.pointerEventData.eligibleForClick = false;

							gameObject.SetActive(true);

							if (!shouldMove)
								Position();

							CanvasGroup.alpha = 1f;
						},
						delegate
						{
							Hide(false);
						}));
				}
				else
				{
					// With no timers at all, both coroutines are stopped and the alpha is set at
					// once, so no fade from an earlier call can change it later.
					CoroutineManager.Instance.StopCoroutine(ref activeCoroutine);
					CoroutineManager.Instance.StopCoroutine(ref fadeCoroutine);

					if (UITooltipManager.Instance.DisableClickOnTouchActivation)
						this.pointerEventData.eligibleForClick = false;

					gameObject.SetActive(true);

					if (!shouldMove)
						Position();

					CanvasGroup.alpha = 1f;
				}
			}
		}

		/// <summary>
		/// Hides the tooltip.
		/// </summary>
		/// <param name="stopMoving">Should the tooltip stop moving before fading?</param>
		public void Hide(bool stopMoving = true)
		{
			// An alpha of zero means the tooltip is still waiting for its activation delay or
			// never appeared. Closing at once, and so stopping activeCoroutine, keeps the pending
			// timer from activating it later.
			if (CanvasGroup.alpha == 0f)
			{
				Close();
				return;
			}

			// Auto-hide passes false here so the panel keeps tracking the pointer during the fade.
			if (stopMoving && shouldMove)
				shouldMove = false;

			// Stops the running fade-in before fading out. The fade-out starts from the current
			// alpha, so an alpha of 0.6 fades from 0.6 to 0.
			CoroutineManager.Instance.StopCoroutine(ref activeCoroutine);
			CoroutineManager.Instance.StopCoroutine(ref fadeCoroutine);

			float fadeDuration = UITooltipManager.Instance.FadeDuration;

			// Close is the end action, so the entry is released to the pool only after it reaches
			// zero.
			if (fadeDuration > 0f)
				Fade(fadeDuration, 0f, Close);
			else
				Close();
		}

		/// <summary>
		/// Closes the tooltip.
		/// </summary>
		public void Close()
		{
			// Stops the coroutines first, so no timer or tween can change this object after it is
			// released.
			CoroutineManager.Instance.StopCoroutine(ref activeCoroutine);
			CoroutineManager.Instance.StopCoroutine(ref fadeCoroutine);

			// The tooltip's collection is keyed by the pointer event, so this removal must happen
			// before pointerEventData is cleared below.
			if (tooltip != null && tooltip.ActiveTooltips.ContainsKey(pointerEventData))
				tooltip.ActiveTooltips.Remove(pointerEventData);

			if (UITooltipManager.Instance.ActiveTooltips.Contains(this))
				UITooltipManager.Instance.ActiveTooltips.Remove(this);

			CanvasGroup.alpha = 0f;
			pointerEventData = null;
			tooltip = null;
			shouldMove = false;

			isOffTop = false;
			isOffBottom = false;
			isOffRight = false;
			isOffLeft = false;

			fromMouseEvent = true;

			// A delay of zero hands the object back to the pool at once, ready for the next Show.
			UITooltipManager.Instance.TooltipObjectPool.Deactivate(gameObject, 0f);
		}

		/// <summary>
		/// Fades the tooltip.
		/// </summary>
		/// <param name="fadeDuration">Total fade duration.</param>
		/// <param name="fadeTo">Target alpha value.</param>
		/// <param name="endAction">Action to execute at the end of the fade.</param>
		private void Fade(float fadeDuration, float fadeTo, Action endAction)
		{
			// Tweens from the current alpha to fadeTo and writes each value to the CanvasGroup;
			// endAction is null when fading in.
			CoroutineManager.Instance.StartCoroutine(ref fadeCoroutine, CoroutineManager.Instance.FloatDuration(
				fadeDuration,
				CanvasGroup.alpha,
				fadeTo,
				null,
				delegate (float value)
				{
					CanvasGroup.alpha = value;
				},
				endAction));
		}

		#endregion
		#region Tooltip Positioning

		/// <summary>
		/// Sets the position of the tooltip at the given location with the given offset.
		/// </summary>
		/// <param name="location">Location to attatch the tooltip at.</param>
		/// <param name="position">Target position for the tooltip.</param>
		/// <param name="offset">Offset from the target position for the tooltip.</param>
		private void Position(UITooltipManager.TooltipLocation location, Vector2 position, Vector2 offset)
		{
			// Sets the pivot to the corner or edge nearest the pointer, so the panel extends away
			// from it, and applies the offset in that direction. Middle placements drop the offset
			// component across their axis. Any value not listed leaves the panel where it is.
			switch (location)
			{
				default:
					return;
				case UITooltipManager.TooltipLocation.UpperLeft:
					RectTransform.pivot = new Vector2(1f, 0f);
					RectTransform.anchoredPosition = new Vector2(position.x - offset.x, position.y + offset.y);
					return;
				case UITooltipManager.TooltipLocation.MiddleLeft:
					RectTransform.pivot = new Vector2(1f, 0.5f);
					RectTransform.anchoredPosition = new Vector2(position.x - offset.x, position.y);
					return;
				case UITooltipManager.TooltipLocation.LowerLeft:
					RectTransform.pivot = new Vector2(1f, 1f);
					RectTransform.anchoredPosition = new Vector2(position.x - offset.x, position.y - offset.y);
					return;
				case UITooltipManager.TooltipLocation.UpperRight:
					RectTransform.pivot = new Vector2(0f, 0f);
					// Example: position (100, 50) with offset (10, 20) puts the lower-left pivot
					// at (110, 70).
					RectTransform.anchoredPosition = new Vector2(position.x + offset.x, position.y + offset.y);
					return;
				case UITooltipManager.TooltipLocation.MiddleRight:
					RectTransform.pivot = new Vector2(0f, 0.5f);
					RectTransform.anchoredPosition = new Vector2(position.x + offset.x, position.y);
					return;
				case UITooltipManager.TooltipLocation.LowerRight:
					RectTransform.pivot = new Vector2(0f, 1f);
					RectTransform.anchoredPosition = new Vector2(position.x + offset.x, position.y - offset.y);
					return;
				case UITooltipManager.TooltipLocation.UpperMiddle:
					RectTransform.pivot = new Vector2(0.5f, 0f);
					RectTransform.anchoredPosition = new Vector2(position.x, position.y + offset.y);
					return;
				case UITooltipManager.TooltipLocation.LowerMiddle:
					RectTransform.pivot = new Vector2(0.5f, 1f);
					RectTransform.anchoredPosition = new Vector2(position.x, position.y - offset.y);
					return;
			}
		}

		/// <summary>
		/// Sets the position of the tooltip based on the given pointer event data.
		/// If the tooltip goes off the display, reposition it to fit.
		/// </summary>
		private void Position()
		{
			// Returns when no pointer event is stored, as after Close.
			if (pointerEventData == null)
				return;

			UITooltipManager.TooltipLocation placement = fromMouseEvent
				? UITooltipManager.Instance.MouseEventSettings.Placement
				: UITooltipManager.Instance.TouchEventSettings.Placement;

			Vector2 mousePosition;
			// Converts the screen point into the manager's RectTransform space with a null camera,
			// as Unity expects for a Screen Space Overlay canvas.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(
				UITooltipManager.Instance.RectTransform, pointerEventData.position, null, out mousePosition);

			Vector2 offset = fromMouseEvent
				? UITooltipManager.Instance.MouseEventSettings.PointerOffset
				: UITooltipManager.Instance.TouchEventSettings.PointerOffset;

			// Places the panel first, then tests the anchoredPosition and rect that placement
			// gives against the canvas size.
			Position(placement, mousePosition, offset);

			float canvasHeight = UITooltipManager.Instance.RectTransform.rect.height;
			float canvasWidth = UITooltipManager.Instance.RectTransform.rect.width;

			// Each placement tests only the edges it extends toward and clears the other flags. On
			// overflow it switches once to the opposite side and does not test again. When
			// flipping vertically from a side placement, offset.y is dropped.
			switch (placement)
			{
				default:
					return;
				case UITooltipManager.TooltipLocation.UpperLeft:
					isOffRight = false;
					isOffBottom = false;

					// Example: canvas 800x600, panel 150x80, offset (10, 20) and pointer at (40,
					// 500) give an anchoredPosition of (30, 520). Since 30 - 150 < 0 the panel is
					// off the left; 520 + 80 = 600 is not above 600, so it moves to UpperRight at
					// (50, 520).
					isOffLeft = RectTransform.anchoredPosition.x - RectTransform.rect.width < 0;
					isOffTop = RectTransform.anchoredPosition.y + RectTransform.rect.height > canvasHeight;

					if (isOffLeft)
					{
						if (isOffTop)
							Position(UITooltipManager.TooltipLocation.LowerRight, mousePosition, new Vector2(offset.x, 0f));
						else
							Position(UITooltipManager.TooltipLocation.UpperRight, mousePosition, offset);

						return;
					}
					if (isOffTop)
					{
						Position(UITooltipManager.TooltipLocation.LowerLeft, mousePosition, new Vector2(offset.x, 0f));
						return;
					}

					break;
				case UITooltipManager.TooltipLocation.MiddleLeft:
					isOffRight = false;

					isOffLeft = RectTransform.anchoredPosition.x - RectTransform.rect.width < 0;
					// Middle placements are centred vertically on the pointer, so half the height
					// is tested against each edge.
					isOffTop = RectTransform.anchoredPosition.y + RectTransform.rect.height / 2f > canvasHeight;
					isOffBottom = RectTransform.anchoredPosition.y - RectTransform.rect.height / 2f < 0;

					if (isOffLeft)
					{
						if (isOffTop) Position(UITooltipManager.TooltipLocation.LowerRight, mousePosition, new Vector2(offset.x, 0f));
						else if (isOffBottom) Position(UITooltipManager.TooltipLocation.UpperRight, mousePosition, new Vector2(offset.x, 0f));
						else Position(UITooltipManager.TooltipLocation.MiddleRight, mousePosition, offset);

						return;
					}
					if (isOffTop)
					{
						Position(UITooltipManager.TooltipLocation.LowerLeft, mousePosition, new Vector2(offset.x, 0f));
						return;
					}

					if (isOffBottom)
					{
						Position(UITooltipManager.TooltipLocation.UpperLeft, mousePosition, new Vector2(offset.x, 0f));
						return;
					}

					break;
				case UITooltipManager.TooltipLocation.LowerLeft:
					isOffRight = false;
					isOffTop = false;

					isOffLeft = RectTransform.anchoredPosition.x - RectTransform.rect.width < 0f;
					isOffBottom = RectTransform.anchoredPosition.y - RectTransform.rect.height < 0f;

					if (isOffLeft)
					{
						if (isOffBottom)
							Position(UITooltipManager.TooltipLocation.UpperRight, mousePosition, new Vector2(offset.x, 0f));
						else
							Position(UITooltipManager.TooltipLocation.LowerRight, mousePosition, offset);

						return;
					}
					if (isOffBottom)
					{
						Position(UITooltipManager.TooltipLocation.UpperLeft, mousePosition, new Vector2(offset.x, 0f));
						return;
					}

					break;
				case UITooltipManager.TooltipLocation.UpperRight:
					isOffLeft = false;
					isOffBottom = false;

					isOffRight = RectTransform.anchoredPosition.x + RectTransform.rect.width > canvasWidth;
					isOffTop = RectTransform.anchoredPosition.y + RectTransform.rect.height > canvasHeight;

					if (isOffRight)
					{
						if (isOffTop)
							Position(UITooltipManager.TooltipLocation.LowerLeft, mousePosition, new Vector2(offset.x, 0f));
						else
							Position(UITooltipManager.TooltipLocation.UpperLeft, mousePosition, offset);

						return;
					}
					if (isOffTop)
					{
						Position(UITooltipManager.TooltipLocation.LowerRight, mousePosition, new Vector2(offset.x, 0f));
						return;
					}

					break;
				case UITooltipManager.TooltipLocation.MiddleRight:
					isOffLeft = false;

					isOffRight = RectTransform.anchoredPosition.x + RectTransform.rect.width > canvasWidth;
					isOffTop = RectTransform.anchoredPosition.y + RectTransform.rect.height / 2f > canvasHeight;
					isOffBottom = RectTransform.anchoredPosition.y - RectTransform.rect.height / 2f < 0;

					if (isOffRight)
					{
						if (isOffTop) Position(UITooltipManager.TooltipLocation.LowerLeft, mousePosition, new Vector2(offset.x, 0f));
						else if (isOffBottom) Position(UITooltipManager.TooltipLocation.UpperLeft, mousePosition, new Vector2(offset.x, 0f));
						else Position(UITooltipManager.TooltipLocation.MiddleLeft, mousePosition, offset);

						return;
					}
					if (isOffTop)
					{
						Position(UITooltipManager.TooltipLocation.LowerRight, mousePosition, new Vector2(offset.x, 0f));
						return;
					}

					if (isOffBottom)
					{
						Position(UITooltipManager.TooltipLocation.UpperRight, mousePosition, new Vector2(offset.x, 0f));
						return;
					}

					break;
				case UITooltipManager.TooltipLocation.LowerRight:
					isOffLeft = false;
					isOffTop = false;

					isOffRight = RectTransform.anchoredPosition.x + RectTransform.rect.width > canvasWidth;
					isOffBottom = RectTransform.anchoredPosition.y - RectTransform.rect.height < 0f;

					if (isOffRight)
					{
						if (isOffBottom)
							Position(UITooltipManager.TooltipLocation.UpperLeft, mousePosition, new Vector2(offset.x, 0f));
						else
							Position(UITooltipManager.TooltipLocation.LowerLeft, mousePosition, offset);

						return;
					}
					if (isOffBottom)
					{
						Position(UITooltipManager.TooltipLocation.UpperRight, mousePosition, new Vector2(offset.x, 0f));
						return;
					}

					break;
				// Here the vertical edge comes first: off the top flips the panel below the
				// pointer. Horizontal overflow moves it to a side corner with offset.x dropped,
				// since middle placements never used it.
				case UITooltipManager.TooltipLocation.UpperMiddle:
					isOffBottom = false;

					isOffTop = RectTransform.anchoredPosition.y + RectTransform.rect.height > canvasHeight;
					isOffRight = RectTransform.anchoredPosition.x + RectTransform.rect.width / 2f > canvasWidth;
					isOffLeft = RectTransform.anchoredPosition.x - RectTransform.rect.width / 2f < 0;

					if (isOffTop)
					{
						if (isOffRight) Position(UITooltipManager.TooltipLocation.LowerLeft, mousePosition, new Vector2(0f, offset.y));
						else if (isOffLeft) Position(UITooltipManager.TooltipLocation.LowerRight, mousePosition, new Vector2(0f, offset.y));
						else Position(UITooltipManager.TooltipLocation.LowerMiddle, mousePosition, offset);

						return;
					}

					if (isOffRight)
					{
						Position(UITooltipManager.TooltipLocation.UpperLeft, mousePosition, new Vector2(0f, offset.y));
						return;
					}
					if (isOffLeft)
					{
						Position(UITooltipManager.TooltipLocation.UpperRight, mousePosition, new Vector2(0f, offset.y));
						return;
					}

					break;
				case UITooltipManager.TooltipLocation.LowerMiddle:
					isOffTop = false;

					// Mirrors UpperMiddle: off the bottom flips the panel above the pointer, and
					// crossing a side moves it to the opposite lower corner.
					isOffBottom = RectTransform.anchoredPosition.y - RectTransform.rect.height < 0f;
					isOffRight = RectTransform.anchoredPosition.x + RectTransform.rect.width / 2f > canvasWidth;
					isOffLeft = RectTransform.anchoredPosition.x - RectTransform.rect.width / 2f < 0f;

					if (isOffBottom)
					{
						if (isOffRight) Position(UITooltipManager.TooltipLocation.UpperLeft, mousePosition, new Vector2(0f, offset.y));
						else if (isOffLeft) Position(UITooltipManager.TooltipLocation.UpperRight, mousePosition, new Vector2(0f, offset.y));
						else Position(UITooltipManager.TooltipLocation.UpperMiddle, mousePosition, offset);

						return;
					}

					if (isOffRight)
					{
						Position(UITooltipManager.TooltipLocation.LowerLeft, mousePosition, new Vector2(0f, offset.y));
						return;
					}
					if (isOffLeft)
						Position(UITooltipManager.TooltipLocation.LowerRight, mousePosition, new Vector2(0f, offset.y));

					break;
			}
		}

		#endregion
	}
}
