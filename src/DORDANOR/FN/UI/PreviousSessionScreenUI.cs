/*
 * Lists saved shot-session files found under a sessions folder in the user's Documents, lets the
 * user move them into a selected list, and starts a saved training run from that list. Entries for
 * both lists come from one object pool; a list entry and its selected copy stay linked through
 * originalEntry, so removing the copy gives the list entry its click back. Filter edits only take
 * effect on Apply, which hides list entries and snapshots the filter state that Cancel restores.
 * Each popup is held in a field that blocks a second copy and is cleared when that popup closes. A
 * device download runs as a chain of coroutines that ends by writing a new shot file and adding it
 * to the list.
 */
using Assets.Source.Data;
using Assets.Source.Managers.DeviceManager;
using DORDANOR.Art.UI;
using DORDANOR.UI;
using DORDANOR.Utilities.Coroutines;
using DORDANOR.Utilities.ObjectPooling;
using DORDANOR.Utilities.Singletons;
using I2.Loc;
using ScriptLocalization = I2.Loc.ScriptLocalization.ScriptAccess;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.FN.UI
{
    /// <summary>
    /// OnInitialized wires everything once; OnOpened rebuilds the local list each time the screen
    /// is shown and OnClosed resets sorting, filters and pooled entries.
    /// </summary>
    public class PreviousSessionScreenUI : UIComponent
    {
        #region Variables

        [SerializeField]
        [Header("HEADER")]
        private Button applicationSettingsButton;
        /// <summary>
        /// Shooter text as of the last Apply; Cancel writes it back into the input field.
        /// </summary>
        private string prevShooterFilter = "";
        /// <summary>
        /// Folder selection as of the last Apply, refilled only when the folder filter is on;
        /// Cancel hands it back to the folder browser.
        /// </summary>
        private List<FolderBrowserEntry> prevFolderFilter = new List<FolderBrowserEntry>();

        [SerializeField]
        [Header("FOOTER")]
        private Button cancelButton;

        [SerializeField]
        private Button openSelectedButton;

        [Header("LOCAL SESSIONS")]
        [SerializeField]
        private RectTransform localSessionsContainer;
        [SerializeField]
        private GameObject localSessionsNoFilesFound;
        [SerializeField]
        private Toggle localSessionsFileName;
        [SerializeField]
        private Toggle localSessionsFileNameSort;
        [SerializeField]
        private Toggle localSessionsShooterNameSort;
        [SerializeField]
        private Toggle localSessionsDateSort;
        [SerializeField]
        private MenuDropdown filterDropdown;
        [SerializeField]
        private Toggle masterFolderFilter;
        [SerializeField]
        private Toggle masterShooterFilter;
        [SerializeField]
        private InputField shooterFilter;
        [SerializeField]
        private FolderBrowser folderBrowser;
        [SerializeField]
        private Button filterResetButton;
        [SerializeField]
        private Button filterCancelButton;
        [SerializeField]
        private Button filterApplyButton;

        [Header("SELECTED SESSIONS")]
        [SerializeField]
        private RectTransform selectedSessionsContainer;
        [SerializeField]
        private GameObject selectedSessionsInstructions;
        [SerializeField]
        private Toggle selectedSessionsFileName;
        [SerializeField]
        private Toggle selectedSessionsFileNameSort;
        [SerializeField]
        private Toggle selectedSessionsShooterNameSort;
        [SerializeField]
        private Toggle selectedSessionsDateSort;
        [SerializeField]
        private Button downloadFromExpertButton;
        [SerializeField]
        private Button loadFromSystemButton;

        [SerializeField]
        [Space(15)]
        private ObjectPoolPreset previousSessionEntry;
        /// <summary>
        /// Master filter toggle states as of the last Apply; Cancel restores them so an unapplied
        /// edit is dropped.
        /// </summary>
        private bool prevMasterFolderFilter = false;
        private bool prevMasterShooterFilter = false;

        /// <summary>
        /// Filled only by the PreviousSessionEntryPool getter; the methods that take or return
        /// entries use this field directly.
        /// </summary>
        private ObjectPool previousSessionEntryPool;
        private ObjectPool PreviousSessionEntryPool
        {
            get
            {
                // The pool is fetched once and cached; while either container is unassigned the
                // getter returns null and tries again on the next read.
                if (previousSessionEntryPool == null)
                {
                    if (localSessionsContainer != null && selectedSessionsContainer != null)
                    {
                        previousSessionEntryPool = ObjectPoolManager.Instance.GetObjectPoolFromPreset(previousSessionEntry);
                    }
                }
                return previousSessionEntryPool;
            }
        }

        /// <summary>
        /// Sessions live in an EVDEVIA\Expert\Sessions folder under the user's Documents. The
        /// folder is created on initialization if it is missing.
        /// </summary>
        private string SessionsPath
        {
            // Built on every read as the Documents folder plus a fixed relative path joined with
            // backslashes.
            get
            {
                string SavedSessionsPath = Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "\\FN\\Expert\\Sessions";
                return SavedSessionsPath;
            }
        }

        /// <summary>
        /// Each popup field is non-null only while that popup is open: its opener returns early
        /// when it is set, and an onClose listener sets it back to null.
        /// </summary>
        private PopupSaveSession savePopup;
        private UIPopupAlert fileExistsPopup;
        private UIPopupAlert noSessionsOnDevicePopup;
        private UIPopupProgress downloadPopup;
        private PopupDownloadShots loadFromSystemPopup;
        #endregion

        #region UIComponent virtual functions
        /// <summary>
        /// Unsubscribes the handlers OnInitialized added; the device manager is checked first
        /// because its singleton may no longer exist at teardown.
        /// </summary>
        private void OnDestroy()
        {
            LocalizationManager.OnLocalizeEvent -= UpdateLocalization;
            if (MonoBehaviourSingleton<DeviceManager>.Instance != null)
            {
                MonoBehaviourSingleton<DeviceManager>.Instance.OnDeviceStatusChanged -= OnDeviceStatusChanged;
            }
        }
        /// <summary>
        /// Runs once: subscribes to language and device changes, wires all buttons and sort
        /// toggles, clears any entries placed in the containers, makes sure the sessions folder
        /// exists, then closes the screen.
        /// </summary>
        protected override void OnInitialized()
        {
            LocalizationManager.OnLocalizeEvent += UpdateLocalization;
            MonoBehaviourSingleton<DeviceManager>.Instance.OnDeviceStatusChanged += OnDeviceStatusChanged;

            if (applicationSettingsButton != null)
            {
                applicationSettingsButton.onClick.AddListener(() => {
                    MonoBehaviourSingleton<UIManager>.Instance.OpenScreen(UIManager.UIScreen.ApplicationSettings);
                });
            }

            if (cancelButton != null)
            {
                cancelButton.onClick.AddListener(() => {
                    MonoBehaviourSingleton<UIManager>.Instance.OpenScreen(UIManager.UIScreen.MainMenu);
                });
            }

            if (openSelectedButton != null)
            {
                openSelectedButton.onClick.AddListener(OnOpenSelected);
                // Open stays disabled until OnEntryAdd or DownloadShotFilesFromSystem puts an
                // entry in the selected list.
                openSelectedButton.interactable = false;
            }

            filterResetButton.onClick.AddListener(() => {
                OnFilterReset();
            });
            // UnityEvent listeners run in the order they were added, so the Cancel and Apply
            // buttons update filter state first and close the dropdown second; Reset leaves the
            // dropdown open.
            filterCancelButton.onClick.AddListener(() => {
                OnFilterCancel();
            });
            filterCancelButton.onClick.AddListener(() => {
                filterDropdown.CloseDropdown();
            });
            filterApplyButton.onClick.AddListener(() => {
                OnFilterApply();
            });
            filterApplyButton.onClick.AddListener(() => {
                filterDropdown.CloseDropdown();
            });

            downloadFromExpertButton.onClick.AddListener(() =>
            {
                OpenSavePopup();
            });

            if (loadFromSystemButton != null)
            {
                loadFromSystemButton.onClick.AddListener(() => {
                    OpenLoadFromSystemPopup();
                });
            }

            // For every sort toggle, on means descending and off means ascending; each change
            // re-sorts only the container that toggle belongs to.
            localSessionsFileNameSort.onValueChanged.AddListener(delegate (bool descending) {
                if (descending)
                {
                    SortChildrenByFileNameD(localSessionsContainer);
                }
                else
                {
                    SortChildrenByFileNameA(localSessionsContainer);
                }
            });
            localSessionsShooterNameSort.onValueChanged.AddListener(delegate (bool descending) {
                if (descending)
                {
                    SortChildrenByShooterNameD(localSessionsContainer);
                }
                else
                {
                    SortChildrenByShooterNameA(localSessionsContainer);
                }
            });
            localSessionsDateSort.onValueChanged.AddListener(delegate (bool descending) {
                if (descending)
                {
                    SortChildrenByDateD(localSessionsContainer);
                }
                else
                {
                    SortChildrenByDateA(localSessionsContainer);
                }
            });

            selectedSessionsFileNameSort.onValueChanged.AddListener(delegate (bool descending) {
                if (descending)
                {
                    SortChildrenByFileNameD(selectedSessionsContainer);
                }
                else
                {
                    SortChildrenByFileNameA(selectedSessionsContainer);
                }
            });
            selectedSessionsShooterNameSort.onValueChanged.AddListener(delegate (bool descending) {
                if (descending)
                {
                    SortChildrenByShooterNameD(selectedSessionsContainer);
                }
                else
                {
                    SortChildrenByShooterNameA(selectedSessionsContainer);
                }
            });
            selectedSessionsDateSort.onValueChanged.AddListener(delegate (bool descending) {
                if (descending)
                {
                    SortChildrenByDateD(selectedSessionsContainer);
                }
                else
                {
                    SortChildrenByDateA(selectedSessionsContainer);
                }
            });


            // Destroy is deferred until the end of the frame, so childCount does not shrink during
            // the loop and every child is removed.
            DestroyChildren(localSessionsContainer);
            DestroyChildren(selectedSessionsContainer);
            selectedSessionsInstructions.SetActive(true);

            // Created up front so the first DirectorySearch on open has a folder to list.
            if (!Directory.Exists(SessionsPath))
            {
                Directory.CreateDirectory(SessionsPath);
            }

            Close();
        }

        /// <summary>
        /// Each time the screen is shown, Open is disabled, the folder browser is refilled and the
        /// local list is rebuilt by scanning the sessions folder.
        /// </summary>
        protected override void OnOpened(bool calledFromOnEnable)
        {
            if(openSelectedButton != null)
            {
                openSelectedButton.interactable = false;
            }
            if (folderBrowser != null)
            {
                folderBrowser.Populate();
            }
            // Files directly in the sessions folder fall back to the shooter name "Unknown"; files
            // in subfolders fall back to the subfolder's name.
            DirectorySearch(SessionsPath, "Unknown");
            // The sort is put off to the end of the frame by CompleteShow, after the newly
            // activated entries are in place.
            MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(CompleteShow());
        }

        /// <summary>
        /// Puts the screen back to its default state so the next open starts with ascending name
        /// sorting, no filters and no entries.
        /// </summary>
        protected override void OnClosed(bool calledFromOnDisable)
        {
            selectedSessionsInstructions.SetActive(true);
            localSessionsFileName.isOn = true;
            // Setting a Toggle's isOn to a different value fires onValueChanged, so a sort toggle
            // that was on runs its ascending sort here.
            localSessionsFileNameSort.isOn = false;
            localSessionsShooterNameSort.isOn = false;
            localSessionsDateSort.isOn = false;
            selectedSessionsFileName.isOn = true;
            selectedSessionsFileNameSort.isOn = false;
            selectedSessionsShooterNameSort.isOn = false;
            selectedSessionsDateSort.isOn = false;
            // Clears the filter controls only; nothing is re-filtered because every entry is
            // returned to the pool below.
            OnFilterReset();

            // Read through the property, so the pool is fetched here if it has not been fetched
            // yet.
            if (PreviousSessionEntryPool != null)
            {
                PreviousSessionEntryPool.DeactivateAll();
            }
        }
        #endregion

        #region Private Functions
        private void OnDeviceStatusChanged()
        {
            // Counts the devices the manager currently holds.
            int numDevices = MonoBehaviourSingleton<DeviceManager>.Instance.Devices.Count;

            if (downloadFromExpertButton != null)
            {
                // Download is allowed only with exactly one device, for example 1 gives enabled
                // while 0 or 2 give disabled.
                downloadFromExpertButton.interactable = (numDevices == 1);
            }
        }

        /// <summary>
        /// Takes an entry from the pool under parent and wires its click by mode: Add selects,
        /// Remove unselects, and Deselect clears every listener. The pool's deactivation clears a
        /// returned entry's listeners, so each entry starts with none.
        /// </summary>
        PreviousSessionEntry AddPreviousSession(PreviousSessionEntry.Mode previousSessionMode, string dir, string filePath, string fileName, string shooterName, string date, Transform parent)
        {
            // Reads the backing field rather than the property, so the pool must already have been
            // fetched through PreviousSessionEntryPool.
            GameObject newEntry = previousSessionEntryPool.Activate(true, parent);
            PreviousSessionEntry sessionTargetEntry = newEntry.GetComponent<PreviousSessionEntry>();
            sessionTargetEntry.Initialize(previousSessionMode, dir, filePath, fileName, shooterName, date);

            switch (previousSessionMode)
            {
                case PreviousSessionEntry.Mode.Add:
                    sessionTargetEntry.button.onClick.AddListener(() =>
                    {
                        OnEntryAdd(sessionTargetEntry);
                    });
                    break;
                case PreviousSessionEntry.Mode.Deselect:
                    sessionTargetEntry.button.onClick.RemoveAllListeners();
                    break;
                case PreviousSessionEntry.Mode.Remove:
                    sessionTargetEntry.button.onClick.AddListener(() =>
                    {
                        OnEntryRemove(sessionTargetEntry);
                    });
                    break;
            }

            return sessionTargetEntry;
        }

        /// <summary>
        /// Deactivates only the first local entry whose path is the file's full path, the form the
        /// entries keep. Selected-list copies of that file are not touched.
        /// </summary>
        void RemovePreviousSessionEntry(string filePath)
        {
            // Scans only the local container and stops at the first match; selected-list copies of
            // the same file stay where they are.
            for (int i = 0; i < localSessionsContainer.childCount; i++)
            {
                PreviousSessionEntry child = localSessionsContainer.GetChild(i).GetComponent<PreviousSessionEntry>();
                // The given path is normalized with FileInfo.FullName before comparing, so a
                // relative or differently written path still matches an entry built from a full
                // path.
                if (child.path == new FileInfo(filePath).FullName)
                {
                    previousSessionEntryPool.Deactivate(child.gameObject);
                    break;
                }
            }
        }

        /// <summary>
        /// Used only during initialization to empty both containers of whatever children they start
        /// with.
        /// </summary>
        void DestroyChildren(Transform parent)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Destroy(parent.GetChild(i).gameObject);
            }
        }
        /// <summary>
        /// Walks dir and all its subfolders depth first, adding a local entry in Add mode for each
        /// session file; parentDir is the fallback shooter name for files in dir.
        /// </summary>
        void DirectorySearch(string dir, string parentDir)
        {
            try
            {
                string[] files = Directory.GetFiles(dir);
                for (int i = 0; i < files.Length; i++)
                {
                    FileInfo myFileInfo = new FileInfo(files[i]);
                    // Files pass when their name contains ".shotfile"; FileInfo.Extension includes
                    // the leading dot.
                    if (myFileInfo.Name.Contains(".shotfile") || myFileInfo.Extension == "xml" || myFileInfo.Extension == "XML")
                    {
                        // Drops the ".shotfile" part plus the extension: for
                        // "match.Bob.shotfile.xml" (length 22, extension ".xml"), Remove(22 - 10 -
                        // 4 + 1 = 9) keeps "match.Bob".
                        string fileName = myFileInfo.Name.Remove(myFileInfo.Name.Length - 10 - myFileInfo.Extension.Length + 1);
                        string shooterName = parentDir;

                        // A dot left in the name splits off the text after the last dot as the
                        // shooter name, so "match.Bob" gives file name "match" and shooter "Bob".
                        if (fileName.Contains('.'))
                        {
                            shooterName = fileName.Substring(fileName.LastIndexOf('.') + 1);
                            fileName = fileName.Remove(fileName.LastIndexOf('.'));
                        }

                        // A shooter name read from inside the file wins over both the folder
                        // fallback and the name taken from the file name.
                        string newShooterName = ShotFile.ReadShooterName(myFileInfo.FullName);
                        if (!string.IsNullOrEmpty(newShooterName))
                        {
                            shooterName = newShooterName;
                        }

                        // Dates are stored as text in "MM/dd/yyyy  HH:mm" with two spaces, the
                        // exact form the date sorts parse back; both places must change together.
                        AddPreviousSession(
                            PreviousSessionEntry.Mode.Add, dir, myFileInfo.FullName, fileName, shooterName, myFileInfo.LastWriteTime.ToString("MM/dd/yyyy  HH:mm"), localSessionsContainer
                        );
                    }
                }

                // Subfolders are searched after this folder's files, each with its own folder name
                // as the fallback shooter name.
                string[] dirs = Directory.GetDirectories(dir);
                for (int i = 0; i < dirs.Length; i++)
                {
                    string currDir = dirs[i];
                    string currParentDir = Path.GetFileName(currDir);
                    DirectorySearch(currDir, currParentDir);
                }
            }
            catch (System.Exception ex)
            {
                // A failure while listing is only logged; files and subfolders after the failure
                // point in this folder are skipped, but the caller's search goes on.
                Debug.Log(ex.Message);
            }

            // Runs at the end of every recursive call, so the outermost call sets the final state:
            // with no entries the empty-list message shows and the filter dropdown is locked.
            if (localSessionsContainer.childCount > 0)
            {
                localSessionsNoFilesFound.SetActive(false);
                filterDropdown.toggle.interactable = true;
            }
            else
            {
                localSessionsNoFilesFound.SetActive(true);
                filterDropdown.toggle.interactable = false;
            }
        }

        /// <summary>
        /// Moves a local entry into the selected list: the local one switches to Deselect mode and
        /// a Remove-mode copy is added with a link back to it.
        /// </summary>
        private void OnEntryAdd(PreviousSessionEntry curEntry)
        {
            curEntry.SetMode(PreviousSessionEntry.Mode.Deselect);
            var selectedSessionEntry = AddPreviousSession(PreviousSessionEntry.Mode.Remove, curEntry.dir, curEntry.path, curEntry.FileName, curEntry.ShooterName, curEntry.Date, selectedSessionsContainer);
            // This link is what lets OnEntryRemove give the local entry back its Add behaviour.
            selectedSessionEntry.originalEntry = curEntry;
            if (openSelectedButton != null)
            {
                openSelectedButton.interactable = true;
            }
            selectedSessionsInstructions.SetActive(false);
        }

        /// <summary>
        /// Removes a selected-list entry and, when it came from the local list, returns that local
        /// entry to Add mode with a fresh click listener.
        /// </summary>
        private void OnEntryRemove(PreviousSessionEntry curEntry)
        {
            PreviousSessionEntry originalEntry = curEntry.originalEntry;

            // Entries added by DownloadShotFilesFromSystem have no original entry, so for them
            // only the selected copy is removed.
            if (originalEntry != null)
            {
                originalEntry.SetMode(PreviousSessionEntry.Mode.Add);
                originalEntry.button.onClick.AddListener(() => {
                    OnEntryAdd(originalEntry);
                });
                curEntry.originalEntry = null;
            }

            // The count is checked before the entry goes back to the pool, so 1 means the entry
            // being removed is the last one.
            if (selectedSessionsContainer.childCount == 1)
            {
                openSelectedButton.interactable = false;
                selectedSessionsInstructions.SetActive(true);
            }

            previousSessionEntryPool.Deactivate(curEntry.gameObject);
        }

        /// <summary>
        /// Builds one session per selected entry in their current sibling order and starts a saved
        /// training run with the whole list.
        /// </summary>
        private void OnOpenSelected()
        {
            List<Assets.Source.GameObjects.Session> sessionsForTraining = new List<Assets.Source.GameObjects.Session>();
            for (int i = 0; i < selectedSessionsContainer.childCount; i++)
            {
                PreviousSessionEntry curEntry = selectedSessionsContainer.GetChild(i).GetComponent<PreviousSessionEntry>();

                #region LOADSHOTFILE
                // Each file is read from disk again; the names shown on the entry then replace the
                // session name and the first shooter's name, so every file must yield at least one
                // shooter.
                Assets.Source.GameObjects.Session session = ShotFile.ReadShotFile(curEntry.path);
                session.Name = curEntry.FileName;
                session.Shooters[0].Name = curEntry.ShooterName;
                #endregion

                sessionsForTraining.Add(session);
            }
            MonoBehaviourSingleton<TrainingSessionManager>.Instance.StartTraining(TrainingSessionManager.TrainingSessionMode.Saved, sessionsForTraining);
        }

        /// <summary>
        /// Shows every local entry, then the shooter filter and the folder filter each hide entries
        /// in turn, so a visible entry has to pass both filters that are on.
        /// </summary>
        private void OnFilterApply()
        {
            for (int i = 0; i < localSessionsContainer.childCount; i++)
            {
                localSessionsContainer.GetChild(i).gameObject.SetActive(true);
            }

            if (masterShooterFilter.isOn)
            {
                for (int i = 0; i < localSessionsContainer.childCount; i++)
                {
                    Transform child = localSessionsContainer.GetChild(i);
                    PreviousSessionEntry prevSession = child.GetComponent<PreviousSessionEntry>();
                    if (prevSession != null)
                    {
                        // Matching ignores case and accepts any substring, so filter text "bo"
                        // keeps shooter "Bob"; empty text keeps every entry.
                        if (prevSession.ShooterName.ToLower().Contains(shooterFilter.text.ToLower()))
                        {
                            child.gameObject.SetActive(true);
                        }
                        else
                        {
                            child.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        child.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                // With the shooter filter off, its text is cleared so the snapshot below records
                // no shooter filter.
                shooterFilter.text = "";
            }

            if (masterFolderFilter.isOn)
            {
                // The snapshot and the paths are taken from the browser's current selection before
                // anything is hidden.
                prevFolderFilter.Clear();
                List<string> selectedFolderPaths = new List<string>();
                foreach (FolderBrowserEntry entry in folderBrowser.SelectedFolderEntries)
                {
                    prevFolderFilter.Add(entry);
                    selectedFolderPaths.Add(entry.Path);
                }
                for (int i = 0; i < localSessionsContainer.childCount; i++)
                {
                    Transform child = localSessionsContainer.GetChild(i);
                    // Only entries still visible after the shooter step are checked, which is what
                    // combines the two filters.
                    if (child.gameObject.activeSelf)
                    {
                        PreviousSessionEntry prevSession = child.GetComponent<PreviousSessionEntry>();
                        if (prevSession != null)
                        {
                            bool deactivate = true;
                            foreach (string path in selectedFolderPaths)
                            {
                                // The entry's dir must equal a selected path exactly; an entry in
                                // a subfolder of a selected folder carries the subfolder's path
                                // and is hidden.
                                if (prevSession.dir == path)
                                {
                                    deactivate = false;
                                    break;
                                }
                            }

                            if (deactivate)
                            {
                                child.gameObject.SetActive(false);
                            }
                            else
                            {
                                child.gameObject.SetActive(true);
                            }
                        }
                    }
                }
            }
            else
            {
                prevFolderFilter = new List<FolderBrowserEntry>();
            }

            // Snapshots the applied state for OnFilterCancel.
            prevShooterFilter = shooterFilter.text;
            prevMasterFolderFilter = masterFolderFilter.isOn;
            prevMasterShooterFilter = masterShooterFilter.isOn;
        }
        /// <summary>
        /// Restores the controls to the last applied state without re-filtering, which leaves the
        /// visible entries as they were at the last Apply.
        /// </summary>
        private void OnFilterCancel()
        {
            folderBrowser.SetSelectedFolderEntries(prevFolderFilter);
            shooterFilter.text = prevShooterFilter;
            masterFolderFilter.isOn = prevMasterFolderFilter;
            masterShooterFilter.isOn = prevMasterShooterFilter;
        }
        /// <summary>
        /// Clears the filter controls only; the entries stay as they are until Apply runs.
        /// </summary>
        private void OnFilterReset()
        {
            folderBrowser.ClearSelected();
            shooterFilter.text = "";
            masterFolderFilter.isOn = false;
            masterShooterFilter.isOn = false;
        }
        /// <summary>
        /// Opens the file picker popup; its Load button adds the picked files straight to the
        /// selected list.
        /// </summary>
        void OpenLoadFromSystemPopup()
        {
            if (loadFromSystemPopup != null)
            {
                return;
            }

            // Request can return something other than PopupDownloadShots, in which case the as
            // cast gives null and nothing opens.
            loadFromSystemPopup = MonoBehaviourSingleton<UIPopupManager>.Instance.Request("DownloadShotFiles") as PopupDownloadShots;
            if (loadFromSystemPopup == null)
            {
                return;
            }

            #region UIPopupConfig
            loadFromSystemPopup.window.headerLabel = ScriptLocalization.LOAD_FROM_COMPUTER;
            loadFromSystemPopup.window.leftButtonLabel = ScriptLocalization.CANCEL;
            loadFromSystemPopup.window.rightButtonLabel = ScriptLocalization.LOAD;
            loadFromSystemPopup.window.onRightButtonClick.AddListener(delegate {
                DownloadShotFilesFromSystem(loadFromSystemPopup.GetShotFiles());
            });
            // Clearing the field on close is what allows the popup to be opened again.
            loadFromSystemPopup.window.onClose.AddListener(delegate {
                loadFromSystemPopup = null;
            });
            #endregion

            MonoBehaviourSingleton<UIPopupManager>.Instance.Open(loadFromSystemPopup, false, UIPopupWindow.Animation.Undefined);
        }

        /// <summary>
        /// saveDevice selects one device by DeviceID for the download; the empty default makes the
        /// download run over every device.
        /// </summary>
        void OpenSavePopup(string saveDevice = "")
        {
            if (savePopup != null)
            {
                return;
            }

            savePopup = MonoBehaviourSingleton<UIPopupManager>.Instance.Request("SaveSession") as PopupSaveSession;
            if (savePopup == null)
            {
                return;
            }

            #region UIPopupConfig
            savePopup.window.headerLabel = ScriptLocalization.DOWNLOAD_FROM_FN_EXPERT;
            savePopup.window.leftButtonLabel = ScriptLocalization.CANCEL;
            savePopup.window.rightButtonLabel = ScriptLocalization.DOWNLOAD;
            // The popup supplies the target file path; when a file already exists there, a Replace
            // alert is shown before anything is downloaded.
            savePopup.window.onRightButtonClick.AddListener(delegate {
                string savePath = savePopup.GetSavePath();
                if (ShotFile.DoesShotFileExist(savePath))
                {
                    // While an alert is already open, a further click does nothing.
                    if (fileExistsPopup != null)
                    {
                        return;
                    }

                    fileExistsPopup = MonoBehaviourSingleton<UIPopupManager>.Instance.Request("Alert") as UIPopupAlert;
                    if (fileExistsPopup == null)
                    {
                        return;
                    }

                    #region UIPopupConfig
                    fileExistsPopup.message = ScriptLocalization.FILE_WITH_NAME_ALREADY_EXISTS;
                    fileExistsPopup.window.headerLabel = ScriptLocalization.SAVE_SESSION;
                    fileExistsPopup.window.leftButtonLabel = ScriptLocalization.CANCEL;
                    fileExistsPopup.window.rightButtonLabel = ScriptLocalization.REPLACE;
                    fileExistsPopup.window.onRightButtonClick.AddListener(delegate
                    {
                        // The old file is deleted and its local entry returned to the pool before
                        // the download, so the new entry added after the download does not appear
                        // twice.
                        ShotFile.Delete(savePath);
                        RemovePreviousSessionEntry(savePath);

                        // Runs on the CoroutineManager so the download keeps going after this
                        // popup and screen close.
                        MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(OpenDownloadPopup(savePath, savePopup.shooterName, saveDevice));

                        // The save popup closes only once Replace is chosen; cancelling the alert
                        // leaves it open.
                        MonoBehaviourSingleton<UIPopupManager>.Instance.Close(savePopup);
                    });
                    fileExistsPopup.window.onClose.AddListener(delegate
                    {
                        fileExistsPopup = null;
                    });
                    #endregion

                    MonoBehaviourSingleton<UIPopupManager>.Instance.Open(fileExistsPopup, false, UIPopupWindow.Animation.Undefined);
                }
                else
                {
                    // A new file name starts the download right away over all devices.
                    MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(OpenDownloadPopup(savePath, savePopup.shooterName, ""));

                    MonoBehaviourSingleton<UIPopupManager>.Instance.Close(savePopup);
                }
            });
            savePopup.window.onClose.AddListener(delegate {
                savePopup = null;
            });
            #endregion

            MonoBehaviourSingleton<UIPopupManager>.Instance.Open(savePopup, false, UIPopupWindow.Animation.Undefined);
        }

        /// <summary>
        /// Shows an OK-only alert that no session was found, closing the download progress popup
        /// first if it is still open.
        /// </summary>
        void OpenNoSessionsOnDevicePopup()
        {
            if (noSessionsOnDevicePopup != null)
            {
                return;
            }

            noSessionsOnDevicePopup = MonoBehaviourSingleton<UIPopupManager>.Instance.Request("Alert") as UIPopupAlert;
            if (noSessionsOnDevicePopup == null)
            {
                return;
            }

            #region UIPopupConfig
            noSessionsOnDevicePopup.window.headerLabel = ScriptLocalization.REPLACE;
            noSessionsOnDevicePopup.message = ScriptLocalization.NO_SESSIONS_FOUND;
            noSessionsOnDevicePopup.window.rightButtonLabel = ScriptLocalization.OK;
            // An empty left label gives the alert a single button.
            noSessionsOnDevicePopup.window.leftButtonLabel = string.Empty;
            noSessionsOnDevicePopup.window.onClose.AddListener(delegate 
            {
                noSessionsOnDevicePopup = null;
            });
            #endregion

            if (downloadPopup != null)
            {
                MonoBehaviourSingleton<UIPopupManager>.Instance.Close(downloadPopup, UIPopupWindow.Animation.Undefined);
            }
            MonoBehaviourSingleton<UIPopupManager>.Instance.Open(noSessionsOnDevicePopup, false, UIPopupWindow.Animation.Undefined);
        }

        /// <summary>
        /// Adds files picked from disk straight to the selected list in Remove mode, using the same
        /// name parsing as DirectorySearch with a localized unknown fallback for the shooter name.
        /// </summary>
        void DownloadShotFilesFromSystem(List<string> files)
        {
            foreach (string path in files)
            {
                FileInfo myFileInfo = new FileInfo(path);
                if(myFileInfo.Name.Contains(".shotfile") || myFileInfo.Extension == "xml" || myFileInfo.Extension == "XML")
                {
                    // Same trim as DirectorySearch: "run.Ann.shotfile.xml" (length 20, extension
                    // ".xml") becomes "run.Ann", then file name "run" and shooter "Ann".
                    string fileName = myFileInfo.Name.Remove(myFileInfo.Name.Length-10-myFileInfo.Extension.Length+1);
                    string shooterName = ScriptLocalization.UNKNOWN;

                    if (fileName.Contains('.'))
                    {
                        shooterName = fileName.Substring(fileName.LastIndexOf('.') + 1);
                        fileName = fileName.Remove(fileName.LastIndexOf('.'));
                    }

                    string newShooterName = ShotFile.ReadShooterName(myFileInfo.FullName);
                    if (!string.IsNullOrEmpty(newShooterName))
                    {
                        shooterName = newShooterName;
                    }
                    // dir is the path with the file name cut off, keeping the trailing separator,
                    // for example "C:\a\run.shotfile.xml" gives "C:\a\".
                    AddPreviousSession(
                        PreviousSessionEntry.Mode.Remove, path.Remove(path.Length-myFileInfo.Name.Length), myFileInfo.FullName, fileName, shooterName, myFileInfo.LastWriteTime.ToString("MM/dd/yyyy  HH:mm"), selectedSessionsContainer
                    );
                }
            }

            // The check counts the paths given, not the entries that passed the name test.
            if(files.Count > 0)
            {
                openSelectedButton.interactable = true;
                selectedSessionsInstructions.SetActive(false);
            }
        }

        /// <summary>
        /// Every sort detaches all children into a list, sorts it, and re-parents them in order;
        /// SetParent appends each child last, so the sibling order ends up matching the list.
        /// </summary>
        void SortChildrenByFileNameA(Transform sortContainer)
        {
            List<Transform> sessionList = new List<Transform>();
            // Walking backwards keeps the indexes valid while children are being detached.
            for (int i = sortContainer.childCount - 1; i >= 0; i--)
            {
                Transform child = sortContainer.GetChild(i);
                sessionList.Add(child);
                child.SetParent(null);
            }
            // List.Sort is not stable, so entries with equal keys can come back in any order;
            // string.CompareTo uses the current culture.
            sessionList.Sort(delegate (Transform t1, Transform t2) {
                PreviousSessionEntry prevSession1 = t1.GetComponent<PreviousSessionEntry>();
                PreviousSessionEntry prevSession2 = t2.GetComponent<PreviousSessionEntry>();
                return prevSession1.FileName.CompareTo(prevSession2.FileName);
            });

            foreach (Transform child in sessionList)
            {
                child.SetParent(sortContainer);
            }
        }
        void SortChildrenByShooterNameA(Transform sortContainer)
        {
            List<Transform> sessionList = new List<Transform>();
            for (int i = sortContainer.childCount - 1; i >= 0; i--)
            {
                Transform child = sortContainer.GetChild(i);
                sessionList.Add(child);
                child.SetParent(null);
            }
            sessionList.Sort(delegate (Transform t1, Transform t2) {
                PreviousSessionEntry prevSession1 = t1.GetComponent<PreviousSessionEntry>();
                PreviousSessionEntry prevSession2 = t2.GetComponent<PreviousSessionEntry>();
                return prevSession1.ShooterName.CompareTo(prevSession2.ShooterName);
            });

            foreach (Transform child in sessionList)
            {
                child.SetParent(sortContainer);
            }
        }
        void SortChildrenByDateA(Transform sortContainer)
        {

            List<Transform> sessionList = new List<Transform>();
            for (int i = sortContainer.childCount - 1; i >= 0; i--)
            {
                Transform child = sortContainer.GetChild(i);
                sessionList.Add(child);
                child.SetParent(null);
            }
            sessionList.Sort(delegate (Transform t1, Transform t2) {
                PreviousSessionEntry prevSession1 = t1.GetComponent<PreviousSessionEntry>();
                PreviousSessionEntry prevSession2 = t2.GetComponent<PreviousSessionEntry>();
                // Dates are compared as date values read back from their "MM/dd/yyyy  HH:mm" text.
                return DateTime.ParseExact(prevSession1.Date, "MM/dd/yyyy  HH:mm", null).CompareTo(DateTime.ParseExact(prevSession2.Date, "MM/dd/yyyy  HH:mm", null));
            });

            foreach (Transform child in sessionList)
            {
                child.SetParent(sortContainer);
            }
        }

        /// <summary>
        /// Descending sorts run the ascending comparison and then reverse the list.
        /// </summary>
        void SortChildrenByFileNameD(Transform sortContainer)
        {
            List<Transform> sessionList = new List<Transform>();
            for (int i = sortContainer.childCount - 1; i >= 0; i--)
            {
                Transform child = sortContainer.GetChild(i);
                sessionList.Add(child);
                child.SetParent(null);
            }
            sessionList.Sort(delegate (Transform t1, Transform t2) {
                PreviousSessionEntry prevSession1 = t1.GetComponent<PreviousSessionEntry>();
                PreviousSessionEntry prevSession2 = t2.GetComponent<PreviousSessionEntry>();
                return prevSession1.FileName.CompareTo(prevSession2.FileName);
            });
            sessionList.Reverse();

            foreach (Transform child in sessionList)
            {
                child.SetParent(sortContainer);
            }
        }
        void SortChildrenByShooterNameD(Transform sortContainer)
        {
            List<Transform> sessionList = new List<Transform>();
            for (int i = sortContainer.childCount - 1; i >= 0; i--)
            {
                Transform child = sortContainer.GetChild(i);
                sessionList.Add(child);
                child.SetParent(null);
            }
            sessionList.Sort(delegate (Transform t1, Transform t2) {
                PreviousSessionEntry prevSession1 = t1.GetComponent<PreviousSessionEntry>();
                PreviousSessionEntry prevSession2 = t2.GetComponent<PreviousSessionEntry>();
                return prevSession1.ShooterName.CompareTo(prevSession2.ShooterName);
            });
            sessionList.Reverse();

            foreach (Transform child in sessionList)
            {
                child.SetParent(sortContainer);
            }
        }
        void SortChildrenByDateD(Transform sortContainer)
        {

            List<Transform> sessionList = new List<Transform>();
            for (int i = sortContainer.childCount - 1; i >= 0; i--)
            {
                Transform child = sortContainer.GetChild(i);
                sessionList.Add(child);
                child.SetParent(null);
            }
            sessionList.Sort(delegate (Transform t1, Transform t2) {
                PreviousSessionEntry prevSession1 = t1.GetComponent<PreviousSessionEntry>();
                PreviousSessionEntry prevSession2 = t2.GetComponent<PreviousSessionEntry>();
                return DateTime.ParseExact(prevSession1.Date, "MM/dd/yyyy  HH:mm", null).CompareTo(DateTime.ParseExact(prevSession2.Date, "MM/dd/yyyy  HH:mm", null));
            });
            sessionList.Reverse();

            foreach (Transform child in sessionList)
            {
                child.SetParent(sortContainer);
            }
        }
        /// <summary>
        /// Sets the same localized texts as the openers on every popup that is currently open; any
        /// text change in an opener must be repeated here.
        /// </summary>
        private void UpdateLocalization()
        {
            if (savePopup != null)
            {
                savePopup.window.headerLabel = ScriptLocalization.DOWNLOAD_FROM_FN_EXPERT;
                savePopup.window.leftButtonLabel = ScriptLocalization.CANCEL;
                savePopup.window.rightButtonLabel = ScriptLocalization.DOWNLOAD;
            }

            if (fileExistsPopup != null)
            {
                fileExistsPopup.message = ScriptLocalization.FILE_WITH_NAME_ALREADY_EXISTS;
                fileExistsPopup.window.headerLabel = ScriptLocalization.SAVE_SESSION;
                fileExistsPopup.window.leftButtonLabel = ScriptLocalization.CANCEL;
                fileExistsPopup.window.rightButtonLabel = ScriptLocalization.REPLACE;
            }

            if (downloadPopup != null)
            {
                downloadPopup.message = ScriptLocalization.DOWNLOADING_SESSION_DONT_DISCONNECT;
                downloadPopup.window.headerLabel = ScriptLocalization.DOWNLOAD_FROM_FN_EXPERT;
            }

            if (noSessionsOnDevicePopup != null)
            {
                noSessionsOnDevicePopup.window.headerLabel = ScriptLocalization.REPLACE;
                noSessionsOnDevicePopup.message = ScriptLocalization.NO_SESSIONS_FOUND;
                noSessionsOnDevicePopup.window.rightButtonLabel = ScriptLocalization.OK;
            }
            if (loadFromSystemPopup != null)
            {
                loadFromSystemPopup.window.headerLabel = ScriptLocalization.LOAD_FROM_COMPUTER;
                loadFromSystemPopup.window.leftButtonLabel = ScriptLocalization.CANCEL;
                loadFromSystemPopup.window.rightButtonLabel = ScriptLocalization.LOAD;
            }
        }
        #endregion

        #region Timers
        /// <summary>
        /// Opens a progress popup, downloads from one device or from each device in turn, waits for
        /// all downloads to finish, then hands off to OnDownloadComplete.
        /// </summary>
        private IEnumerator OpenDownloadPopup(string savePath, string shooterName, string saveDevice = "")
        {
            if (downloadPopup != null)
            {
                yield return null;
            }

            downloadPopup = MonoBehaviourSingleton<UIPopupManager>.Instance.Request("Progress") as UIPopupProgress;
            if (downloadPopup == null)
            {
                yield return null;
            }

            #region UIPopupConfig
            // The progress bar has no known end, so only the task text tells the user how far
            // things are.
            downloadPopup.progressType = UIPopupProgress.ProgressType.LinearUnknown;
            downloadPopup.message = ScriptLocalization.DOWNLOADING_SESSION_DONT_DISCONNECT;
            downloadPopup.window.headerLabel = ScriptLocalization.DOWNLOAD_FROM_FN_EXPERT;
            downloadPopup.taskDescription = GoogleTranslation.TitleCase(ScriptLocalization.DOWNLOADING);
            #endregion

            MonoBehaviourSingleton<UIPopupManager>.Instance.Open(downloadPopup, false, UIPopupWindow.Animation.Undefined);

            // A fixed one-second pause after the popup opens, before any device work starts.
            yield return new WaitForSeconds(1f);

            if (saveDevice != "")
            {
                // Single throws unless exactly one device has this DeviceID.
                var selectedDevice = MonoBehaviourSingleton<DeviceManager>.Instance.Devices.Single(d => d.Value.DeviceInfo.DeviceID == saveDevice).Value;
                string comPort = selectedDevice.ComPort;
                // Each step runs as a coroutine on this component and is followed by polling
                // threadRunning every frame; since that flag is shared DeviceManager state, the
                // steps run one at a time.
                StartCoroutine(MonoBehaviourSingleton<DeviceManager>.Instance.downloadPreviousSessionDLL(comPort));
                while (MonoBehaviourSingleton<DeviceManager>.Instance.threadRunning)
                {
                    yield return new WaitForEndOfFrame();
                }
                StartCoroutine(MonoBehaviourSingleton<DeviceManager>.Instance.downloadTrainingFramesDLL(comPort));
                while (MonoBehaviourSingleton<DeviceManager>.Instance.threadRunning)
                {
                    yield return new WaitForEndOfFrame();
                }
                // The text the training-frame step left in threadStrReturn goes to this device for
                // processing.
                selectedDevice.handleDownloadTrainingFrames(MonoBehaviourSingleton<DeviceManager>.Instance.threadStrReturn);
            }
            else
            {
                // With no device named, each device goes through the same two steps one after
                // another.
                foreach (var device in MonoBehaviourSingleton<DeviceManager>.Instance.Devices)
                {
                    StartCoroutine(MonoBehaviourSingleton<DeviceManager>.Instance.downloadPreviousSessionDLL(device.Value.ComPort));
                    while(MonoBehaviourSingleton<DeviceManager>.Instance.threadRunning)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                    StartCoroutine(MonoBehaviourSingleton<DeviceManager>.Instance.downloadTrainingFramesDLL(device.Value.ComPort));
                    while (MonoBehaviourSingleton<DeviceManager>.Instance.threadRunning)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                    device.Value.handleDownloadTrainingFrames(MonoBehaviourSingleton<DeviceManager>.Instance.threadStrReturn);
                }
            }

            // Waits for UndeterminedProgress to finish before the result is handled.
            yield return UndeterminedProgress(downloadPopup);

            // OnDownloadComplete runs on the CoroutineManager; if starting it throws, the shared
            // DeviceManager flags and session data are reset and the no-sessions alert is shown.
            try
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(OnDownloadComplete(savePath, shooterName));
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
                DeviceManager.dllSuccessResponse = false;
                DeviceManager.dllWaitingResponse = false;
                DeviceManager.dllResponse = "";
                MonoBehaviourSingleton<DeviceManager>.Instance.threadRunning = false;
                MonoBehaviourSingleton<DeviceManager>.Instance.ClearSessionVariables();
                if (downloadPopup != null)
                {
                    MonoBehaviourSingleton<UIPopupManager>.Instance.Close(downloadPopup, UIPopupWindow.Animation.Undefined);
                }
                OpenNoSessionsOnDevicePopup();
            }
        }
        /// <summary>
        /// Sorts the freshly rebuilt local list by file name once the frame has ended.
        /// </summary>
        private IEnumerator CompleteShow()
        {
            yield return new WaitForEndOfFrame();
            SortChildrenByFileNameA(localSessionsContainer);
        }

        /// <summary>
        /// Waits on each device in turn until it is no longer downloading, so it ends only when all
        /// of them are idle; then it shows the completed text for one second.
        /// </summary>
        private IEnumerator UndeterminedProgress(UIPopupProgress progressDialog)
        {
            foreach (var device in MonoBehaviourSingleton<DeviceManager>.Instance.Devices)
            {
                while (device.Value.Downloading)
                {
                    yield return null;
                }
            }
            progressDialog.taskDescription = GoogleTranslation.TitleCase(ScriptLocalization.DOWNLOADING_COMPLETE);
            yield return new WaitForSeconds(1f);

            yield return null;
        }

        /// <summary>
        /// Writes a shot file from the first device holding targets, adds it to the local list,
        /// then clears every device's buffer and reports any disconnect or failure on the progress
        /// popup.
        /// </summary>
        IEnumerator OnDownloadComplete(string savePath, string shooterName)
        {
            bool sessionFound = false;
            foreach (var device in MonoBehaviourSingleton<DeviceManager>.Instance.Devices)
            {
                // Only the first device with targets is written; the loop stops after it.
                if (device.Value.AllTargets.Count != 0)
                {
                    ShotFile.WriteShotFileFromDownload(savePath, shooterName, device.Value);

                    FileInfo newFileInfo = new FileInfo(savePath);
                    // Same trim as DirectorySearch, but the shooter part is dropped and the
                    // shooterName argument is kept, so "day.Bob.shotfile.xml" shows as "day" for
                    // the given shooter.
                    string newFileName = newFileInfo.Name.Remove(newFileInfo.Name.Length - 10 - newFileInfo.Extension.Length + 1);
                    if (newFileName.Contains('.'))
                    {
                        newFileName = newFileName.Remove(newFileName.LastIndexOf('.'));
                    }
                    AddPreviousSession(
                        PreviousSessionEntry.Mode.Add, savePath.Remove(savePath.Length- newFileInfo.Name.Length), newFileInfo.FullName, newFileName, shooterName, newFileInfo.LastWriteTime.ToString("MM/dd/yyyy  HH:mm"), localSessionsContainer
                    );
                    // The device's targets and frames are cleared once written so the same data is
                    // not saved again.
                    device.Value.AllTargets.Clear();
                    device.Value.TrainingFrames.Clear();
                    sessionFound = true;

                    break;
                }
            }

            // With no device holding targets, the alert closes the progress popup and nothing is
            // written.
            if (!sessionFound)
            {
                OpenNoSessionsOnDevicePopup();
                yield break;
            }

            foreach (var device in MonoBehaviourSingleton<DeviceManager>.Instance.Devices)
            {
                // Clear the buffer for the devices
                Coroutine clearBufferRoutine;
                try
                {
                    // The buffer clear is started once per device and tracked so it can be stopped
                    // if the device disconnects.
                    clearBufferRoutine = MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(MonoBehaviourSingleton<DeviceManager>.Instance.ClearAfterDownload());
                }
                catch (Exception ex)
                {
                    Debug.Log(ex.Message);
                    HandleDeviceError();
                    yield break;
                }
                // Polls each frame while the manager reports its worker active; a disconnect seen
                // during the wait stops the clear routine and ends the whole download with a
                // failure message.
                while (MonoBehaviourSingleton<DeviceManager>.Instance.MultiThreadActive)
                {
                    if (MonoBehaviourSingleton<DeviceManager>.Instance.CheckDisconnect())
                    {
                        MonoBehaviourSingleton<CoroutineManager>.Instance.StopCoroutine(clearBufferRoutine);
                        if (downloadPopup != null)
                        {
                            downloadPopup.taskDescription = GoogleTranslation.TitleCase(ScriptLocalization.DEVICE_FAILURE);
                        }
                        yield return new WaitForSeconds(3f);
                        // Handle cleaning of variables before closing the popup.
                        HandleDeviceError();
                        yield break;
                    }
                    yield return new WaitForEndOfFrame();
                }

                // After the worker stops, a reported device failure or connection timeout ends the
                // download the same way.
                if (MonoBehaviourSingleton<DeviceManager>.Instance.CheckDeviceFailure() || MonoBehaviourSingleton<DeviceManager>.Instance.ConnectionTimedOut)
                {
                    if (downloadPopup != null)
                    {
                        downloadPopup.taskDescription = GoogleTranslation.TitleCase(ScriptLocalization.DEVICE_FAILURE);
                    }

                    // Allows popup to be read before closing.
                    yield return new WaitForSeconds(3f);
                    // Handle cleaning of variables before closing the popup.
                    HandleDeviceError();
                    yield break;
                }
            }

            // Reached only when every device's buffer was cleared without failure.
            if (downloadPopup != null)
            {
                MonoBehaviourSingleton<UIPopupManager>.Instance.Close(downloadPopup, UIPopupWindow.Animation.Undefined);
            }
        }
        #endregion

        #region PreviousSession handling

        /// <summary>
        /// Puts the device manager back to idle after a failed download: worker flag off, responses
        /// cleared, progress popup closed, session data and connection threads reset, device
        /// iteration flag off.
        /// </summary>
        void HandleDeviceError ()
        {
            MonoBehaviourSingleton<DeviceManager>.Instance.MultiThreadActive = false;
            MonoBehaviourSingleton<DeviceManager>.Instance.ClearComsResponse();
            if (downloadPopup != null)
            {
                MonoBehaviourSingleton<UIPopupManager>.Instance.Close(downloadPopup, UIPopupWindow.Animation.Undefined);
            }
            MonoBehaviourSingleton<DeviceManager>.Instance.ClearSessionVariables();
            MonoBehaviourSingleton<DeviceManager>.Instance.ResetConnectionThreads();
            DeviceManager.IteratingDevices = false;
            

        }
        #endregion
    }
}
