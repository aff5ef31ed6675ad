/*
 * Restricts an InputField to whole numbers. While typing, the character filter allows digits and
 * one leading minus, up to a length limit. OnEndEdit parses the finished text as a long, clamps it
 * to the optional bounds and writes it back as the new previousText. Rejected input restores the
 * previous text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.Art.UI
{
    public class InputFieldValidatorInteger : InputFieldUtility
    {
        [Space(10)]
        [SerializeField] private bool useMinimumValue;
        [SerializeField] private long minimumValue;
        [SerializeField] private bool useMaximumValue;
        [SerializeField] private long maximumValue = 999;

        protected override void Awake()
        {
            base.Awake();
            inputField.characterValidation = InputField.CharacterValidation.Integer;
            inputField.onValidateInput += delegate (string input, int charIndex, char addedChar) { return OnValidateInput(input, charIndex, addedChar); };
        }

        char OnValidateInput(string input, int charIndex, char addedChar)
        {
            // limit to 16 characters
            if ((input.Length - (inputField.selectionAnchorPosition - inputField.selectionFocusPosition)) == 16)
            {
                // Example: 16 characters with nothing selected give 16, so every further character
                // is refused; with 15 characters, the next one is accepted.
                return '\0';
            }

            if (addedChar >= '0' && addedChar <= '9')
            {
                return addedChar;
            }

            if (addedChar == '-')
            {
                // Uses the same minus rule as the decimal validator. A minus is allowed only at
                // the start, only if no minus is already there or a selection from position 0 will
                // replace it, and only when the minimum is unused or negative.
                bool minusSelected = Mathf.Min(inputField.selectionAnchorPosition, inputField.selectionFocusPosition) == 0 && inputField.selectionAnchorPosition != inputField.selectionFocusPosition;
                if ((charIndex == 0 || inputField.caretPosition == 0 || inputField.selectionFocusPosition == 0) && (!input.StartsWith("-") || minusSelected))
                {
                    if (!useMinimumValue || (useMinimumValue && minimumValue < 0))
                    {
                        return addedChar;
                    }
                }
            }

            return '\0';
        }

        protected override void OnEndEdit(string input)
        {
            if (input == "-")
            {
                inputField.text = previousText;
                return;
            }

            if (string.IsNullOrEmpty(input))
            {
                if (preventFromEmpty)
                {
                    inputField.text = previousText;
                }
                return;
            }

            // Other text that cannot be parsed, such as a minus typed before another, restores it
            // too.
            long value;
            if (!long.TryParse(input, out value))
            {
                inputField.text = previousText;
                return;
            }

            // Example: with both bounds on, a minimum of 0 and a maximum of 999, "-5" becomes "0"
            // and "1200" becomes "999".
            if (useMinimumValue && value < minimumValue)
            {
                value = minimumValue;
            }
            else if (useMaximumValue && value > maximumValue)
            {
                value = maximumValue;
            }

            inputField.text = value.ToString();
            previousText = inputField.text;
        }
    }
}
