/*
 * Pooled list row showing one stored session file (file name, shooter, date) with an icon button
 * whose look and tooltip follow a Mode. Initialize sets the mode and data each time a row is
 * reused, and SetMode switches icon, tooltip and interactivity. The localization event re-applies
 * the tooltip text for the current mode when the language changes. Returning a row to the pool
 * strips its click listeners and links, so a reused row keeps no handlers from its last use.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

using DORDANOR.UI;
using DORDANOR.Utilities.ObjectPooling;

namespace DORDANOR.FN.UI
{
    public class PreviousSessionEntry : MonoBehaviour, IObjectPoolObject
    {
        public enum Mode
        {
            Add,
            Remove,
            Deselect,
        }

        public string FileName
        {
            get { return fileNameText.text; }
        }

        public string ShooterName
        {
            get { return shooterNameText.text; }
        }

        public string Date
        {
            get { return dateText.text; }
        }

        /// <summary>
        /// Serialized so the mode chosen in the inspector is applied in Awake; after that it holds
        /// the last mode given to SetMode, which UpdateLocalization reads.
        /// </summary>
        [SerializeField] private Mode entryMode;
        [SerializeField] private Text fileNameText;
        [SerializeField] private Text shooterNameText;
        [SerializeField] private Text dateText;
        [SerializeField] private Image iconImage;

        [SerializeField] private Sprite addSprite;
        [SerializeField] private Sprite removeSprite;

        private UITooltip tooltip;

        [HideInInspector] public Button button;

        public string dir;
        public string path;

        public PreviousSessionEntry originalEntry;

        private void Awake()
        {
            LocalizationManager.OnLocalizeEvent += UpdateLocalization;

            // Both components must be fetched before the SetMode call below, which writes to both,
            // and both are expected on this same object.
            tooltip = GetComponent<UITooltip>();
            button = GetComponent<Button>();
            SetMode(entryMode);
        }

        private void OnDestroy()
        {
            LocalizationManager.OnLocalizeEvent -= UpdateLocalization;
        }
        
        public void SetMode(Mode mode)
        {
            switch (mode)
            {
                case Mode.Add:
                    button.interactable = true;
                    iconImage.sprite = addSprite;
                    tooltip.Text = ScriptLocalization.ScriptAccess.ADD_TO_SELECTED_SESSIONS;
                    break;

                case Mode.Remove:
                    button.interactable = true;
                    iconImage.sprite = removeSprite;
                    tooltip.Text = ScriptLocalization.ScriptAccess.REMOVE_FROM_SELECTED_SESSIONS;
                    break;

                // Deselect only disables the button and drops its listeners; the icon and tooltip
                // of the previous mode stay until a localization update clears the tooltip.
                case Mode.Deselect:
                    button.interactable = false;
                    button.onClick.RemoveAllListeners();
                    break;
            }

            entryMode = mode;
        }

        public void Initialize(Mode previousSessionMode, string dir, string filePath, string fileName, string shooterName, string date)
        {
            SetMode(previousSessionMode);
            this.dir = dir;
            path = filePath;
            fileNameText.text = fileName;
            shooterNameText.text = shooterName;
            dateText.text = date;
        }

        public void OnActivateFromPool()
        {
        }

        public void OnDeactivateFromPool()
        {
            // dir and the three texts are left as they are, since Initialize overwrites them on
            // reuse.
            button.onClick.RemoveAllListeners();

            originalEntry = null;
            path = string.Empty;
        }

        private void UpdateLocalization()
        {
            switch (entryMode)
            {
                case Mode.Add:
                    tooltip.Text = ScriptLocalization.ScriptAccess.ADD_TO_SELECTED_SESSIONS;
                    break;

                case Mode.Remove:
                    tooltip.Text = ScriptLocalization.ScriptAccess.REMOVE_FROM_SELECTED_SESSIONS;
                    break;

                case Mode.Deselect:
                    tooltip.Text = string.Empty;
                    break;
            }
        }
    }
}
