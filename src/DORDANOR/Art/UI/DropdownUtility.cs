/*
 * Runs per-item UnityEvents for a Dropdown. On each value change, every configured entry whose
 * index matches the new value fires onSelect, and every entry matching the previous value fires
 * onUnselect. Start subscribes and then replays the current value, so the initial item's onSelect
 * runs. With deselectOnItemSelection on, each change clears the EventSystem selection and sets a
 * flag. Update then uses that flag to clear the selection once more on a later frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DORDANOR.Art.UI
{
    [RequireComponent(typeof(Dropdown))]
    public class DropdownUtility : MonoBehaviour
    {
        private Dropdown dropdown;
        [SerializeField] private bool deselectOnItemSelection = true;

        [SerializeField] private ItemEvents[] itemSelectionEvents;

        /// <summary>
        /// Starts at -1, so the replay in Start fires no onUnselect unless an entry uses index -1.
        /// </summary>
        private int previousSelection = -1;

        private bool focus = false;


        [System.Serializable] class SelectionChangeEvent : UnityEngine.Events.UnityEvent<bool> { }

        [System.Serializable]
        private class ItemEvents
        {
            public int itemIndex;
            public UnityEngine.Events.UnityEvent onSelect;
            public UnityEngine.Events.UnityEvent onUnselect;
        }


        void Start()
        {
            this.dropdown = GetComponentInChildren<Dropdown>();
            dropdown.onValueChanged.AddListener(Selection);
            dropdown.onValueChanged.Invoke(dropdown.value);
        }

        void Update()
        {
            if (focus && deselectOnItemSelection)
            {
                // The match is by name, not by reference, so any selected object with this
                // object's name is cleared. The flag then resets, so this happens once per change.
                if (EventSystem.current && EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.name == this.gameObject.name)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                    focus = false;
                }
            }
        }

        void Selection(int selectionIndex)
        {
            if (deselectOnItemSelection)
            {
                focus = true;
                EventSystem.current.SetSelectedGameObject(null);
            }

            int count = itemSelectionEvents.Length;

            if (count > 0)
            {
                // Entries with duplicate indexes each fire. If the new value equals the previous
                // one, that entry fires onSelect and then onUnselect.
                for (int i = 0; i < count; i++)
                {
                    if (itemSelectionEvents[i].itemIndex == selectionIndex)
                    {
                        itemSelectionEvents[i].onSelect.Invoke();
                    }
                    if (itemSelectionEvents[i].itemIndex == previousSelection)
                    {
                        itemSelectionEvents[i].onUnselect.Invoke();
                    }
                }
            }

            previousSelection = selectionIndex;
        }
    }
}
