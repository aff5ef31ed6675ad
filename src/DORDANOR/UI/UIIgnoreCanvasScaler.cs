namespace DORDANOR.UI
{
    using UnityEngine;

    /// <summary>
    /// A simple utility script that allows the RectTransform to ignore scaling from canvas scalers.
    /// </summary>
    [RequireComponent(typeof(RectTransform)), AddComponentMenu("DORDANOR/UI/UI Ignore Canvas Scaler")]
    public class UIIgnoreCanvasScaler : MonoBehaviour
    {
        /// <summary>
        /// Which size properties should be ignored?
        /// </summary>
        private enum ScaleProperty
        {
            None,

            /// <summary>
            /// Width only.
            /// </summary>
            Width,

            /// <summary>
            /// Height only.
            /// </summary>
            Height
        }

        /// <summary>
        /// Which scale changes should be ignored?
        /// </summary>
        private enum ScaleChange
        {
            Any,

            /// <summary>
            /// Any positive change.
            /// </summary>
            Up,

            /// <summary>
            /// Any negative change.
            /// </summary>
            Down
        }

        /// <summary>
        /// Scale Property.
        /// </summary>
        [SerializeField]
        private ScaleProperty scaleProperty;

        /// <summary>
        /// Scale mode.
        /// </summary>
        [SerializeField]
        private ScaleChange scaleMode;

        /// <summary>
        /// RectTransform.
        /// </summary>
        private RectTransform rectTransform;

        /// <summary>
        /// UICanvasScaler.
        /// </summary>
        private UICanvasScaler canvasScaler;

        /// <summary>
        /// The original value.
        /// </summary>
        private float originalValue;

        /// <summary>
        /// Gets the RectTransform.
        /// </summary>
        private RectTransform RectTransform
        {
            get
            {
                if (this.rectTransform == null)
                    this.rectTransform = this.GetComponent<RectTransform>();

                return this.rectTransform;
            }
        }

        /// <summary>
        /// Gets the parent canvas scaler.
        /// </summary>
        private UICanvasScaler CanvasScaler
        {
            get
            {
                if (this.canvasScaler == null)
                    this.canvasScaler = this.GetComponentInParent<UICanvasScaler>();

                return this.canvasScaler;
            }
        }

        /// <summary>
        /// Called when the component awakens.
        /// </summary>
        private void Awake()
        {
            // The starting size on the chosen axis is stored once at Awake and every rescale is
            // computed from it, so repeated changes do not compound.
            switch (this.scaleProperty)
            {
                case ScaleProperty.Width:
                    this.originalValue = this.RectTransform.sizeDelta.x;
                    break;
                case ScaleProperty.Height:
                    this.originalValue = this.RectTransform.sizeDelta.y;
                    break;
            }

            this.Initialize();
        }

        /// <summary>
        /// Called when the parent transform changes.
        /// </summary>
        private void OnTransformParentChanged()
        {
            this.Initialize();
        }

        /// <summary>
        /// Called when the component is initialized.
        /// </summary>
        private void Initialize()
        {
        }

        /// <summary>
        /// Called when the canvas scale changes.
        /// </summary>
        /// <param name="scaleFactor"></param>
        private void ScaleChanged(float scaleFactor)
        {
            // A factor of 1 needs no correction, and Up or Down limit the correction to scale
            // rises or falls only.
            if ((scaleFactor == 1f)
                || (this.scaleMode == ScaleChange.Down && scaleFactor > 1f)
                || (this.scaleMode == ScaleChange.Up && scaleFactor < 1f))
                return;

            // Dividing by the scale factor cancels canvas scaling; with 100 base, DpiScale 1 and
            // factor 2, the size becomes 50, drawn at 100 on screen.
            float inverseScale = 1 / scaleFactor;

            switch (this.scaleProperty)
            {
                case ScaleProperty.Width:
                    this.RectTransform.sizeDelta = new Vector2(this.originalValue * this.canvasScaler.DpiScale * inverseScale, this.RectTransform.sizeDelta.y);
                    break;
                case ScaleProperty.Height:
                    this.RectTransform.sizeDelta = new Vector2(this.RectTransform.sizeDelta.x, this.originalValue * this.canvasScaler.DpiScale * inverseScale);
                    break;
            }
        }
    }
}
