/*
 * Fills one pooled comment row (author, date, message, color swatch and delete button) from a
 * comment, showing empty text and the default comment color when the comment is null. Initialize
 * adds a delete listener, and OnDeactivateFromPool clears every listener when the row returns to
 * the pool, so a reused row cannot fire an earlier comment's delete action.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.FN.UI {

    public class CommentEntryUI : MonoBehaviour, Utilities.ObjectPooling.IObjectPoolObject {
        [SerializeField]
        private Text authorText = null;

        [SerializeField]
        private Text dateText = null;

        [SerializeField]
        private Text messageText = null;

        [SerializeField]
        private Image colorCodeImage = null;

        [SerializeField]
        private Button deleteButton = null;

        public void OnActivateFromPool() {}
        public void OnDeactivateFromPool() {
            if (deleteButton != null) {
                deleteButton.onClick.RemoveAllListeners();
            }
        }

        public void Initialize(Assets.Source.GameObjects.Comment comment, System.Action<Assets.Source.GameObjects.Comment> deleteAction) {
            if (authorText != null) {
                authorText.text = (comment != null ? comment.Author : string.Empty);
            }
            if (dateText != null) {
                if (comment != null) {
                    // Date is read as a Windows file time, in 100-nanosecond ticks since 1601 UTC,
                    // then shown in local time; a non-numeric Date makes long.Parse throw.
                    System.DateTime date = System.DateTime.FromFileTimeUtc(long.Parse(comment.Date)).ToLocalTime();
                    dateText.text = date.ToShortDateString() + " " + date.ToShortTimeString();
                }
                else {
                    dateText.text = string.Empty;
                }
            }
            if (messageText != null) {
                messageText.text = (comment != null ? comment.Message : string.Empty);
            }
            if (colorCodeImage != null) {
                colorCodeImage.color = (comment != null ? comment.Color : Assets.Source.GameObjects.Comment.DefaultColor);
            }
            // Each call adds one more listener, so repeated Initialize calls without a pool cycle
            // make one click run several delete actions.
            if (deleteButton != null && deleteAction != null && comment != null) {
                deleteButton.onClick.AddListener(() => {
                    deleteAction(comment);
                });
            }
        }
    }
}
