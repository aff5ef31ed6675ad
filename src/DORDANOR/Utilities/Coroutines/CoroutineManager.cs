/*
 * Hosts coroutines on one singleton component so callers can start timed work without their own
 * MonoBehaviour. Overloads that take a ref IEnumerator treat it as the caller's handle: they stop
 * whatever the handle points to, store the new enumerator, then start it. Overloads without a ref
 * just start and forget. The public IEnumerator builders implement delays, timed spans,
 * end-of-frame calls and float interpolation. They pull cached wait objects from Yielders.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using DORDANOR.Utilities.Singletons;

namespace DORDANOR.Utilities.Coroutines
{
    #region Main
    /// <summary>
    /// Registered under this menu path so the manager can be added as a component. The singleton
    /// base decides which instance Instance returns.
    /// </summary>
    [AddComponentMenu("DORDANOR/Utilities/Coroutine Manager")]
    public class CoroutineManager : MonoBehaviourSingleton<CoroutineManager>
    {
        // - Fct : NOT TO BE USED. THIS CLASS IS ONLY USED BY THE SINGLETON.
        protected CoroutineManager() { }

        #region New Coroutine (from IEnumerator)
        public void StartCoroutine(ref IEnumerator activeCoroutine, IEnumerator newCoroutine)
        {
            // Stopping the old enumerator first means the caller's handle never has more than one
            // routine it started.
            if (activeCoroutine != null)
                base.StopCoroutine(activeCoroutine);

            activeCoroutine = newCoroutine;
            base.StartCoroutine(newCoroutine);
        }

        public void StartCoroutine(ref IEnumerator activeCoroutine, IEnumerator newCoroutine, Action onCompleteAction)
        {
            if (activeCoroutine != null)
                base.StopCoroutine(activeCoroutine);

            activeCoroutine = newCoroutine;
            // With a completion action, the started enumerator is the Completion wrapper, while
            // the handle stores newCoroutine itself.
            base.StartCoroutine(onCompleteAction != null ? Completion(newCoroutine, onCompleteAction) : newCoroutine);
        }

        /// <summary>
        /// No handle is kept, so this routine can only be stopped through the enumerator the caller
        /// passed in.
        /// </summary>
        public void StartCoroutine(IEnumerator newCoroutine, Action onCompleteAction)
        {
            base.StartCoroutine(onCompleteAction != null ? Completion(newCoroutine, onCompleteAction) : newCoroutine);
        }
        #endregion

        #region New Coroutine (specialized)
        public void StartEndOfFrameCoroutine(ref IEnumerator activeCoroutine, Action endAction)
        {
            if (activeCoroutine != null)
                base.StopCoroutine(activeCoroutine);

            // The handle receives the exact enumerator that is started, so a later StopCoroutine
            // on the handle reaches it.
            activeCoroutine = EndOfFrame(endAction);
            base.StartCoroutine(activeCoroutine);
        }

        public void StartEndOfFrameCoroutine(Action endAction)
        {
            base.StartCoroutine(EndOfFrame(endAction));
        }


        public void StartDelayCoroutine(ref IEnumerator activeCoroutine, float delay, Action endAction)
        {
            if (activeCoroutine != null)
                base.StopCoroutine(activeCoroutine);

            activeCoroutine = Delay(delay, endAction);
            base.StartCoroutine(activeCoroutine);
        }

        public void StartDelayCoroutine(float delay, Action endAction)
        {
            // Fire-and-forget delay; to cancel it later, use the ref overload instead.
            base.StartCoroutine(Delay(delay, endAction));
        }



        public void StartDurationCoroutine(ref IEnumerator activeCoroutine, float duration, Action startAction, Action endAction)
        {
            if (activeCoroutine != null)
                base.StopCoroutine(activeCoroutine);

            activeCoroutine = Duration(duration, startAction, endAction);
            base.StartCoroutine(activeCoroutine);
        }

        public void StartDurationCoroutine(float duration, Action startAction, Action endAction)
        {
            base.StartCoroutine(Duration(duration, startAction, endAction));
        }
        #endregion

        #region New Coroutine (combined)
        public void StartDelayDurationCoroutine(ref IEnumerator activeCoroutine, float delay, float duration, Action startAction, Action endAction)
        {
            if (activeCoroutine != null)
                base.StopCoroutine(activeCoroutine);

            activeCoroutine = DelayDuration(delay, duration, startAction, endAction);
            base.StartCoroutine(activeCoroutine);
        }

        public void StartDelayDurationCoroutine(float delay, float duration, Action startAction, Action endAction)
        {
            base.StartCoroutine(DelayDuration(delay, duration, startAction, endAction));
        }
        #endregion

        #region Stop Current Coroutine
        public void StopCoroutine(ref IEnumerator activeCoroutine)
        {
            if (activeCoroutine != null)
            {
                base.StopCoroutine(activeCoroutine);
                // Nulling the handle makes a later Start or Stop with it skip the stop call.
                activeCoroutine = null;
            }
        }
        #endregion

        #region Specialized IEnumerators
        public IEnumerator Delay(float delay, System.Action action)
        {
            // WaitForSeconds follows scaled time, so with Time.timeScale at 0 the action never
            // runs.
            yield return Yielders.Seconds(delay);
            action?.Invoke();
        }

        /// <summary>
        /// startAction runs at once and endAction runs once summed deltaTime reaches duration. For
        /// duration 0.1 at 0.04 per frame that takes three frames (0.04, 0.08, 0.12). With duration
        /// 0 or less both actions run in the same call.
        /// </summary>
        public IEnumerator Duration(float duration, System.Action startAction, System.Action endAction)
        {
            float elapsedTime = 0f;
            startAction?.Invoke();

            while (elapsedTime < duration)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            endAction?.Invoke();
        }

        public IEnumerator DelayDuration(float delay, float duration, Action startAction, Action endAction)
        {
            float elapsedTime = 0f;

            // The wait comes before startAction, and the elapsed count only starts after it.
            yield return Yielders.Seconds(delay);
            startAction?.Invoke();

            while (elapsedTime < duration)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            endAction?.Invoke();
        }
        #endregion

        #region IEnumerators
        public IEnumerator EndOfFrame(Action endOfFrameAction)
        {
            yield return Yielders.EndOfFrame;
            endOfFrameAction?.Invoke();
        }

        public IEnumerator Completion(IEnumerator coroutine, Action onCompleteAction)
        {
            // Yielding a nested IEnumerator makes Unity run it to completion before the next line
            // runs.
            yield return coroutine;
            onCompleteAction?.Invoke();
        }

        /// <summary>
        /// Elapsed time builds up per frame and drives a lerp from startValue to endValue.
        /// Mathf.Lerp clamps t to 0..1, so the last update is exactly endValue even when time
        /// overshoots. Example: 0 to 10 over 1s at 0.4s per frame gives updates of 4, 8, then 10.
        /// With duration 0 or less, updateAction is never called.
        /// </summary>
        public IEnumerator FloatDuration(float duration, float startValue, float endValue, Action startAction, Action<float> updateAction, Action endAction = null, bool unscaledTime = false)
        {
            float elapsedTime = 0f;
            float lerpValue;

            startAction?.Invoke();

            while (elapsedTime < duration)
            {
                // unscaledTime lets the interpolation keep running while Time.timeScale is 0.
                elapsedTime += unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                lerpValue = Mathf.Lerp(startValue, endValue, elapsedTime / duration);
                updateAction?.Invoke(lerpValue);

                yield return null;
            }

            endAction?.Invoke();
        }

        public IEnumerator FloatDelayDuration(float delay, float duration, float startValue, float endValue, Action startAction, Action<float> updateAction, Action endAction = null)
        {
            float elapsedTime = 0f;
            float lerpValue;

            yield return Yielders.Seconds(delay);
            startAction?.Invoke();

            while (elapsedTime < duration)
            {
                // Unlike FloatDuration, this variant always uses scaled time for both the delay
                // and the span.
                elapsedTime += Time.deltaTime;
                lerpValue = Mathf.Lerp(startValue, endValue, elapsedTime / duration);
                updateAction?.Invoke(lerpValue);

                yield return null;
            }

            endAction?.Invoke();
        }
        #endregion
    }
    #endregion

    #region Yielders
    /// <summary>
    /// Holds shared yield instructions so coroutines reuse them instead of allocating a new one per
    /// wait.
    /// </summary>
    public static class Yielders
    {
        private static WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();
        private static WaitForFixedUpdate fixedUpdate = new WaitForFixedUpdate();
        /// <summary>
        /// Keys are exact float values. 0.5 and 0.5000001 get separate entries, and entries are
        /// never removed, so the dictionary grows with each distinct delay.
        /// </summary>
        private static Dictionary<float, WaitForSeconds> timeInterval = new Dictionary<float, WaitForSeconds>(100, new FloatComparer());

        public static WaitForEndOfFrame             EndOfFrame => endOfFrame;
        public static WaitForFixedUpdate            FixedUpdate => fixedUpdate;
        public static WaitForSeconds                Seconds(float seconds)
        {
            WaitForSeconds wfs;

            // The first request for a duration creates and stores the wait object, and later
            // requests return that same instance.
            if (!timeInterval.TryGetValue(seconds, out wfs))
                timeInterval.Add(seconds, wfs = new WaitForSeconds(seconds));

            return wfs;
        }

        private class FloatComparer : IEqualityComparer<float>
        {
            bool IEqualityComparer<float>.Equals(float x, float y)
            {
                // Plain equality together with float's own hash keeps lookups consistent for the
                // same float value.
                return x == y;
            }

            int IEqualityComparer<float>.GetHashCode(float obj)
            {
                return obj.GetHashCode();
            }
        }
    }

    #endregion
}
