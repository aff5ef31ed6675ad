/*
 * Restricts an InputField to decimal numbers. While typing, a character filter allows digits, one
 * leading minus and one dot. OnEndEdit parses the finished text, clamps it to the optional bounds,
 * rounds it if asked and writes it back. The accepted text becomes previousText, which rejected
 * entries restore.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.Art.UI
{
    public class InputFieldValidatorDecimal : InputFieldUtility
    {
        [Space(10)]
        [SerializeField] private bool useMinimumValue;
        [SerializeField] private float minimumValue;
        [SerializeField] private bool useMaximumValue;
        [SerializeField] private float maximumValue = 999;

        [SerializeField] private bool roundToDecimalPlace;
        [SerializeField] private int decimalPlaces = 2;


        protected override void Awake()
        {
            base.Awake();
            inputField.characterValidation = InputField.CharacterValidation.Decimal;
            inputField.onValidateInput += delegate (string input, int charIndex, char addedChar) { return OnValidateInput(input, charIndex, addedChar); };
        }

        /// <summary>
        /// Returning '\0' drops the typed character.
        /// </summary>
        char OnValidateInput(string input, int charIndex, char addedChar)
        {
            if (addedChar >= '0' && addedChar <= '9')
            {
                return addedChar;
            }

            if (addedChar == '-')
            {
                // True when a non-empty selection starts at position 0, so an existing leading
                // minus would be replaced rather than doubled. Example: with "-5", the caret at 0
                // and nothing selected, a second minus is refused.
                bool minusSelected = Mathf.Min(inputField.selectionAnchorPosition, inputField.selectionFocusPosition) == 0 && inputField.selectionAnchorPosition != inputField.selectionFocusPosition;
                if ((charIndex == 0 || inputField.caretPosition == 0 || inputField.selectionFocusPosition == 0) && (!input.StartsWith("-") || minusSelected))
                {
                    if (!useMinimumValue || (useMinimumValue && minimumValue < 0))
                    {
                        return addedChar;
                    }
                }
            }

            if (addedChar == '.')
            {
                if (input.Contains("."))
                {
                    int idx = input.IndexOf('.');
                    // A second dot is allowed only when a non-empty selection runs from a focus at
                    // or before the dot to an anchor at or after it, so the old dot is
                    // overwritten. Example: "1.25" has its dot at 1, and selecting backwards from
                    // 3 to 0 passes.
                    if (inputField.selectionFocusPosition <= idx && inputField.selectionAnchorPosition >= idx && inputField.selectionFocusPosition != inputField.selectionAnchorPosition)
                    {
                        return addedChar;
                    }
                }
                else
                {
                    return addedChar;
                }
            }

            return '\0';
        }

        protected override void OnEndEdit(string input)
        {
            if (input == "-" || input == ".")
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

            // Invariant culture matches the '.' separator that the validator allows, whatever the
            // system locale. Other text that cannot be parsed, such as "-." or a number beyond a
            // float, restores the previous text too.
            float value;
            if (!float.TryParse(input, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                inputField.text = previousText;
                return;
            }

            // The minimum is checked first; the maximum only applies when the minimum did not
            // clamp.
            if (useMinimumValue && value < minimumValue)
            {
                value = minimumValue;
            }
            else if (useMaximumValue && value > maximumValue)
            {
                value = maximumValue;
            }

            if (roundToDecimalPlace)
            {
                value = Round(value, decimalPlaces);
            }

            // Written in invariant culture so the dot survives the next parse.
            inputField.text = value.ToString(CultureInfo.InvariantCulture);
            previousText = inputField.text;
        }

        private static float Round(float value, int digits)
        {
            // Scales by 10^digits, rounds to the nearest whole number and scales back. Example:
            // 3.14159 with 2 digits gives 314.159, then 314, then 3.14. Mathf.Round takes the even
            // neighbour on an exact half.
            float mult = Mathf.Pow(10.0f, (float)digits);
            return Mathf.Round(value * mult) / mult;
        }
    }
}
