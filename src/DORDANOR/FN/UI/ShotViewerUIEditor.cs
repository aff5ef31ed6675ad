/*
 * Custom inspector for ShotViewerUI that draws its serialized fields in three groups (views,
 * playback buttons and timeline) with a thin line between groups. OnEnable looks up each field
 * once by its name string. OnInspectorGUI then syncs the serialized object, draws the fields with
 * a 150 px label width, restores the previous widths and writes edits back. Each phase's colour is
 * drawn right after that phase's other fields rather than at the end, where ShotViewerUI declares
 * them.
 */
using UnityEditor;
using UnityEngine;

namespace DORDANOR.FN.UI
{
    /// <summary>
    /// Replaces the default inspector for every ShotViewerUI, so a serialized field added there
    /// appears only if it is also found and drawn here.
    /// </summary>
    [CustomEditor(typeof(ShotViewerUI))]
    public class ShotViewerUIEditor : Editor
    {
        /// <summary>
        /// Handles cached once in OnEnable and reused on every inspector repaint.
        /// </summary>
        SerializedProperty defaultViewProperty;
        SerializedProperty viewDropdownProperty;
        SerializedProperty shotTargetViewProperty;
        SerializedProperty shotRtViewProperty;
        SerializedProperty shotXytViewProperty;

        SerializedProperty jumpToBeginningButtonProperty;
        SerializedProperty playbackToggleProperty;
        SerializedProperty jumpToEndButtonProperty;

        SerializedProperty timelineSliderProperty;
        SerializedProperty timelineSliderPointerEventHandlerProperty;
        SerializedProperty sightingSegmentProperty;
        SerializedProperty sightingSegmentTextProperty;
        SerializedProperty sightingSegmentSliderRectProperty;
        SerializedProperty sightingSegmentTextCanvasGroupProperty;
        SerializedProperty sightingSegmentSliderImageProperty;
        SerializedProperty aimSegmentProperty;
        SerializedProperty aimSegmentTextProperty;
        SerializedProperty aimSegmentTextCanvasGroupProperty;
        SerializedProperty aimSegmentSliderRectProperty;
        SerializedProperty aimSegmentSliderImageProperty;
        SerializedProperty triggerPullSegmentProperty;
        SerializedProperty triggerPullSegmentTextProperty;
        SerializedProperty triggerPullSegmentTextCanvasGroupProperty;
        SerializedProperty triggerPullSegmentSliderRectProperty;
        SerializedProperty triggerPullSegmentImageProperty;
        SerializedProperty followThroughSegmentProperty;
        SerializedProperty followThroughSegmentTextProperty;
        SerializedProperty followThroughSegmentTextCanvasGroupProperty;
        SerializedProperty followThroughSegmentSliderRectProperty;
        SerializedProperty followThroughSegmentImageProperty;
        SerializedProperty timelineSliderColorProperty;
        SerializedProperty sightingSegmentColorProperty;
        SerializedProperty aimSegmentColorProperty;
        SerializedProperty triggerPullSegmentColorProperty;
        SerializedProperty followThroughSegmentColorProperty;

        /// <summary>
        /// Dark grey used for the divider lines.
        /// </summary>
        Color separatorColor = new Color(0.25f, 0.25f, 0.25f);

        /// <summary>
        /// The strings must match the private field names in ShotViewerUI exactly, including case
        /// as in "shotXYtView"; FindProperty returns null for a name it cannot find.
        /// </summary>
        private void OnEnable()
        {
            defaultViewProperty = serializedObject.FindProperty("defaultView");
            viewDropdownProperty = serializedObject.FindProperty("viewDropdown");
            shotTargetViewProperty = serializedObject.FindProperty("shotTargetView");
            shotRtViewProperty = serializedObject.FindProperty("shotRtView");
            shotXytViewProperty = serializedObject.FindProperty("shotXYtView");

            jumpToBeginningButtonProperty = serializedObject.FindProperty("jumpToBeginningButton");
            playbackToggleProperty = serializedObject.FindProperty("playbackToggle");
            jumpToEndButtonProperty = serializedObject.FindProperty("jumpToEndButton");

            timelineSliderProperty = serializedObject.FindProperty("timelineSlider");
            timelineSliderPointerEventHandlerProperty = serializedObject.FindProperty("timelineSliderPointerEventHandler");
            sightingSegmentProperty = serializedObject.FindProperty("sightingSegment");
            sightingSegmentTextProperty = serializedObject.FindProperty("sightingSegmentText");
            sightingSegmentTextCanvasGroupProperty = serializedObject.FindProperty("sightingSegmentTextCanvasGroup");
            sightingSegmentSliderRectProperty = serializedObject.FindProperty("sightingSegmentSliderRect");
            sightingSegmentSliderImageProperty = serializedObject.FindProperty("sightingSegmentSliderImage");
            sightingSegmentColorProperty = serializedObject.FindProperty("sightingSegmentColor");
            aimSegmentProperty = serializedObject.FindProperty("aimSegment");
            aimSegmentTextProperty = serializedObject.FindProperty("aimSegmentText");
            aimSegmentTextCanvasGroupProperty = serializedObject.FindProperty("aimSegmentTextCanvasGroup");
            aimSegmentSliderRectProperty = serializedObject.FindProperty("aimSegmentSliderRect");
            aimSegmentSliderImageProperty = serializedObject.FindProperty("aimSegmentSliderImage");
            aimSegmentColorProperty = serializedObject.FindProperty("aimSegmentColor");
            triggerPullSegmentProperty = serializedObject.FindProperty("triggerPullSegment");
            triggerPullSegmentTextProperty = serializedObject.FindProperty("triggerPullSegmentText");
            triggerPullSegmentTextCanvasGroupProperty = serializedObject.FindProperty("triggerPullSegmentTextCanvasGroup");
            triggerPullSegmentSliderRectProperty = serializedObject.FindProperty("triggerPullSegmentSliderRect");
            triggerPullSegmentImageProperty = serializedObject.FindProperty("triggerPullSegmentImage");
            triggerPullSegmentColorProperty = serializedObject.FindProperty("triggerPullSegmentColor");
            followThroughSegmentProperty = serializedObject.FindProperty("followThroughSegment");
            followThroughSegmentTextProperty = serializedObject.FindProperty("followThroughSegmentText");
            followThroughSegmentTextCanvasGroupProperty = serializedObject.FindProperty("followThroughSegmentTextCanvasGroup");
            followThroughSegmentSliderRectProperty = serializedObject.FindProperty("followThroughSegmentSliderRect");
            followThroughSegmentImageProperty = serializedObject.FindProperty("followThroughSegmentImage");
            followThroughSegmentColorProperty = serializedObject.FindProperty("followThroughSegmentColor");
        }

        public override void OnInspectorGUI()
        {
            // Wide mode keeps vector and similar fields on a single line.
            EditorGUIUtility.wideMode = true;
            // The current widths are saved so the changed label width does not carry into other
            // inspectors drawn afterwards.
            float labelWidth = EditorGUIUtility.labelWidth;
            float fieldWidth = EditorGUIUtility.fieldWidth;

            // Pulls the current values from the target before drawing, so changes made elsewhere
            // show up.
            serializedObject.Update();

            // Labels are widened to 150 px to fit the long segment field names.
            EditorGUIUtility.labelWidth = 150.0f;

            EditorGUILayout.PropertyField(defaultViewProperty);
            EditorGUILayout.PropertyField(viewDropdownProperty);
            EditorGUILayout.PropertyField(shotTargetViewProperty);
            EditorGUILayout.PropertyField(shotRtViewProperty);
            EditorGUILayout.PropertyField(shotXytViewProperty);

            // Separators split the view fields from the playback buttons, and those from the
            // timeline fields.
            DrawSeparator();

            EditorGUILayout.PropertyField(jumpToBeginningButtonProperty);
            EditorGUILayout.PropertyField(playbackToggleProperty);
            EditorGUILayout.PropertyField(jumpToEndButtonProperty);

            DrawSeparator();

            EditorGUILayout.PropertyField(timelineSliderProperty);
            EditorGUILayout.PropertyField(timelineSliderPointerEventHandlerProperty);
            EditorGUILayout.PropertyField(sightingSegmentProperty);
            EditorGUILayout.PropertyField(sightingSegmentTextProperty);
            EditorGUILayout.PropertyField(sightingSegmentTextCanvasGroupProperty);
            EditorGUILayout.PropertyField(sightingSegmentSliderRectProperty);
            EditorGUILayout.PropertyField(sightingSegmentSliderImageProperty);
            EditorGUILayout.PropertyField(sightingSegmentColorProperty);
            EditorGUILayout.PropertyField(aimSegmentProperty);
            EditorGUILayout.PropertyField(aimSegmentTextProperty);
            EditorGUILayout.PropertyField(aimSegmentTextCanvasGroupProperty);
            EditorGUILayout.PropertyField(aimSegmentSliderRectProperty);
            EditorGUILayout.PropertyField(aimSegmentSliderImageProperty);
            EditorGUILayout.PropertyField(aimSegmentColorProperty);
            EditorGUILayout.PropertyField(triggerPullSegmentProperty);
            EditorGUILayout.PropertyField(triggerPullSegmentTextProperty);
            EditorGUILayout.PropertyField(triggerPullSegmentTextCanvasGroupProperty);
            EditorGUILayout.PropertyField(triggerPullSegmentSliderRectProperty);
            EditorGUILayout.PropertyField(triggerPullSegmentImageProperty);
            EditorGUILayout.PropertyField(triggerPullSegmentColorProperty);
            EditorGUILayout.PropertyField(followThroughSegmentProperty);
            EditorGUILayout.PropertyField(followThroughSegmentTextProperty);
            EditorGUILayout.PropertyField(followThroughSegmentTextCanvasGroupProperty);
            EditorGUILayout.PropertyField(followThroughSegmentSliderRectProperty);
            EditorGUILayout.PropertyField(followThroughSegmentImageProperty);
            EditorGUILayout.PropertyField(followThroughSegmentColorProperty);

            // Both widths are restored after drawing, the counterpart of the save above.
            EditorGUIUtility.labelWidth = labelWidth;
            EditorGUIUtility.fieldWidth = fieldWidth;

            // Writes inspector edits back to the component; without this call, changes would be
            // lost and not recorded for undo.
            serializedObject.ApplyModifiedProperties();
        }

        /// <summary>
        /// Draws a 0.5 px high rect between two spaces. Its x is fixed at 3 and its width shrunk by
        /// 6, so the line sits inset from the inspector edges.
        /// </summary>
        private void DrawSeparator()
        {
            EditorGUILayout.Space();

            Rect separator = EditorGUILayout.GetControlRect(false, 0.5f);
            separator.x = 3.0f;
            separator.width -= 6.0f;

            EditorGUI.DrawRect(separator, separatorColor);

            EditorGUILayout.Space();
        }
    }
}
