/*
 * Forwards size changes of this object's RectTransform to inspector-wired events: the transform
 * itself, its rect width and its rect height. The events fire whenever Unity reports a dimension
 * change and once on every enable, in edit mode as well as play mode.
 */
using UnityEngine;
using UnityEngine.Events;

namespace DORDANOR.EventHandlers
{
    [RequireComponent(typeof(RectTransform))]
    [AddComponentMenu("DORDANOR/Event Handlers/Rect Transform Event Handler")]
    [DisallowMultipleComponent]
    [ExecuteInEditMode]
    public class RectTransformEventHandler : MonoBehaviour
    {
        [System.Serializable]
        public class RectTransformUnityEvent : UnityEvent<RectTransform> { }

        [System.Serializable]
        public class FloatUnityEvent : UnityEvent<System.Single> { }

        #region EVENTS
        [Header("EVENTS")]
        [SerializeField]
        private RectTransformUnityEvent onChange;
        [SerializeField]
        private FloatUnityEvent onWidthChange;
        [SerializeField]
        private FloatUnityEvent onHeightChange;
        #endregion

        [SerializeField]
        private bool callEventsOnlyIfVisible = true;

        private RectTransform rectTransform;
        /// <summary>
        /// Looks up the RectTransform on first use and caches it; RequireComponent ensures one
        /// exists.
        /// </summary>
        private RectTransform RectTransform
        {
            get
            {
                if (this.rectTransform == null)
                {
                    this.rectTransform = GetComponent<RectTransform>();
                }

                return this.rectTransform;
            }
        }

        private void OnRectTransformDimensionsChange()
        {
            //this method also gets called when the hierarchy changes, be sure to return if gameObject is not active
            if (this.callEventsOnlyIfVisible && !this.gameObject.activeInHierarchy) { return; }

            RectTransformChanged();
        }

        /// <summary>
        /// Fires once on enable so listeners get the current size before any change happens.
        /// </summary>
        private void OnEnable()
        {
            RectTransformChanged();
        }

        /// <summary>
        /// Raises all three events in fixed order, each with the current rect values.
        /// </summary>
        private void RectTransformChanged()
        {
            this.onChange.Invoke(this.RectTransform);
            this.onWidthChange.Invoke(this.RectTransform.rect.width);
            this.onHeightChange.Invoke(this.RectTransform.rect.height);
        }
    }
}
