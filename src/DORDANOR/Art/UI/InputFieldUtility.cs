/*
 * Tracks the last accepted text of an InputField and restores it when an edit ends empty while
 * preventFromEmpty is set. It can also deselect the field when Enter, keypad Enter or Escape is
 * released while the field is selected. Derived validators override OnEndEdit, and the listeners
 * are bound to the virtual methods, so those overrides run.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DORDANOR.Art.UI
{
    [RequireComponent(typeof(InputField))]
    public class InputFieldUtility : MonoBehaviour
    {

        [SerializeField] private bool deselectOnEnterOrEscape = false;
        public bool preventFromEmpty;

        protected InputField inputField;
        protected string previousText;

        protected virtual void Awake()
        {
            inputField = GetComponentInChildren<InputField>();
            previousText = inputField.text;

            inputField.onEndEdit.AddListener(OnEndEdit);
            inputField.onValueChanged.AddListener(OnValueChanged);

        }
        protected virtual void Update()
        {
            if (deselectOnEnterOrEscape)
            {
                if (EventSystem.current.currentSelectedGameObject == this.gameObject)
                {
                    if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter) || Input.GetKeyUp(KeyCode.Escape))
                    {
                        EventSystem.current.SetSelectedGameObject(null);
                    }
                }
            }
        }

        protected virtual void OnValueChanged(string input)
        {
            // A change that arrives while this object is not selected, such as text set from code,
            // is handled as a finished edit so that it is checked too.
            if (EventSystem.current.currentSelectedGameObject != this.gameObject)
            {
                OnEndEdit(input);
                return;
            }


        }

        protected virtual void OnEndEdit(string input)
        {
            if (preventFromEmpty && string.IsNullOrEmpty(input))
            {
                inputField.text = previousText;
                return;
            }

            previousText = input;
        }
    }
}
