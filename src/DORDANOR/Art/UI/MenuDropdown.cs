/*
 * Shows a content object as a dropdown driven by a Toggle. Turning the toggle on activates the
 * content and a full-screen blocker; turning it off hides both. Awake gives the content its own
 * canvas at sort order 4001 and builds the blocker under the outermost parent canvas at 4000. The
 * content therefore draws and takes clicks above the blocker, while clicks elsewhere hit the
 * blocker, which runs onBlockerClose and closes the dropdown. Awake ends in the closed state.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DORDANOR.Art.UI
{
    [RequireComponent(typeof(Toggle))]
    public class MenuDropdown : MonoBehaviour
    {
        [SerializeField] private GameObject content;

        [HideInInspector] public Toggle toggle;

        // Cache

        private Canvas contentCanvas;

        private GameObject blocker;
        private Button blockerButton;
        [SerializeField] private Color blockerColor = Color.clear;
        [SerializeField] private UnityEvent onBlockerClose;

        private void Awake()
        {
            toggle = GetComponent<Toggle>();
            toggle.isOn = false;
            toggle.onValueChanged.AddListener(ToggleDropdown);

            InitializeContent();

            CreateBlocker(blockerColor);

            toggle.onValueChanged.Invoke(toggle.isOn);
            CloseDropdown();
        }

        public void ToggleDropdown(bool value)
        {
            blocker.SetActive(value);

            if (!value)
            {
                content.SetActive(false);
            }
            else
            {
                content.SetActive(true);
                contentCanvas.overridePixelPerfect = false;
                contentCanvas.overrideSorting = true;
                contentCanvas.sortingOrder = 4001;
            }

            // When this is called from the toggle's own event, nothing changes. When it is called
            // directly, such as from the blocker, it syncs the toggle, whose change event then
            // runs this method again with the same value.
            toggle.isOn = value;
        }

        public void CloseDropdown()
        {
            ToggleDropdown(false);
        }

        private void InitializeContent()
        {
            contentCanvas = content.AddComponent<Canvas>();
            contentCanvas.overridePixelPerfect = false;
            contentCanvas.overrideSorting = true;
            contentCanvas.sortingOrder = 4001;

            content.AddComponent<GraphicRaycaster>();
        }


        private void CreateBlocker(Color color)
        {
            blocker = new GameObject(content.name + "DropdownBlocker");

            RectTransform rt = blocker.AddComponent<RectTransform>();

            blocker.transform.SetParent(GetRootCanvas().transform, false);
            rt.SetAsLastSibling();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            // Anchors from 0 to 1 with no size offset stretch the blocker over the whole root
            // canvas.
            rt.sizeDelta = Vector2.zero;

            // The image, even when clear, gives the button a graphic for the raycaster to hit.
            blocker.AddComponent<Image>().color = color;

            blockerButton = blocker.AddComponent<Button>();

            blockerButton.transition = Selectable.Transition.None;

            blockerButton.onClick.AddListener(delegate ()
            {
                onBlockerClose.Invoke();
                CloseDropdown();
            });

            Canvas canvas = blocker.AddComponent<Canvas>();
            canvas.overridePixelPerfect = false;
            canvas.overrideSorting = true;
            canvas.sortingOrder = 4000;

            blocker.AddComponent<GraphicRaycaster>();

            blocker.SetActive(false);
        }

        private Canvas GetRootCanvas()
        {
            Canvas[] list = transform.GetComponentsInParent<Canvas>();

            if (list == null || list.Length == 0)
            {
                return null;
            }

            // GetComponentsInParent lists canvases from this object upward, so the last entry is
            // the outermost canvas.
            return list[list.Length - 1];
        }
    }
}
