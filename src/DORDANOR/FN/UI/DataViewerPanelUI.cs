using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.FN.UI {

    /// <summary>
    /// Base class that defines the basic initialization code for the data panel UI.
    /// </summary>
    public class DataViewerPanelUI : SessionViewerComponent {

        /// <summary>
        /// Layout element of this panel's tab; its width is updated on every panel size change.
        /// </summary>
        [Space(15.0f), SerializeField]
        private LayoutElement panelTabLayoutElement = null;

        /// <summary>
        /// Each width rect gets an equal share; must be assigned, because OnPanelSizeChanged reads
        /// its Length without a null check.
        /// </summary>
        [SerializeField]
        private RectTransform[] rectTransformWidths = null;

        /// <summary>
        /// The view manager class.
        /// </summary>
        protected DataViewerUI dataViewer;

        /// <summary>
        /// Gets or sets the view manager class.
        /// </summary>
        public DataViewerUI DataViewer {
            get {
                return dataViewer;
            }
            set {
                dataViewer = value;
                // Each assignment adds a subscription; assigning again, or assigning null, is not
                // handled here.
                dataViewer.OnPanelSizeChanged += this.OnPanelSizeChanged;
            }
        }

        /// <summary>
        /// Called when the object this component is attached to is destroyed.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();
            if (dataViewer != null) {
                dataViewer.OnPanelSizeChanged -= this.OnPanelSizeChanged;
            }
        }

        /// <summary>
        /// Called when its associated <see cref="DataViewerUI"/> has changed panel size.
        /// </summary>
        /// <param name="panelWidth">The width of the panel.</param>
        protected virtual void OnPanelSizeChanged(float panelWidth) {
            // Update panel LayoutElement
            if (dataViewer != null && panelTabLayoutElement != null) {
                // Viewer no wider than AutoMaximizeWidth: the tab takes the full panel width;
                // otherwise it takes PreferredPanelWidth.
                panelTabLayoutElement.minWidth = (dataViewer.RectTransform.rect.width <= dataViewer.AutoMaximizeWidth ? panelWidth : dataViewer.PreferredPanelWidth);
                panelTabLayoutElement.flexibleWidth = 0.0f;
                panelTabLayoutElement.flexibleHeight = 1.0f;
            }

            // Update content widths
            float width = panelWidth / rectTransformWidths.Length;
            for (int i = 0; i < rectTransformWidths.Length; i++) {
                RectTransform rt = rectTransformWidths[i];
                rt.sizeDelta = new Vector2(width, rt.sizeDelta.y);
            }
        }
    }
}
