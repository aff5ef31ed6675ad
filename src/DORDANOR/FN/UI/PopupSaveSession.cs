/*
 * Collects a shooter name, a file name and a destination folder, and builds the save path for a
 * session file from them. Update keeps the popup's right button disabled until all three are
 * filled in, which is what lets GetSavePath index the first selected folder. OnOpen fills the
 * folder browser, and OnReset empties both fields and clears the browser.
 */
using UnityEngine;
using UnityEngine.UI;

using DORDANOR.Art.UI;

namespace DORDANOR.FN.UI
{
    public class PopupSaveSession : UIPopupContent
    {
        [HideInInspector]
        public string shooterName
        {
            get { return shooterNameInput.text; }
            set { shooterNameInput.text = value; }
        }

        [HideInInspector]
        public string fileName
        {
            get { return fileNameInput.text; }
            set { fileNameInput.text = value; }
        }

        [Header("Popup")]
        [SerializeField] private FolderBrowser folderBrowser;
        [SerializeField] private InputField shooterNameInput;
        [SerializeField] private InputField fileNameInput;

        /// <summary>
        /// Joins folder and file name; it is a fixed backslash, not the platform separator.
        /// </summary>
        private string pathSeparator = "\\";

        private void Update()
        {
            if (string.IsNullOrEmpty(shooterName) || string.IsNullOrEmpty(fileName) || folderBrowser.SelectedFolderEntries.Count <= 0)
            {
                window.rightButton.interactable = false;
            }
            else
            {
                window.rightButton.interactable = true;
            }
        }

        public override void OnReset()
        {
            base.OnReset();

            if (shooterName != null)
            {
                shooterName = string.Empty;
            }
            if (fileName != null)
            {
                fileName = string.Empty;
            }
            if (folderBrowser != null)
            {
                folderBrowser.Clear();
            }
        }

        public override void OnOpen()
        {
            base.OnOpen();

            if (folderBrowser != null)
            {
                folderBrowser.Populate();
            }
        }

        public string GetSavePath()
        {
            var dirs = folderBrowser.SelectedFolderEntries;
            // A shooter name adds a dot segment: folder "D", file "run1" and shooter "S1" give
            // "D\run1.S1.shotfile.json", and with no shooter the result is "D\run1.shotfile.json".
            var fileDir = !string.IsNullOrEmpty(shooterName) ? "." + shooterName : "";
            return dirs[0].Path + pathSeparator + fileName + fileDir + ".shotfile.json";
        }
    }
}
