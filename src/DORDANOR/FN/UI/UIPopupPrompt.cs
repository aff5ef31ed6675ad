/*
 * Extends the popup content with a text input, an optional message and a label, and can keep the
 * window's right button disabled while the input is empty. The message and label accessors log a
 * warning when their Text reference is missing instead of writing to it. OnOpen resyncs message
 * visibility and button state, and OnReset blanks all texts so the popup can be reused.
 */
using DORDANOR.Art.UI;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.FN.UI
{
  [AddComponentMenu("DORDANOR/UI/Popup Prompt")]
  public class UIPopupPrompt : UIPopupContent
  {
    [SerializeField]
    [Header("Popup")]
    private Text messageText;

    [SerializeField]
    private Text labelText;

    /// <summary>
    /// Cached on first use of placeholder, taken from the input field's placeholder graphic.
    /// </summary>
    private Text placeholderText;

    public InputField inputField;

    public bool disableRightButtonIfEmpty;

    [HideInInspector]
    public string message
    {
      get
      {
        if (messageText == null)
        {
          Debug.LogWarning("Prompt Popup : No message Text defined.");
          return null;
        }

        return messageText.text;
      }
      set
      {
        if (messageText == null)
        {
          Debug.LogWarning("Prompt Popup : No message Text defined.");
        }
        else
        {
          messageText.text = value;
          // An empty message hides its Text object, so the popup shows no blank line.
          messageText.gameObject.SetActive(!string.IsNullOrEmpty(value));
        }
      }
    }

    [HideInInspector]
    public string label
    {
      get
      {
        if (labelText == null)
        {
          Debug.LogWarning("Prompt Popup : No label Text defined.");
          return null;
        }

        return labelText.text;
      }
      set
      {
        if (labelText == null)
        {
          Debug.LogWarning("Prompt Popup : No label Text defined.");
        }
        else
        {
          labelText.text = value;
        }
      }
    }

    [HideInInspector]
    public string placeholder
    {
      get
      {
        if (placeholderText == null)
        {
          this.placeholderText = this.inputField.placeholder.GetComponent<Text>();
        }

        return placeholderText.text;
      }
      set
      {
        if (placeholderText == null)
        {
          this.placeholderText = this.inputField.placeholder.GetComponent<Text>();
        }

        placeholderText.text = value;
      }
    }

    [HideInInspector]
    public string input
    {
      get { return this.inputField.text; }
      set { this.inputField.text = value; }
    }

    private void Awake()
    {
      // The changed value is ignored; OnValueChanged reads the field text itself.
      this.inputField.onValueChanged.AddListener(value => this.OnValueChanged());
    }

    private void OnValueChanged()
    {
      if (!this.disableRightButtonIfEmpty)
      {
        return;
      }

      // With the flag set, an empty field makes the right button non-interactable, and typing one
      // character makes it interactable again.
      this.window.rightButton.interactable = !string.IsNullOrEmpty(this.inputField.text);
    }

    public override void OnOpen()
    {
      base.OnOpen();
      if (this.messageText != null)
      {
        // Recomputes message visibility from the current text on each open.
        this.messageText.gameObject.SetActive(!string.IsNullOrEmpty(this.message));
      }
      // Sets the right button's initial state, since no value change has fired yet.
      this.OnValueChanged();
      // A submit event with no data asks an active, interactable input field to activate, so it
      // takes keyboard focus on opening.
      this.inputField.OnSubmit((UnityEngine.EventSystems.BaseEventData) null);
    }

    public override void OnReset()
    {
      base.OnReset();
      // Assigning an empty message also hides the message Text through its setter.
      this.label = this.message = string.Empty;
      this.inputField.text = string.Empty;
      this.placeholder = string.Empty;
    }
  }
}
