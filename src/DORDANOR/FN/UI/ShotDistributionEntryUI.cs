using DORDANOR.Utilities.ObjectPooling;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.FN.UI
{
    /// <summary>
    /// One score of the shot distribution: its label, its shot count and a bar as long as its
    /// share of the shots. The overview moves the three parts into shared columns.
    /// </summary>
    public class ShotDistributionEntryUI : MonoBehaviour, IObjectPoolObject
    {
        [SerializeField] private Text scoreText;
        [SerializeField] private Text countText;
        [SerializeField] private Image barImage;

        public Transform ScoreTransform => scoreText != null ? scoreText.transform : null;
        public RectTransform CountRectTransform => countText != null ? countText.GetComponent<RectTransform>() : null;
        public RectTransform BarRectTransform => barImage != null ? barImage.GetComponent<RectTransform>() : null;

        public void OnActivateFromPool()
        {
        }

        /// <summary>
        /// The parts are taken back from the columns, so an entry back in the pool hides them.
        /// </summary>
        public void OnDeactivateFromPool()
        {
            if (ScoreTransform != null)
                ScoreTransform.SetParent(transform);
            if (CountRectTransform != null)
                CountRectTransform.SetParent(transform);
            if (BarRectTransform != null)
                BarRectTransform.SetParent(transform);
        }

        /// <summary>
        /// With no shots the ratio is NaN, which shows as an empty bar.
        /// </summary>
        public void UpdateCount(int count, float ratio)
        {
            if (countText != null)
                countText.text = count.ToString();

            if (barImage != null)
                barImage.fillAmount = float.IsNaN(ratio) ? 0f : ratio;
        }

        public void UpdateScore(string label)
        {
            if (scoreText != null)
                scoreText.text = label;
        }
    }
}
