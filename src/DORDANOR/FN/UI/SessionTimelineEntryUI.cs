/*
 * Drives one pooled row of a session timeline, showing a shot's number, its score or a hit/miss
 * icon, its time, a connector whose sprite follows the shot's timeline event, and a comment badge.
 * InitializeShot binds the shot and the session viewer and fills every field; a click asks that
 * viewer to select the bound shot. Pool activation subscribes to language changes, and
 * deactivation drops that subscription along with the bound shot and viewer, so a recycled row
 * does nothing on click until it is initialized again. SetSelectionState sets the Animator's
 * selection mode and grouping highlight from the viewer's active shot.
 */
using UnityEngine;
using UnityEngine.UI;
using DORDANOR.Utilities.ObjectPooling;
using Assets.Source.GameObjects;
using I2.Loc;

namespace DORDANOR.FN.UI
{
    [RequireComponent(typeof(Button))]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(Animator))]
    public class SessionTimelineEntryUI : MonoBehaviour, IObjectPoolObject
    {
        [Space(15f)]
        [SerializeField] private Text shotText;
        [SerializeField] private Text scoreText;
        [SerializeField] private Text timeText;

        [SerializeField] private Image hitMissImage;
        [SerializeField] private Sprite missSprite;
        [SerializeField] private Sprite hitSprite;

        [Header("SHOT CONNECTION")]
        [SerializeField] GameObject connection = null;
        [SerializeField] Image connectionImage = null;
        [SerializeField] Sprite playConnectionSprite = null;
        [SerializeField] Sprite pauseConnectionSprite = null;
        [SerializeField] Sprite softwareZeroConnectionSprite = null;

        [Header("SHOT FEEDBACK")]
        [SerializeField] private GameObject commentBadge = null;
        [SerializeField] private Image commentColorImage = null;
        [SerializeField] private Text commentCountText = null;

        private Button button;
        private Animator animator;
        private RectTransform rectTransform;
        private int buttonModeHash;
        private int connectionHighlightHash;
        private Shot shot;
        private SessionViewerUI sessionViewer;

        private Button Button
        {
            get
            {
                if (button == null)
                {
                    button = GetComponent<Button>();
                }
                return button;
            }
        }
        /// <summary>
        /// The parameter hashes are computed together with the first Animator lookup. In calls such
        /// as Animator.SetInteger(buttonModeHash, 1) the property is evaluated before the argument,
        /// so the hash is already set when it is read.
        /// </summary>
        private Animator Animator
        {
            get
            {
                if (animator == null)
                {
                    animator = GetComponent<Animator>();
                    buttonModeHash = Animator.StringToHash("SelectionMode");
                    connectionHighlightHash = Animator.StringToHash("PartOfShotGrouping");
                }
                return animator;
            }
        }

        public RectTransform RectTransform
        {
            get
            {
                if (rectTransform == null)
                {
                    rectTransform = GetComponent<RectTransform>();
                }

                return rectTransform;
            }
        }

        private void Awake()
        {
            //Add button listender.
            if (Button != null)
            {
                // Added once in Awake, so pooled reuse does not stack listeners; the fields are
                // read at click time, so the click follows whichever shot is bound then.
                Button.onClick.AddListener(() =>
                {
                    if (sessionViewer != null)
                    {
                        sessionViewer.SelectShot(shot);
                    }
                });
            }
        }

        public void OnActivateFromPool()
        {
            // Paired with the unsubscription in OnDeactivateFromPool.
            LocalizationManager.OnLocalizeEvent += UpdateLocalization;
        }

        public void OnDeactivateFromPool()
        {
            LocalizationManager.OnLocalizeEvent -= UpdateLocalization;

            shot = null;
            sessionViewer = null;
        }

        public void InitializeShot(Shot shot, SessionViewerUI sessionViewer)
        {
            this.shot = shot;
            this.sessionViewer = sessionViewer;
            SetShotNumber();

            // A null shot is treated as a ring target, so the score text shows "--" and the
            // hit/miss branch below is never reached without a shot.
            Target.TargetTypes targetType = Target.TargetTypes.RING_TARGET;
            if (shot != null)
            {
                targetType = shot.targetType;
            }

            //Update the score text.
            if (scoreText != null)
            {
                if (targetType == Target.TargetTypes.RING_TARGET)
                {
                    scoreText.text = shot != null ? Shot.GetFormattedScore(shot).ToUpper() : "--";
                }
                // The score text is visible only on ring-target rows.
                scoreText.gameObject.SetActive(targetType == Target.TargetTypes.RING_TARGET);
            }

            if (hitMissImage != null)
            {
                if (targetType == Target.TargetTypes.SILHOUETTE_TARGET)
                {
                    // A score of exactly 0 is a miss; any other score shows the hit sprite.
                    hitMissImage.sprite = shot.score == 0 ? missSprite : hitSprite;
                }

                hitMissImage.gameObject.SetActive(targetType == Target.TargetTypes.SILHOUETTE_TARGET || hitMissImage.sprite == null);
            }

            //Update the time text.
            if (timeText != null)
            {
                timeText.text = shot != null ? Shot.GetFormattedTime(shot) : "--";
            }

            // A null shot and any unlisted event use the play connector; a case whose sprite is
            // unassigned leaves the previous sprite in place.
            switch (shot != null ? shot.timelineEvent : TimelineEvent.Play)
            {
                case TimelineEvent.Play:
                    if (connectionImage != null && playConnectionSprite != null)
                    {
                        connectionImage.sprite = playConnectionSprite;
                    }
                    break;
                case TimelineEvent.Pause:
                    if (connectionImage != null && pauseConnectionSprite != null)
                    {
                        connectionImage.sprite = pauseConnectionSprite;
                    }
                    break;
                case TimelineEvent.SoftwareZero:
                    if (connectionImage != null && softwareZeroConnectionSprite != null)
                    {
                        connectionImage.sprite = softwareZeroConnectionSprite;
                    }
                    break;
                default:
                    if (connectionImage != null && playConnectionSprite != null)
                    {
                        connectionImage.sprite = playConnectionSprite;
                    }
                    break;
            }

            UpdateComments();
        }

        public void SetShotNumber()
        {
            if (shotText != null)
            {
                // Numbers are shown one-based: shot.number 0 displays as "1".
                shotText.text = shot != null ? (shot.number + 1).ToString() : "--";
            }

            if (shot == null)
            {
                // With no shot the connector keeps its current visibility.
                return;
            }

            if (connection != null)
            {
                // The connector is hidden on the row for shot number 0.
                connection.SetActive(shot.number > 0);
            }
        }

        public void SetSelectionState(bool isSelected)
        {
            // Only active rows with a bound shot and viewer change state.
            if (!gameObject.activeInHierarchy || shot == null || sessionViewer == null)
            {
                return;
            }

            // Selection mode 1 marks the viewer's active shot, 2 any other selected row and 0 an
            // unselected row.
            if (isSelected && shot == sessionViewer.ActiveShot)
            {
                Animator.SetInteger(buttonModeHash, 1);
            }
            else if (isSelected)
            {
                Animator.SetInteger(buttonModeHash, 2);
            }
            else
            {
                Animator.SetInteger(buttonModeHash, 0);
            }

            // The grouping highlight is on only for a selected shot that is not first in its
            // ShotGrouping; IndexOf returns -1 for a shot not in the list, which also leaves it
            // off.
            SetShotGroupingConnectionState(isSelected && shot.ShotGrouping.IndexOf(shot) > 0);
        }

        public void SetShotGroupingConnectionState(bool toggle)
        {
            Animator.SetBool(connectionHighlightHash, toggle);
        }

        public void UpdateComments()
        {
            if (shot == null)
            {
                if (commentBadge != null)
                {
                    commentBadge.SetActive(false);
                }
                return;
            }

            if (shot.Comments.Count > 0)
            {
                //Set comment text.
                if (commentCountText != null)
                {
                    commentCountText.text = shot.Comments.Count.ToString();
                }

                //Use the first comment's color, or the default color when the comments differ.
                if (commentColorImage != null)
                {
                    // With comment colors A, A the badge uses A; with A, B it falls back to
                    // Comment.DefaultColor.
                    Color commentColor = shot.Comments[0].Color;

                    for (int i = 0; i < shot.Comments.Count; i++)
                    {
                        if (shot.Comments[i].Color != commentColor)
                        {
                            commentColor = Comment.DefaultColor;
                            break;
                        }
                    }

                    commentColorImage.color = commentColor;
                }
            }

            if (commentBadge != null)
            {
                // With no comments the badge is hidden and its count and color are left as they
                // were.
                commentBadge.SetActive(shot.Comments.Count > 0);
            }
        }

        private void UpdateLocalization()
        {
            if (scoreText != null)
            {
                // Only the score text depends on the language; it is reformatted even on
                // silhouette rows, where it stays hidden.
                scoreText.text = shot != null ? Shot.GetFormattedScore(shot).ToUpper() : "--";
            }
        }
    }
}
