/*
 * Steps an integer held in an InputField: Awake wires optional up and down buttons to the step
 * methods, which parse the text, add or subtract one and write it back, and SetInteractable
 * switches all three controls together.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.Art.UI
{
    public class IntSelector : MonoBehaviour
    {
        [SerializeField]
        private InputField input;

        [SerializeField]
        private Button upButton;

        [SerializeField]
        private Button downButton;

        /// <summary>
        /// Mirrors the last value given to SetInteractable, starting true; it is not read back from
        /// the controls.
        /// </summary>
        private bool interactable = true;

        public bool Interactable
        {
            get { return interactable; }
            set { SetInteractable(value); }
        }

        private void Awake()
        {
            if (input == null) input = GetComponentInChildren<InputField>();

            if (upButton) upButton.onClick.AddListener(IncrementValue);
            if (downButton) downButton.onClick.AddListener(DecrementValue);
        }

        public void IncrementValue()
        { 
           // int.Parse throws on empty or non-numeric text, and at int.MaxValue the unchecked
           // increment wraps to int.MinValue.
           int newInt =  int.Parse(input.text);
           newInt += 1;
           input.text = newInt.ToString();
           input.OnDeselect(null);
        }
        public void DecrementValue()
        {
            int newInt = int.Parse(input.text);
            newInt -= 1;
            input.text = newInt.ToString();
            input.OnPointerEnter(null);
        }

        public void SetInteractable(bool toggle)
        {
            input.interactable = toggle;
            if (upButton) upButton.interactable = toggle;
            if (downButton) downButton.interactable = toggle;
            interactable = toggle;
        }
      

    }
}
