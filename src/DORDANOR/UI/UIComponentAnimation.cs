/*
 * Animates a UIComponent's transition either by setting a bool parameter on an Animator or by a
 * coroutine that slides a RectTransform, fades a CanvasGroup and scales a RectTransform along
 * editable curves. Open and Close compute start and end values from the current transforms and the
 * shared animationProgress (1 open, 0 closed). They then either run Animate or snap to the end
 * values and call the supplied completion action, which UIComponent uses to reach Opened or
 * Closed. Animate takes its direction from the owner's Opening state and resumes from the current
 * progress. While it runs, pixel-perfect rendering on child canvases and child GraphicRaycasters
 * are switched off, and restored when it finishes or the next Open or Close begins.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using DORDANOR.Utilities.Coroutines;
using DORDANOR.Utilities.Singletons;

namespace DORDANOR.UI
{
	[RequireComponent(typeof(UIComponent))]
	[DisallowMultipleComponent]
	[AddComponentMenu("DORDANOR/UI/UI Component Animation")]
	public class UIComponentAnimation : MonoBehaviour
	{
		public enum Mode
		{
			Coroutine,
			Animator
		}

		/// <summary>
		/// Direction the content moves while opening; closing moves it back the opposite way.
		/// </summary>
		public enum PositionAnimation
		{
			None,
			SlideRight,
			SlideLeft,
			SlideDown,
			SlideUp
		}

		/// <summary>
		/// FadeIn opens to alpha 1 and closes to 0; FadeOut is the reverse.
		/// </summary>
		public enum OpacityAnimation
		{
			None,
			FadeIn,
			FadeOut
		}
		
		/// <summary>
		/// ScaleUp opens to scale one and closes to zero; ScaleDown is the reverse.
		/// </summary>
		public enum ScaleAnimation
		{
			None,
			ScaleUp,
			ScaleDown
		}

		[SerializeField]
		private Mode					animationMode					= Mode.Coroutine;

		[SerializeField]
		private PositionAnimation		positionAnimation				= PositionAnimation.None;
		[SerializeField]
		private RectTransform			positionRectTransform			= null;
		/// <summary>
		/// Supplies the distance of a slide: its rect width for horizontal slides, its height for
		/// vertical ones.
		/// </summary>
		[SerializeField]
		private RectTransform			positionRelativeRectTransform	= null;

		[SerializeField]
		private OpacityAnimation		opacity			= OpacityAnimation.None;
		[SerializeField]
		private CanvasGroup				opacityCanvasGroup		= null;
		
		[SerializeField]
		private ScaleAnimation			scaleAnimation			= ScaleAnimation.None;
		[SerializeField]
		private RectTransform			scaleRectTransform		= null;
		
		[Header("COROUTINE")]
		[SerializeField]
		private float					animationDuration		= 0.25f;
		/// <summary>
		/// Rises from 0 to 1 and passes 0.5 at time 0.6; it is evaluated on animationProgress, so
		/// closing runs it backwards.
		/// </summary>
		[SerializeField]
		private AnimationCurve			positionAnimationCurve	= new AnimationCurve(
											new Keyframe(0.0f, 0.0f),
											new Keyframe(0.6f, 0.5f, 2.4f, 2.4f),
											new Keyframe(1.0f, 1.0f));
		[SerializeField]
		private AnimationCurve			opacityAnimationCurve	= new AnimationCurve(
											new Keyframe(0.0f, 0.0f),
											new Keyframe(0.6f, 0.5f, 2.4f, 2.4f),
											new Keyframe(1.0f, 1.0f));
		[SerializeField]
		private AnimationCurve			scaleAnimationCurve		= new AnimationCurve(
											new Keyframe(0.0f, 0.0f),
											new Keyframe(0.6f, 0.5f, 2.4f, 2.4f),
											new Keyframe(1.0f, 1.0f));

		[Header("ANIMATOR")]
		[SerializeField]
		private string					animatorBoolParameter			= "IsOpen";
		/// <summary>
		/// When true, Open and Close only set the Animator parameter: they neither call the
		/// completion action nor update animationProgress.
		/// </summary>
		[SerializeField]
		private bool					animatorCallsOpenedAndClosed	= false;

		[Space(15)]
		[SerializeField]
		private bool				disableCanvasPixelPerfectDuringAnimation	= true;
		[SerializeField]
		private bool				disableRaycastersDuringAnimation			= true;


		private UIComponent				uiComponent						= null;
		private Animator				animator						= null;
		/// <summary>
		/// Shared transition position: 1 fully open, 0 fully closed, in between while Animate runs;
		/// Open and Close read it to work out how far is left to go.
		/// </summary>
		private float					animationProgress				= 1.0f;
		private IEnumerator				animationCoroutine				= null;
		/// <summary>
		/// Captured in Open or Close from the current values; Animate interpolates between each
		/// pair, swapping them when closing.
		/// </summary>
		private Vector3					startPosition;
		private Vector3					endPosition;
		private float					startAlpha;
		private float					endAlpha;
		private Vector3					startScale;
		private Vector3					endScale;
		
		/// <summary>
		/// modifiedComponents is true only between UpdateModifiedComponents and
		/// RestoreModifiedComponents, which lets restore rely on the cached arrays existing.
		/// </summary>
		private bool			modifiedComponentsInitialized		= false;
		private bool			modifiedComponents					= false;
		private Canvas[]		modifiedCanvases					= null;
		/// <summary>
		/// Per canvas, the original pixel-perfect settings packed as pixelPerfect in bit 0 and
		/// overridePixelPerfect in bit 1.
		/// </summary>
		private int[]			ModifiedCanvasSettings				= null;
		private GraphicRaycaster[]	modifiedRayCasters				= null;
		
		
		// Properties
		public Mode AnimationMode			{ get { return animationMode; } set { animationMode = value; } }
		public OpacityAnimation Opacity		{ get { return opacity; } set { opacity = value;} }
		public CanvasGroup OpacityCanvasGroup		{ get { return opacityCanvasGroup; } set { opacityCanvasGroup = value;} }
		/// <summary>
		/// Lazily cached; RequireComponent keeps a UIComponent on the same GameObject.
		/// </summary>
		private UIComponent UIComponent	{ get { if (uiComponent == null) uiComponent = GetComponent<UIComponent>(); return uiComponent; } }
		private Animator Animator		{ get { if (animator == null) animator = GetComponent<Animator>(); return animator; } }
		/// <summary>
		/// Reading this fills the animator field, which Open and Close then use directly.
		/// </summary>
		private bool IsUsingAnimator	{ get { return (animationMode == Mode.Animator && Animator != null); } }
		/// <summary>
		/// Each coroutine channel animates only in Coroutine mode with its target components
		/// assigned.
		/// </summary>
		private bool IsAnimatingPosition	{ get { return (animationMode == Mode.Coroutine && positionAnimation != PositionAnimation.None && positionRectTransform != null && positionRelativeRectTransform != null); } }
		private bool IsAnimatingOpacity		{ get { return (animationMode == Mode.Coroutine && opacity != OpacityAnimation.None && opacityCanvasGroup != null); } }
		private bool IsAnimatingScale	{ get { return (animationMode == Mode.Coroutine && scaleAnimation != ScaleAnimation.None && scaleRectTransform != null); } }

		/// <summary>
		/// Called by UIComponent while its state is Opening; onOpenAction must eventually run for
		/// it to reach Opened.
		/// </summary>
		public void Open(bool animate, System.Action onOpenAction)
		{
			// There chances are some modified components were left in modified state
			if (modifiedComponents)
				RestoreModifiedComponents();

			// Animator
			if (IsUsingAnimator)
			{
				// Relies on IsUsingAnimator having just cached the animator field.
				animator.SetBool(animatorBoolParameter, true);
				if (animatorCallsOpenedAndClosed == false)
				{
					animationProgress = 1.0f;
					if (onOpenAction != null)
						onOpenAction();
				}
			}
			// Coroutine
			else if (IsAnimatingPosition || IsAnimatingOpacity || IsAnimatingScale)
			{
				if (IsAnimatingPosition)
				{
					startPosition = positionRectTransform.localPosition;
					endPosition = startPosition;

					// Share of the slide still left to open: from progress 0 the curve gives 0, so
					// the factor is 1 and a SlideRight end lies a full reference width, say 400,
					// to the right; from partway open the curve value already covered is
					// subtracted.
					float	evaluatedAnimationProgress = Mathf.Clamp01(1.0f - positionAnimationCurve.Evaluate(animationProgress));
					switch (positionAnimation)
					{
						case PositionAnimation.SlideRight:
							endPosition = new Vector3(startPosition.x + evaluatedAnimationProgress * positionRelativeRectTransform.rect.width, startPosition.y, startPosition.z);
							break;
						case PositionAnimation.SlideLeft:
							endPosition = new Vector3(startPosition.x - evaluatedAnimationProgress * positionRelativeRectTransform.rect.width, startPosition.y, startPosition.z);
							break;
						case PositionAnimation.SlideDown:
							endPosition = new Vector3(startPosition.x, startPosition.y - evaluatedAnimationProgress * positionRelativeRectTransform.rect.height, startPosition.z);
							break;
						case PositionAnimation.SlideUp:
							endPosition = new Vector3(startPosition.x, startPosition.y + evaluatedAnimationProgress * positionRelativeRectTransform.rect.height, startPosition.z);
							break;
					}
				}

				if (IsAnimatingOpacity)
				{
					startAlpha = opacityCanvasGroup.alpha;
					endAlpha = startAlpha;

					switch (opacity)
					{
						case OpacityAnimation.FadeIn:
							endAlpha = 1;
							break;
						case OpacityAnimation.FadeOut:
							endAlpha = 0;
							break;
					}
				}

				if (IsAnimatingScale)
				{
					startScale = scaleRectTransform.localScale;
					endScale = startScale;

					switch (scaleAnimation)
					{
						case ScaleAnimation.ScaleUp:
							endScale = Vector3.one;
							break;
						case ScaleAnimation.ScaleDown:
							endScale = Vector3.zero;
							break;
					}
				}

				// When animated, Animate applies these values and calls onOpenAction at the end;
				// otherwise they are applied at once.
				if (animate)
				{
					CoroutineManager.Instance.StartCoroutine(ref animationCoroutine, Animate(onOpenAction));
				}
				else
				{
					// Stops a running transition so it cannot overwrite the snapped values.
					if (animationCoroutine != null)
						CoroutineManager.Instance.StopCoroutine(ref animationCoroutine);

					if (IsAnimatingPosition)
						positionRectTransform.localPosition = endPosition;

					if (IsAnimatingOpacity)
						opacityCanvasGroup.alpha = endAlpha;

					if (IsAnimatingScale)
						scaleRectTransform.localScale = endScale;

					animationProgress = 1.0f;
					if (onOpenAction != null)
						onOpenAction();
				}
			}
			// No animation
			else
			{
				animationProgress = 1.0f;
				if (onOpenAction != null)
					onOpenAction();
			}
		}

		/// <summary>
		/// Mirror of Open: the channels head back toward their closed values and animationProgress
		/// ends at 0.
		/// </summary>
		public void Close(bool animate, System.Action onCloseAction)
		{
			// There chances are some modified components were left in modified state
			if (modifiedComponents)
				RestoreModifiedComponents();

			// Animator
			if (IsUsingAnimator)
			{
				animator.SetBool(animatorBoolParameter, false);
				if (animatorCallsOpenedAndClosed == false)
				{
					animationProgress = 0.0f;
					if (onCloseAction != null)
						onCloseAction();
				}
			}
			// Coroutine
			else if (IsAnimatingPosition || IsAnimatingOpacity || IsAnimatingScale)
			{
				if (IsAnimatingPosition)
				{
					startPosition = positionRectTransform.localPosition;
					endPosition = startPosition;

					// Share still to cover when closing is the curve value itself, so from fully
					// open (progress 1, curve 1) a SlideRight panel moves back a full width to the
					// left.
					float	evaluatedAnimationProgress = Mathf.Clamp01(positionAnimationCurve.Evaluate(animationProgress));
					switch (positionAnimation)
					{
						case PositionAnimation.SlideRight:
							endPosition = new Vector3(startPosition.x - evaluatedAnimationProgress * positionRelativeRectTransform.rect.width, startPosition.y, startPosition.z);
							break;
						case PositionAnimation.SlideLeft:
							endPosition = new Vector3(startPosition.x + evaluatedAnimationProgress * positionRelativeRectTransform.rect.width, startPosition.y, startPosition.z);
							break;
						case PositionAnimation.SlideDown:
							endPosition = new Vector3(startPosition.x, startPosition.y + evaluatedAnimationProgress * positionRelativeRectTransform.rect.height, startPosition.z);
							break;
						case PositionAnimation.SlideUp:
							endPosition = new Vector3(startPosition.x, startPosition.y - evaluatedAnimationProgress * positionRelativeRectTransform.rect.height, startPosition.z);
							break;
					}
				}

				if (IsAnimatingOpacity)
				{
					startAlpha = opacityCanvasGroup.alpha;
					endAlpha = startAlpha;

					switch (opacity)
					{
						case OpacityAnimation.FadeIn:
							endAlpha = 0;
							break;
						case OpacityAnimation.FadeOut:
							endAlpha = 1;
							break;
					}
				}

				if (IsAnimatingScale)
				{
					startScale = scaleRectTransform.localScale;
					endScale = startScale;

					switch (scaleAnimation)
					{
						case ScaleAnimation.ScaleUp:
							endScale = Vector3.zero;
							break;
						case ScaleAnimation.ScaleDown:
							endScale = Vector3.one;
							break;
					}
				}

				if (animate)
				{
					CoroutineManager.Instance.StartCoroutine(ref animationCoroutine, Animate(onCloseAction));
				}
				else
				{
					if (animationCoroutine != null)
						CoroutineManager.Instance.StopCoroutine(ref animationCoroutine);

					if (IsAnimatingPosition)
						positionRectTransform.localPosition = endPosition;

					if (IsAnimatingOpacity)
						opacityCanvasGroup.alpha = endAlpha;

					if (IsAnimatingScale)
						scaleRectTransform.localScale = endScale;

					animationProgress = 0.0f;
					if (onCloseAction != null)
						onCloseAction();
				}
			}
			// No animation
			else
			{
				animationProgress = 0.0f;
				if (onCloseAction != null)
					onCloseAction();
			}
		}
		
		/// <summary>
		/// Caches child canvases and raycasters once; children added afterwards are not included.
		/// </summary>
		private void InitializeModifiedComponents()
		{
			if (modifiedComponentsInitialized)
				return;
			
			if (disableCanvasPixelPerfectDuringAnimation)
			{
				modifiedCanvases = GetComponentsInChildren<Canvas>();
				ModifiedCanvasSettings = new int[modifiedCanvases.Length];
			}
			if (disableRaycastersDuringAnimation)
			{
				modifiedRayCasters = GetComponentsInChildren<GraphicRaycaster>();
			}
	
			modifiedComponentsInitialized = true;
		}
		
		/// <summary>
		/// Records each canvas's pixel-perfect settings, forces pixel-perfect off through the
		/// override, and disables raycasters so UI input is not raycast during the transition.
		/// </summary>
		private void UpdateModifiedComponents()
		{
			if (modifiedComponentsInitialized == false)
				InitializeModifiedComponents();

			if (disableCanvasPixelPerfectDuringAnimation)
			{
				for (int i = 0; i < modifiedCanvases.Length; i++)
				{
					Canvas		canvas = modifiedCanvases[i];
					if (canvas == null)
						continue;

					int			originalCanvasSetting = 0;
					// Example: overridePixelPerfect true with pixelPerfect false is stored as 2,
					// and restore turns bit 1 back into overridePixelPerfect and bit 0 into
					// pixelPerfect.
					if (canvas.overridePixelPerfect == false && canvas.pixelPerfect == true)
						originalCanvasSetting = 1;
					else if (canvas.overridePixelPerfect == true && canvas.pixelPerfect == false)
						originalCanvasSetting = 2;
					else if (canvas.overridePixelPerfect == true && canvas.pixelPerfect == true)
						originalCanvasSetting = 3;
					ModifiedCanvasSettings[i] = originalCanvasSetting;

					canvas.overridePixelPerfect = true;
					canvas.pixelPerfect = false;
				}
			}

			if (disableRaycastersDuringAnimation)
			{
				for (int i = 0; i < modifiedRayCasters.Length; i++)
				{
					GraphicRaycaster	rayCaster = modifiedRayCasters[i];
					if (rayCaster == null)
						continue;

					rayCaster.enabled = false;
				}
			}

			modifiedComponents = true;
		}
		
		/// <summary>
		/// Undoes UpdateModifiedComponents from the stored settings; canvases or raycasters
		/// destroyed meanwhile are skipped.
		/// </summary>
		private void RestoreModifiedComponents()
		{
			if (disableCanvasPixelPerfectDuringAnimation)
			{
				for (int i = 0; i < modifiedCanvases.Length; i++)
				{
					Canvas		canvas = modifiedCanvases[i];
					if (canvas == null)
						continue;

					int			originalCanvasSetting = ModifiedCanvasSettings[i];
					canvas.overridePixelPerfect = ((originalCanvasSetting == 2) || (originalCanvasSetting == 3));
					canvas.pixelPerfect = ((originalCanvasSetting == 1) || (originalCanvasSetting == 3));
				}
			}

			if (disableRaycastersDuringAnimation)
			{
				for (int i = 0; i < modifiedRayCasters.Length; i++)
				{
					GraphicRaycaster	rayCaster = modifiedRayCasters[i];
					if (rayCaster == null)
						continue;

					// Each cached raycaster is re-enabled; its earlier enabled state is not
					// recorded.
					rayCaster.enabled = true;
				}
			}

			modifiedComponents = false;
		}
		
		/// <summary>
		/// Direction comes from the owner's state: Opening means open and any other state means
		/// close, so the owner's state must be set before Open or Close is called.
		/// </summary>
		private IEnumerator Animate(System.Action onCompleteAction)
		{
			bool		isOpening = (UIComponent.CurrentState == UIComponent.State.Opening);
			// Example with a 0.25 s duration: opening from progress 0.4 gives a 0.1 s offset and
			// 0.15 s of animation; closing from progress 0.4 gives startProgress 0.6, a 0.15 s
			// offset and 0.1 s left.
			float		startProgress = (isOpening ? this.animationProgress : 1.0f - this.animationProgress);

			// Simulate a dynamic time base
			float		startTime = Time.time;
			float		timeOffset = startProgress * animationDuration;
			float		elapsedTime = timeOffset;

			UpdateModifiedComponents();

			// elapsedTime starts at the offset, so a transition already at its end runs no frames
			// and completes immediately.
			while (elapsedTime < animationDuration)
			{
				elapsedTime = Time.time + timeOffset - startTime;
				// Clamped because the last frame usually overshoots the duration, which pins the
				// final values to the ends of the curves.
				animationProgress = Mathf.Clamp01((isOpening ? elapsedTime / animationDuration : 1.0f - (elapsedTime / animationDuration)));

				if (IsAnimatingPosition)
				{
					// When closing the pair is swapped, so as progress falls toward 0 the value
					// moves from the captured start toward the closed end value.
					positionRectTransform.localPosition = Vector3.Lerp((isOpening ? startPosition : endPosition), (isOpening ? endPosition : startPosition), positionAnimationCurve.Evaluate(animationProgress));
				}

				if (IsAnimatingOpacity)
				{
					opacityCanvasGroup.alpha = Mathf.Lerp((isOpening ? startAlpha : endAlpha), (isOpening ? endAlpha : startAlpha), opacityAnimationCurve.Evaluate(animationProgress));
				}

				if (IsAnimatingScale)
				{
					scaleRectTransform.localScale = Vector3.Lerp((isOpening ? startScale : endScale), (isOpening ? endScale : startScale), scaleAnimationCurve.Evaluate(animationProgress));
				}
					 
				// One interpolation step per frame.
				yield return null;
			}

			// There chances are some modified components were left in modified state
			if (modifiedComponents)
				RestoreModifiedComponents();

			// Runs after the final frame and after restoration; UIComponent uses it to enter
			// Opened or Closed.
			if (onCompleteAction != null)
				onCompleteAction();
		}
	}
}
