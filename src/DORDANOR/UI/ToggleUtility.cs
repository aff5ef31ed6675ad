using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DORDANOR.UI
{
    /// <summary>
    /// Provides extra functionality for a UI toggle.
    /// </summary>
    [RequireComponent(typeof(Toggle))]
    public class ToggleUtility : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler
    {
        [Header("AUTO-DISABLE")]
        [SerializeField] private float onValueChangeDisableDuration;

        [SerializeField, Header("ANIMATOR CONTROL")] private bool setAnimatorBoolOnValueChange = false;
        [SerializeField] private string animatorBoolParameter = "Toggle";

        [SerializeField, Header("EVENTS")] private UnityEvent onToggleOn;
        [SerializeField] private UnityEvent onToggleOff;
        [SerializeField] private bool invokeChangeEventOnStart = false;
        [SerializeField] private bool invokeStateEventOnStart = true;

        private Toggle toggle;

        private int animatorBoolParameterHash;

        private bool wasTouched = false;
        private Animator animator;

        /// <summary>
        /// Gets the cached Toggle component on the toggle.
        /// </summary>
        private Toggle Toggle
        {
            get
            {
                if (toggle == null)
                {
                    toggle = GetComponent<Toggle>();
                }

                return toggle;
            }
        }

        /// <summary>
        /// Gets the cached Animator component on the toggle.
        /// </summary>
        private Animator Animator
        {
            get
            {
                // The lookup is skipped when no parameter name is set, so Animator stays null and
                // animator updates are turned off.
                if (animator == null && !string.IsNullOrEmpty(animatorBoolParameter))
                {
                    animator = GetComponent<Animator>();
                    // The name is hashed once and cached, so SetBool avoids a string lookup on
                    // each change.
                    animatorBoolParameterHash = Animator.StringToHash(animatorBoolParameter);
                }

                return animator;
            }
        }

        private void Start()
        {
            Toggle.onValueChanged.AddListener(ValueChanged);

            if (invokeChangeEventOnStart)
            {
                // Invoking onValueChanged also runs ValueChanged, because the listener was added
                // above. That fires the on/off events, which may run a second time in the block
                // below.
                Toggle.onValueChanged.Invoke(Toggle.isOn);
            }

            if (invokeStateEventOnStart)
            {
                if (Toggle.isOn)
                {
                    onToggleOn.Invoke();
                }
                else
                {
                    onToggleOff.Invoke();
                }
            }

            SetAnimatorParameter(Toggle.isOn);
        }

        /// <summary>
        /// OnEnable reapplies the flag because the animator parameter is not set while the object
        /// is inactive, and the animator can lose its state when disabled.
        /// </summary>
        private void OnEnable()
        {
            SetAnimatorParameter(Toggle.isOn);
        }

        /// <inheritdoc />
        public void OnPointerEnter(PointerEventData eventData)
        {
            // If we're registering the load from actual mouse hover, let's ignore the simulated hover after a click on mobile devices
            if (eventData.pointerId < 0 && wasTouched)
            {
                // This uses the field directly, so it relies on Start having cached the toggle.
                toggle.OnPointerExit(eventData);
                wasTouched = false;
            }
        }

        /// <inheritdoc />
        public void OnPointerClick(PointerEventData eventData)
        {
            // Touch input uses non-negative pointer ids, mouse input uses negative ones
            if (eventData.pointerId >= 0)
            {
                wasTouched = true;
            }
        }

        private void ValueChanged(bool value)
        {
            if (value)
            {
                onToggleOn.Invoke();
            }
            else
            {
                onToggleOff.Invoke();
            }

            SetAnimatorParameter(value);
        }

        /// <summary>
        /// Sets the animation parameter on the animator of the UI toggle.
        /// </summary>
        private void SetAnimatorParameter(bool value)
        {
            // Inactive objects are skipped because animator parameters cannot be set on a disabled
            // animator.
            if (!setAnimatorBoolOnValueChange || !gameObject.activeInHierarchy)
            {
                return;
            }

            if (Animator == null)
            {
                // The option is turned off permanently once no Animator is found, so the lookup is
                // not repeated on every change.
                setAnimatorBoolOnValueChange = false;

                return;
            }

            Animator.SetBool(animatorBoolParameterHash, value);
        }
    }
}
