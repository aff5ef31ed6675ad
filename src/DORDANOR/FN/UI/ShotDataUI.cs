using Assets.Source.GameObjects;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.FN.UI
{
    /// <summary>
    /// The data of one shot in a row of columns: number, score, time, hit position and the hold,
    /// aim and trigger grades. Used as a row of the shot data table and as the active shot's
    /// details.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(LayoutElement))]
    public class ShotDataUI : MonoBehaviour
    {
        #region Serialized Fields

        [Header("COLUMNS"), SerializeField]
        Text shotNumberText;

        [SerializeField]
        Text scoreText;

        [SerializeField]
        Text timeText;

        [SerializeField]
        Text hitXText;

        [SerializeField]
        Text hitYText;

        [SerializeField]
        GradeEntryUI holdGrade;

        [SerializeField]
        GradeEntryUI aimGrade;

        [SerializeField]
        GradeEntryUI triggerGrade;

        [Header("FOCUS"), SerializeField]
        GameObject focusHighlight;

        #endregion

        #region Properties

        public RectTransform RectTransform
        {
            get
            {
                if (rectTransform == null)
                    rectTransform = GetComponent<RectTransform>();

                return rectTransform;
            }
        }

        public LayoutElement LayoutElement
        {
            get
            {
                if (layoutElement == null)
                    layoutElement = GetComponent<LayoutElement>();

                return layoutElement;
            }
        }

        /// <summary>
        /// One layout element per column, in the order of the table's header columns.
        /// </summary>
        public LayoutElement[] ColumnLayoutElements
        {
            get
            {
                if (columnLayoutElements == null)
                {
                    Component[] columns = { shotNumberText, scoreText, timeText, hitXText, hitYText, holdGrade, aimGrade, triggerGrade };
                    columnLayoutElements = new LayoutElement[columns.Length];

                    for (int i = 0; i < columns.Length; i++)
                    {
                        // A column without a layout element gets one, as the table's header
                        // columns do.
                        LayoutElement columnLayoutElement = columns[i].GetComponent<LayoutElement>();

                        if (columnLayoutElement == null)
                            columnLayoutElement = columns[i].gameObject.AddComponent<LayoutElement>();

                        columnLayoutElements[i] = columnLayoutElement;
                    }
                }

                return columnLayoutElements;
            }
        }

        #endregion

        #region Runtime Fields

        RectTransform rectTransform;
        LayoutElement layoutElement;
        LayoutElement[] columnLayoutElements;

        Shot shot;
        SessionViewerUI sessionViewer;

        #endregion

        #region Public Functions

        /// <summary>
        /// Shows the shot. Hit positions are millimetres; they are shown as inches times the
        /// multiplier, so "mm" goes with 25.4 and "in" with 1. Without a viewer the row takes the
        /// one it sits under, whose shooter's skill level grades the shot.
        /// </summary>
        public void InitializeShot(Shot shot, SessionViewerUI sessionViewer = null, string unitOfMeasure = "mm", float metricMultiplier = 25.4f)
        {
            this.shot = shot;
            this.sessionViewer = sessionViewer != null ? sessionViewer : GetComponentInParent<SessionViewerUI>();

            UpdateShotNumbers();

            if (scoreText != null)
                scoreText.text = shot != null ? Shot.GetFormattedScore(shot).ToUpper() : "--";

            if (timeText != null)
                timeText.text = shot != null ? Shot.GetFormattedTime(shot) : "--";

            CurvePoint hitPoint = shot != null ? shot.GetHitPoint() : null;

            if (hitXText != null)
                hitXText.text = hitPoint != null ? (hitPoint.X / 25.4f * metricMultiplier).ToString("F1") + unitOfMeasure : "--" + unitOfMeasure;

            if (hitYText != null)
                hitYText.text = hitPoint != null ? (hitPoint.Y / 25.4f * metricMultiplier).ToString("F1") + unitOfMeasure : "--" + unitOfMeasure;

            UpdateGrading();
            SetFocus(false);
        }

        /// <summary>
        /// Shot numbers are zero-based in data and shown from 1.
        /// </summary>
        public void UpdateShotNumbers()
        {
            if (shotNumberText != null)
                shotNumberText.text = shot != null ? (shot.number + 1).ToString() : "--";
        }

        /// <summary>
        /// Grades the shot for the current shooter's skill level; with no shot or shooter every
        /// grade is unknown.
        /// </summary>
        public void UpdateGrading()
        {
            GradingManager.GradeInfo gradeInfo = new GradingManager.GradeInfo { HoldGrade = GradeEntryUI.Grade.NaN, AimGrade = GradeEntryUI.Grade.NaN, TriggerGrade = GradeEntryUI.Grade.NaN };

            if (shot != null && sessionViewer != null && sessionViewer.CurrentShooter != null)
                gradeInfo = GradingManager.GradeShot(shot, sessionViewer.CurrentShooter.SkillLevel);

            if (holdGrade != null)
                holdGrade.SetGrade(gradeInfo.HoldGrade);

            if (aimGrade != null)
                aimGrade.SetGrade(gradeInfo.AimGrade);

            if (triggerGrade != null)
                triggerGrade.SetGrade(gradeInfo.TriggerGrade);
        }

        public void SetFocus(bool isFocused)
        {
            if (focusHighlight != null)
                focusHighlight.SetActive(isFocused);
        }

        public void ResetColumnWidths()
        {
            for (int i = 0; i < ColumnLayoutElements.Length; i++)
                ColumnLayoutElements[i].preferredWidth = -1f;
        }

        /// <summary>
        /// Raises each width to this row's column width, a column counting at most maxWidth.
        /// </summary>
        public void GetColumnWidths(ref float[] widths, float maxWidth)
        {
            for (int i = 0; i < widths.Length && i < ColumnLayoutElements.Length; i++)
            {
                RectTransform columnRectTransform = ColumnLayoutElements[i].GetComponent<RectTransform>();
                float columnWidth = Mathf.Clamp(columnRectTransform.rect.width, 0f, maxWidth);

                if (columnWidth > widths[i])
                    widths[i] = columnWidth;
            }
        }

        public void SetColumnWidths(float[] widths)
        {
            for (int i = 0; i < widths.Length && i < ColumnLayoutElements.Length; i++)
                ColumnLayoutElements[i].preferredWidth = widths[i];
        }

        #endregion
    }
}
