/*
 * Popup content that shows a message, an upper-cased task description and progress label, and one
 * of two indicators: an undetermined one, or a determined one with a slider. Setting progressType
 * hides both indicators and shows the chosen one. Setting progress clamps the value, moves the
 * slider in determined mode and fires onProgressComplete at 1. OnOpen picks the undetermined
 * indicator if no type is set, and hides an empty message. OnReset returns everything to empty,
 * Undefined and 0 and drops all completion listeners, so listeners must be added again for each
 * use.
 */
using System;
using DORDANOR.Art.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DORDANOR.FN.UI
{
    [AddComponentMenu("DORDANOR/UI/Popup Progress")]
    public class UIPopupProgress : UIPopupContent
    {
        [Header("Popup")]
        [SerializeField]
        private ProgressType _progressType;
        [SerializeField] private Text messageText;
        [SerializeField] private Text taskDescriptionText;
        [SerializeField] private Text taskProgressText;
        
        [Header("Linear Undetermined")]
        [SerializeField]
        private GameObject linearUnknown;
        [Header("Linear Determined")]
        [SerializeField]
        private GameObject linearKnown;
        [SerializeField]
        private Slider linearKnownSlider;

        /// <summary>
        /// Kept in 0..1 by the progress setter; OnReset writes 0 directly.
        /// </summary>
        private float _progress;

        /// <summary>
        /// Listeners are removed in OnReset.
        /// </summary>
        [HideInInspector]
        public UnityEvent onProgressComplete;

        [HideInInspector]
        public ProgressType progressType
        {
            get { return _progressType; }

            // Both indicators are hidden first so exactly one is visible afterwards. Undefined
            // falls through to the default case and shows the undetermined indicator.
            set
            {
                _progressType = value;
                
                linearUnknown.SetActive(false);
                linearKnown.SetActive(false);

                switch (progressType)
                {
                    case ProgressType.LinearUnknown: linearUnknown.SetActive(true); break;
                    case ProgressType.LinearKnown: linearKnown.SetActive(true); break;
                    default: linearUnknown.SetActive(true); break;
                }
            }
        }
        
        [HideInInspector]
        public string message
        {
            get
            {
                if (messageText == null)
                {
                    Debug.LogWarning("Progress Popup : No message Text defined.");
                    return null;
                }
                else
                {
                    return messageText.text;
                }
            }

            set
            {
                if (messageText == null)
                {
                    Debug.LogWarning("Progress Popup : No message Text defined.");
                }
                else
                {
                    messageText.text = value;
                    // Reads back through the getter, so an empty or null value hides the text
                    // object and any other value shows it.
                    messageText.gameObject.SetActive(!string.IsNullOrEmpty(message));
                }
            }
        }

        [HideInInspector]
        public string taskDescription
        {
            get
            {
                if (taskDescriptionText == null)
                {
                    Debug.LogWarning("Progress Popup : No task description Text defined.");
                    return null;
                }
                else
                {
                    return taskDescriptionText.text;
                }
            }

            set
            {
                if (taskDescriptionText == null)
                {
                    Debug.LogWarning("Progress Popup : No task description Text defined.");
                }
                else
                {
                    // value must not be null, because ToUpper is called on it; OnReset passes
                    // string.Empty.
                    taskDescriptionText.text = value.ToUpper();
                }
            }
        }

        [HideInInspector]
        public string taskProgress
        {
            get
            {
                if (taskProgressText == null)
                {
                    Debug.LogWarning("Progress Popup : No task progress Text defined.");
                    return null;
                }
                else
                {
                    return taskProgressText.text;
                }
            }

            set
            {
                if (taskProgressText == null)
                {
                    Debug.LogWarning("Progress Popup : No task progress Text defined.");
                }
                else
                {
                    // Same upper-casing and the same non-null requirement as taskDescription.
                    taskProgressText.text = value.ToUpper();
                }
            }
        }

        [HideInInspector]
        public float progress
        {
            get { return _progress; }

            set
            {
                // Clamped first, so 1.4 becomes 1 and still counts as complete, while -0.2 becomes
                // 0.
                _progress = Mathf.Clamp01(value);

                switch (progressType)
                {
                    // normalizedValue maps 0..1 onto the slider's own range: with min 0 and max
                    // 100, progress 0.25 sets 25. In undetermined mode the slider is left alone.
                    case ProgressType.LinearKnown: linearKnownSlider.normalizedValue = progress; break;
                }

                // Fires on every set that reaches 1, so setting 1 twice calls the listeners twice.
                if (progress >= 1)
                {
                    onProgressComplete.Invoke();
                }
            }
        }

        public override void OnOpen()
        {
            base.OnOpen();

            // The message may have been set before opening; this brings the text object's
            // visibility in line with it.
            if (messageText != null)
            {
                messageText.gameObject.SetActive(!string.IsNullOrEmpty(message));
            }
            
            // An unset type goes through the setter so that one indicator becomes visible.
            if (progressType == ProgressType.Undefined)
            {
                progressType = ProgressType.LinearUnknown;
            }
        }
        
        public override void OnReset()
        {
            base.OnReset();

            // Hidden directly here because _progressType is reset below without the setter, which
            // for Undefined would show the undetermined indicator.
            linearUnknown.SetActive(false);
            linearKnown.SetActive(false);

            message = string.Empty;
            taskDescription = string.Empty;
            taskProgress = string.Empty;

            _progressType = ProgressType.Undefined;
            
            // Written directly so the reset neither moves the slider nor fires onProgressComplete.
            _progress = 0;
            
            onProgressComplete.RemoveAllListeners();
        }

        public enum ProgressType
        {
            /// <summary>
            /// First member, so it is the default value of _progressType until a type is chosen.
            /// </summary>
            Undefined,
            LinearKnown,
            LinearUnknown,
        }
    }
}
