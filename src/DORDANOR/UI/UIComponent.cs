/*
 * Drives a UI panel through a Closed, Opening, Open, Closing cycle by activating and deactivating
 * its GameObject. Open and Close run an optional chain of caller coroutines, caller actions and
 * overridable hooks. They then hand off to an optional UIComponentAnimation, whose completion
 * callback leads into Opened or Closed; those settle the state and fire the actions, hooks and
 * UnityEvents. Running sequence coroutines are kept in fields so a new Open or Close can stop the
 * previous one. OnEnable and OnDisable route outside activation changes into the same
 * Opened/Closed paths without raising the events, and layout changes made while inactive are
 * deferred until the next activation.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

using DORDANOR.Utilities.Coroutines;
using DORDANOR.Utilities.Singletons;

namespace DORDANOR.UI
{
	[AddComponentMenu("DORDANOR/UI/UI Component")]
	public class UIComponent : MonoBehaviour
	{
		/// <summary>
		/// Unknown holds only until the first Opened or Closed call; the state checks below rely on
		/// it matching neither Open nor Closed.
		/// </summary>
		public enum State
		{
			Unknown,
			Closed,
			Closing,
			Open,
			Opening
		}



		[SerializeField]
		private UIComponentAnimation	animation					= null;
		/// <summary>
		/// When false, dimension changes reported while the object is inactive are not forwarded at
		/// once but remembered in rectTransformChanged until the next activation.
		/// </summary>
		[SerializeField]
		private bool					callRectTransformChangedWhenClosed;

		[Header("EVENTS")]
		[SerializeField]
		private UnityEvent onOpened						= new UnityEvent();
		[SerializeField]
		private UnityEvent onClosed						= new UnityEvent();

		protected State					currentState					= State.Unknown;
		protected bool					isInitializing					= false;
		protected bool					isInitialized					= false;
		protected bool					isQuitting						= false;
		protected bool					rectTransformChanged			= false;
		/// <summary>
		/// Handles of the coroutines running for each step of an open or close sequence;
		/// StopActiveCoroutines stops all five, so starting a new sequence cancels whatever was
		/// pending from the last one.
		/// </summary>
		protected IEnumerator			onBeforeActivatingCoroutine		= null;
		protected IEnumerator			onBeforeOpeningCoroutine		= null;
		protected IEnumerator			onOpenedCoroutine				= null;
		protected IEnumerator			onBeforeClosingCoroutine		= null;
		protected IEnumerator			onClosedCoroutine				= null;



		// Properties
		public bool IsInitialized	{ get { return isInitialized; } }
		public State CurrentState	{ get { return currentState; } }
		/// <summary>
		/// Requires the object to be active in the hierarchy as well, so an Opening component under
		/// an inactive parent reports false.
		/// </summary>
		public bool IsOpen			{ get { return (gameObject.activeInHierarchy && (currentState == State.Open || currentState == State.Opening)); } }
		public UIComponentAnimation Animation	{ get { return animation; } set { animation = value; } }

		#region Unity Methods

		/// <summary>
		/// Open and Opened set the state to Opening or Open before calling SetActive(true), so this
		/// only opens on outside activations, and it passes callEvents false so onOpened is not
		/// raised for them.
		/// </summary>
		protected virtual void OnEnable()
		{
			if (currentState != State.Open && currentState != State.Opening)
				Opened(true, false, null, null);
		}

		/// <summary>
		/// Closed sets the state to Closed before SetActive(false), so its own deactivation returns
		/// early in Closed and only outside deactivations close here. During application quit the
		/// close path is skipped entirely.
		/// </summary>
		protected virtual void OnDisable()
		{
			if (isQuitting)
				return;

			Closed(true, false, null, null);
		}

		protected virtual void OnRectTransformDimensionsChange()
		{
			// Initialize if not already yet (won't do anything if it is already initialized or currently being initialized)
			if (isInitialized == false)
				Initialize();

			// Initialize can leave the component uninitialized when an override of OnInitialized
			// resets the flag, and the change is then ignored.
			if (IsInitialized == false)
				return;

			if (gameObject.activeInHierarchy == false && callRectTransformChangedWhenClosed == false)
			{
				// Set a flag to call our overridable RectTransformChanged method as soon as it is activated
				rectTransformChanged = true;
			}
			else
			{
				// Active, or configured to react while closed: forward now and drop any pending
				// flag, since this call covers it.
				OnRectTransformChanged(false, false);
				rectTransformChanged = false;
			}
		}

		#endregion

		#region Initialization Methods

		/// <summary>
		/// Unity also calls a public Reset method in the editor when the component is added or
		/// reset; initialization runs first so OnReset only runs on an initialized component.
		/// </summary>
		[ContextMenu("UIComponent : Reset")]
		public void Reset()
		{
			if (isInitialized == false)
				Initialize();

			if (isInitialized == false)
				return;

			OnReset();
		}

		/// <summary>
		/// Guarded by both flags so re-entry from within OnInitialized, for example through Open or
		/// Close, returns immediately.
		/// </summary>
		public void Initialize()
		{
			if (isInitialized || isInitializing)
				return;

			isInitializing = true;
			// Set before OnInitialized so an override can veto initialization by setting
			// isInitialized back to false.
			isInitialized = true;
			OnInitialized();
			isInitializing = false;

			// Vetoed: the component is forced closed without events, with isInitializing raised
			// around the call so Closed does not try to initialize again.
			if (isInitialized == false)
			{
				isInitializing = true;
				Closed(false, false, null, null);
				isInitializing = false;
			}
			else
			{
				// Subscribed once per successful initialization; the flag lets OnDisable skip
				// closing while the application quits.
				Application.quitting += () => { isQuitting = true; };
			}
		}

		#endregion

		#region Open Methods

		[ContextMenu("UIComponent : Open")]
		public void Open()
		{
			Open(true, null, null, null, null, null, null);
		}

		public void Open(bool animate)
		{
			Open(animate, null, null, null, null, null, null);
		}

		/// <summary>
		/// Order of one open: before-activating coroutine, then action and OnBeforeActivating,
		/// activation and any deferred layout change, before-opening coroutine, then action and
		/// OnBeforeOpening, the animation, and finally Opened. Each coroutine step is optional;
		/// when present, the remaining steps sit in the delegate handed to CoroutineManager with
		/// it. The four branches below are the combinations of the two coroutine parameters being
		/// null or not.
		/// </summary>
		public void Open(
			bool		animate,
			Action		onBeforeActivatingAction,
			IEnumerator	onBeforeActivatingCoroutine,
			Action		onBeforeOpeningAction,
			IEnumerator	onBeforeOpeningCoroutine,
			Action		onOpenedAction,
			IEnumerator	onOpenedCoroutine)
		{
			if (isInitialized == false && isInitializing == false)
			{
				Initialize();
				// An override of OnInitialized may have closed the component, and opening is then
				// abandoned.
				if (currentState == State.Closed || currentState == State.Closing)
					return;
			}

			// Opening is not rejected here, so calling Open during an open restarts the sequence.
			if (currentState == State.Open)
				return;

			// Cancels a pending close or open sequence before the state changes.
			StopActiveCoroutines();

			currentState = State.Opening;

			if (onBeforeActivatingCoroutine != null)
			{
				// The parameter shadows the field: the field receives the running handle so
				// StopActiveCoroutines can cancel it.
				CoroutineManager.Instance.StartCoroutine(ref this.onBeforeActivatingCoroutine, onBeforeActivatingCoroutine, delegate
				{
					if (onBeforeActivatingAction != null)
						onBeforeActivatingAction();
					OnBeforeActivating();

					// The state is already Opening, so the OnEnable this triggers does nothing.
					gameObject.SetActive(true);

					if (rectTransformChanged)
					{
						rectTransformChanged = false;
						OnRectTransformChanged(true, false);
					}

					if (onBeforeOpeningCoroutine != null)
					{
						CoroutineManager.Instance.StartCoroutine(ref this.onBeforeOpeningCoroutine, onBeforeOpeningCoroutine, delegate
						{
							if (onBeforeOpeningAction != null)
								onBeforeOpeningAction();
							OnBeforeOpening();

							if (animation == null)
							{
								Opened(false, true, onOpenedAction, onOpenedCoroutine);
							}
							else
							{
								// With an animation component, Opened runs only once the animation
								// reports completion, keeping the state at Opening meanwhile.
								animation.Open(animate, delegate
								{
									Opened(false, true, onOpenedAction, onOpenedCoroutine);
								});
							}
						});
					}
					else
					{
						if (onBeforeOpeningAction != null)
							onBeforeOpeningAction();
						OnBeforeOpening();

						if (animation == null)
						{
							Opened(false, true, onOpenedAction, onOpenedCoroutine);
						}
						else
						{
							animation.Open(animate, delegate
							{
								Opened(false, true, onOpenedAction, onOpenedCoroutine);
							});
						}
					}
				});
			}
			else
			{
				if (onBeforeActivatingAction != null)
					onBeforeActivatingAction();
				OnBeforeActivating();

				gameObject.SetActive(true);

				if (rectTransformChanged)
				{
					rectTransformChanged = false;
					OnRectTransformChanged(true, false);
				}

				if (onBeforeOpeningCoroutine != null)
				{
					CoroutineManager.Instance.StartCoroutine(ref this.onBeforeOpeningCoroutine, onBeforeOpeningCoroutine, delegate
					{
						if (onBeforeOpeningAction != null)
							onBeforeOpeningAction();
						OnBeforeOpening();

						if (animation == null)
						{
							Opened(false, true, onOpenedAction, onOpenedCoroutine);
						}
						else
						{
							animation.Open(animate, delegate
							{
								Opened(false, true, onOpenedAction, onOpenedCoroutine);
							});
						}
					});
				}
				else
				{
					if (onBeforeOpeningAction != null)
						onBeforeOpeningAction();
					OnBeforeOpening();

					if (animation == null)
					{
						Opened(false, true, onOpenedAction, onOpenedCoroutine);
					}
					else
					{
						animation.Open(animate, delegate
						{
							Opened(false, true, onOpenedAction, onOpenedCoroutine);
						});
					}
				}
			}
		}

		#endregion

		#region Close Methods

		[ContextMenu("UIComponent : Close")]
		public void Close()
		{
			Close(true, null, null, null, null);
		}

		public void Close(bool animate)
		{
			Close(animate, null, null, null, null);
		}

		/// <summary>
		/// Mirror of Open without the activation steps: before-closing coroutine, then action and
		/// OnBeforeClosing, the animation, and finally Closed, which deactivates the object.
		/// </summary>
		public void Close(bool animate, Action onBeforeClosingAction, IEnumerator onBeforeClosingCoroutine, Action onClosedAction, IEnumerator onClosedCoroutine)
		{
			if (isInitialized == false && isInitializing == false)
			{
				Initialize();
				if (currentState == State.Open || currentState == State.Opening)
					return;
			}

			// Only a component that is both Closed and inactive is skipped; a Closing one restarts
			// the sequence.
			if (currentState == State.Closed && gameObject.activeSelf == false)
				return;

			StopActiveCoroutines();

			currentState = State.Closing;

			if (onBeforeClosingCoroutine != null)
			{
				CoroutineManager.Instance.StartCoroutine(ref this.onBeforeClosingCoroutine, onBeforeClosingCoroutine, delegate
				{
					if (onBeforeClosingAction != null)
						onBeforeClosingAction();
					OnBeforeClosing();

					if (animation == null)
					{
						Closed(false, true, onClosedAction, onClosedCoroutine);
					}
					else
					{
						animation.Close(animate, delegate
						{
							Closed(false, true, onClosedAction, onClosedCoroutine);
						});
					}
				});
			}
			else
			{
				if (onBeforeClosingAction != null)
					onBeforeClosingAction();
				OnBeforeClosing();

				if (animation == null)
				{
					Closed(false, true, onClosedAction, onClosedCoroutine);
				}
				else
				{
					animation.Close(animate, delegate
					{
						Closed(false, true, onClosedAction, onClosedCoroutine);
					});
				}
			}
		}

		#endregion

		#region Callbacks

		/// <summary>
		/// Final step of every open; also reached from OnEnable with calledFromOnEnable true and
		/// callEvents false.
		/// </summary>
		private void Opened(bool calledFromOnEnable, bool callEvents, Action onOpenedAction, IEnumerator onOpenedCoroutine)
		{
			if (currentState == State.Open)
				return;

			if (isInitialized == false && isInitializing == false)
			{
				Initialize();
				if (currentState == State.Closed || currentState == State.Closing)
					return;
			}

			// Set before SetActive(true) so the OnEnable triggered by it sees Open and returns.
			currentState = State.Open;

			// Stops the sequence coroutines, including an earlier onOpened coroutine, before this
			// call starts a new one.
			StopActiveCoroutines();

			gameObject.SetActive(true);

			if (rectTransformChanged)
			{
				rectTransformChanged = false;
				OnRectTransformChanged(true, calledFromOnEnable);
			}

			if (onOpenedCoroutine != null)
				CoroutineManager.Instance.StartCoroutine(ref this.onOpenedCoroutine, onOpenedCoroutine);
			if (onOpenedAction != null)
				onOpenedAction();
			OnOpened(calledFromOnEnable);
			if (callEvents)
				onOpened.Invoke();
		}

		/// <summary>
		/// Final step of every close and of a vetoed initialization; reached from OnDisable with
		/// calledFromOnDisable true.
		/// </summary>
		private void Closed(bool calledFromOnDisable, bool callEvents, Action onClosedAction, IEnumerator onClosedCoroutine)
		{
			if (currentState == State.Closed && gameObject.activeSelf == false)
				return;

			if (isInitialized == false && isInitializing == false)
			{
				Initialize();
				if (currentState == State.Open || currentState == State.Opening)
					return;
			}

			// Set before SetActive(false) so the OnDisable triggered next finds Closed and
			// inactive and returns at once.
			currentState = State.Closed;

			// From OnDisable the object is already being deactivated, so neither deactivation nor
			// coroutine stopping is repeated here.
			if (calledFromOnDisable == false)
			{
				gameObject.SetActive(false);
				StopActiveCoroutines();
			}

			if (onClosedCoroutine != null)
				CoroutineManager.Instance.StartCoroutine(ref this.onClosedCoroutine, onClosedCoroutine);
			if (onClosedAction != null)
			{
				onClosedAction();
				onClosedAction = null;
			}
			OnClosed(calledFromOnDisable);

			if (callEvents)
				onClosed.Invoke();
		}

		private void StopActiveCoroutines()
		{
			CoroutineManager.Instance.StopCoroutine(ref onBeforeActivatingCoroutine);
			CoroutineManager.Instance.StopCoroutine(ref onBeforeOpeningCoroutine);
			CoroutineManager.Instance.StopCoroutine(ref onOpenedCoroutine);
			CoroutineManager.Instance.StopCoroutine(ref onBeforeClosingCoroutine);
			CoroutineManager.Instance.StopCoroutine(ref onClosedCoroutine);
		}

		#endregion

		#region Overridable Callbacks

		/// <summary>
		/// Empty hooks for subclasses; OnInitialized runs with isInitialized already true and may
		/// set it false to veto.
		/// </summary>
		protected virtual void OnInitialized()					{}
		protected virtual void OnReset()						{}
		protected virtual void OnBeforeActivating()				{}
		protected virtual void OnBeforeOpening()				{}
		protected virtual void OnOpened(bool calledFromOnEnable){}
		protected virtual void OnBeforeClosing()				{}
		protected virtual void OnClosed(bool calledFromOnDisable)						{}
		/// <summary>
		/// calledFromOpen is true when an open flushes a deferred change, false when the change
		/// arrives while active.
		/// </summary>
		protected virtual void OnRectTransformChanged(bool calledFromOpen, bool calledFromOnEnable)	{}

		#endregion
	}
}
