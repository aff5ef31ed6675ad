/*
 * Lists folders as pooled entry rows under a container, and in one mode also session files, and
 * creates or deletes folders through prompt and alert popups. Populate clears the rows and fills
 * the top level from one of two places: the sessions folder under the user's Documents, or the
 * logical drives. PopulateDirectory takes any parent container and hierarchy level, so deeper
 * levels can be added under other rows. folderEntries tracks every row created since the last
 * clear. Each of the two popup fields holds at most one open popup, which UpdateLocalization
 * relabels while it stays open.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Assets.Source.GameObjects;
using DORDANOR.Art.UI;
using DORDANOR.Utilities.ObjectPooling;
using DORDANOR.Utilities.Singletons;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace DORDANOR.FN.UI
{
  public class FolderBrowser : MonoBehaviour
  {
    [SerializeField]
    private FolderBrowser.BrowserMode mode;

    [SerializeField]
    private bool allowFolderEditing;

    [SerializeField]
    private bool allowMultipleSelections;

    [SerializeField]
    private ToggleGroup selectedToggleGroup;

    [SerializeField]
    private GameObject folderOptionsContainer;

    [SerializeField]
    private Button newFolderButton;
    
    [SerializeField]
    private RectTransform folderEntryContainer;
    
    /// <summary>
    /// Preset from which FolderEntryPool obtains its pool of row objects.
    /// </summary>
    [SerializeField]
    private ObjectPoolPreset folderEntry;

    /// <summary>
    /// Every row created by PopulateDirectory since the last clear, across all hierarchy levels.
    /// </summary>
    private List<FolderBrowserEntry> folderEntries = new List<FolderBrowserEntry>();
    
    private List<FolderBrowserEntry> selectedFolderEntries = new List<FolderBrowserEntry>();

    private ObjectPool folderEntryPool;

    private UIPopupPrompt newFolderPopup;

    private UIPopupAlert removeFolderPopup;

    public FolderBrowser.BrowserMode Mode
    {
      get
      {
        return this.mode;
      }
    }

    public List<FolderBrowserEntry> FolderEntries
    {
      get
      {
        return this.folderEntries;
      }
    }

    public List<FolderBrowserEntry> SelectedFolderEntries
    {
      get
      {
        return this.selectedFolderEntries;
      }
    }

    public ToggleGroup SelectedToggleGroup
    {
      get
      {
        return this.selectedToggleGroup;
      }
    }

    public bool AllowFolderEditing
    {
      get
      {
        return this.allowFolderEditing;
      }
    }

    public bool AllowMultipleSelections
    {
      get
      {
        return this.allowMultipleSelections;
      }
    }

    public ObjectPool FolderEntryPool
    {
      get
      {
        // Fetched lazily. It stays null while no container is assigned, and Clear and AddFolder
        // then skip returning rows to the pool.
        if (this.folderEntryPool == null && this.folderEntryContainer != null)
        {
          this.folderEntryPool = ScriptableObjectSingleton<ObjectPoolManager>.Instance.GetObjectPoolFromPreset(this.folderEntry);
        }

        return this.folderEntryPool;
      }
    }

    private string SessionsPath
    {
      get
      {
        // Resolves to FN\Expert\Sessions inside the user's Documents folder. Awake creates it, and
        // AddFolder uses it as the root when no entry is given.
        return System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "\\FN\\Expert\\Sessions";
      }
    }

    private void Awake()
    {
      LocalizationManager.OnLocalizeEvent += this.UpdateLocalization;

      // The pool field is always unset at this point, so any rows placed in the container
      // beforehand are removed. Object.Destroy is deferred to the end of the frame, so childCount
      // stays the same and the forward loop reaches every child.
      if (this.folderEntryPool == null && this.folderEntryContainer != null)
      {
        for (int index = 0; index < this.folderEntryContainer.childCount; ++index)
        {
          UnityEngine.Object.Destroy(this.folderEntryContainer.GetChild(index).gameObject);
        }
      }

      if (this.folderOptionsContainer != null)
      {
        // The folder options are shown only when folder editing is allowed.
        this.folderOptionsContainer.SetActive(this.allowFolderEditing);
      }

      if (this.newFolderButton != null)
      {
        this.newFolderButton.onClick.AddListener(() => this.OpenNewFolderPopup(null));
      }

      if (Directory.Exists(this.SessionsPath))
      {
        return;
      }
      
      // CreateDirectory also creates any missing parent folders, so the full path exists
      // afterwards.
      Directory.CreateDirectory(this.SessionsPath);
    }

    private void OnDestroy()
    {
      LocalizationManager.OnLocalizeEvent -= this.UpdateLocalization;
    }

    public void Clear()
    {
      if (this.FolderEntryPool != null)
      {
        // Walks from the last child so that, if deactivating a row takes it out of the container,
        // the indices still to visit do not shift.
        for (int index = this.folderEntryContainer.childCount - 1; index >= 0; --index)
        {
          this.FolderEntryPool.Deactivate(this.folderEntryContainer.GetChild(index).gameObject);
        }
      }

      this.folderEntries.Clear();
      this.selectedFolderEntries.Clear();
    }

    public void Populate()
    {
      this.Clear();

      // Local mode lists the sessions folder. System mode passes null, which makes
      // PopulateDirectory list the drives instead.
      switch (this.mode)
      {
        case FolderBrowser.BrowserMode.LocalSessionFolders:
          this.PopulateDirectory(this.SessionsPath, this.folderEntryContainer);
          break;

        case FolderBrowser.BrowserMode.SystemSessionFiles:
          this.PopulateDirectory(null, this.folderEntryContainer);
          break;
      }
    }

    public void ClearSelected()
    {
      // Runs from the end so that, if deselecting an entry removes it from selectedFolderEntries,
      // the entries still to visit keep their indices.
      for (int index = this.selectedFolderEntries.Count - 1; index >= 0; --index)
      {
        FolderBrowserEntry folderEntry = this.selectedFolderEntries[index];

        if (folderEntry != null)
        {
          folderEntry.SetSelection(false);
        }
      }
    }
    
    public void SetSelectedFolderEntries(List<FolderBrowserEntry> selectedEntries)
    {
      this.ClearSelected();

      if (selectedEntries == null)
      {
        return;
      }

      for (int index = 0; index < selectedEntries.Count; ++index)
      {
        FolderBrowserEntry folderEntry = selectedEntries[index];

        // Only rows this browser currently lists are selected; nulls and entries it does not hold
        // are ignored.
        if (folderEntry != null && this.folderEntries.Contains(folderEntry))
        {
          folderEntry.SetSelection(true);
        }
      }
    }

    /// <summary>
    /// hierarchyLevel is the parent's level, so the default of -1 puts top-level rows at level 0.
    /// </summary>
    public void PopulateDirectory(string parentDirectory, Transform parentContainer, int hierarchyLevel = -1)
    {
      if (parentContainer == null)
      {
        return;
      }

      // With no directory given, the logical drives are listed instead.
      bool listDrives = string.IsNullOrEmpty(parentDirectory);
      string[] directories = !listDrives ? Directory.GetDirectories(parentDirectory) : Directory.GetLogicalDrives();

      foreach (string directory in directories)
      {
        // A drive that is not ready fails this check and gets no row.
        if (Directory.Exists(directory))
        {
          GameObject gameObject = this.FolderEntryPool.Activate(true, parentContainer, Vector3.zero, Vector3.zero);

          if (gameObject == null)
          {
            // A missing row or component ends the whole listing, not only this entry, so later
            // folders and files get no rows.
            return;
          }

          FolderBrowserEntry component = gameObject.GetComponent<FolderBrowserEntry>();

          if (component == null)
          {
            return;
          }

          // Drives keep their full root name, while folders show only their last segment, e.g.
          // D:\Sessions\Range shows as Range. The final true marks the row as a folder.
          component.Initialize(this, listDrives ? directory : Path.GetFileName(directory), directory, hierarchyLevel + 1, true);
          this.folderEntries.Add(component);
        }
      }

      // Files are added only in system mode and only inside a folder, never at drive level. They
      // come after all of that folder's subfolders.
      if (!listDrives && this.mode == FolderBrowser.BrowserMode.SystemSessionFiles)
      {
        foreach (string file in Directory.GetFiles(parentDirectory))
        {
          if (file.EndsWith(".shotfile.xml") || file.EndsWith(".shotfile.json"))
          {
            GameObject gameObject = this.FolderEntryPool.Activate(true, parentContainer, Vector3.zero, Vector3.zero);

            if (gameObject == null)
            {
              return;
            }

            FolderBrowserEntry component = gameObject.GetComponent<FolderBrowserEntry>();

            if (component == null)
            {
              return;
            }

            // GetFileNameWithoutExtension strips only the last extension, so range.shotfile.json
            // shows as range.shotfile. The false marks the row as a file.
            component.Initialize(this, Path.GetFileNameWithoutExtension(file), file, hierarchyLevel + 1, false);
            this.folderEntries.Add(component);
          }
        }
      }
    }

    public void AddFolder(FolderBrowserEntry folderBrowserEntry, string newFolderName)
    {
      int num = 1;
      // A null entry means the new folder goes into the sessions root.
      string path = (folderBrowserEntry == null ? this.SessionsPath : folderBrowserEntry.Path) + "\\" + newFolderName;
      string basePath = path;

      // Appends a counter until the name is free, always to the base path. With Range and Range
      // (1) existing, the new folder becomes Range (2).
      while (Directory.Exists(path))
      {
        path = basePath + " (" + num++ + ")";
      }

      Directory.CreateDirectory(path);

      // For the root, the top level is rebuilt the same way Clear followed by PopulateDirectory
      // would do it, always from the sessions folder whatever the mode.
      if (folderBrowserEntry == null)
      {
        if (this.FolderEntryPool != null)
        {
          for (int index = this.folderEntryContainer.childCount - 1; index >= 0; --index)
          {
            this.FolderEntryPool.Deactivate(this.folderEntryContainer.GetChild(index).gameObject);
          }
        }

        this.folderEntries.Clear();
        this.selectedFolderEntries.Clear();
        this.PopulateDirectory(this.SessionsPath, this.folderEntryContainer);
      }
      else
      {
        // A parent that is not populated is left alone; only an already populated entry
        // repopulates to show the new folder.
        if (!folderBrowserEntry.IsPopulated)
        {
          return;
        }

        folderBrowserEntry.Populate();
      }
    }

    public void RemoveFolder(FolderBrowserEntry folderEntry)
    {
      if (folderEntry == null)
      {
        return;
      }

      // The recursive flag deletes the folder together with all its files and subfolders.
      Directory.Delete(folderEntry.Path, true);

      if (this.FolderEntryPool == null)
      {
        return;
      }

      // The row goes back to the pool after the folder is gone from disk.
      this.FolderEntryPool.Deactivate(folderEntry.gameObject);
    }

    public void OpenNewFolderPopup(FolderBrowserEntry folderBrowserEntry)
    {
      // Closing any prompt still open keeps at most one new-folder prompt at a time.
      if (this.newFolderPopup != null)
      {
        MonoBehaviourSingleton<UIPopupManager>.Instance.Close(this.newFolderPopup);
      }

      UIPopupContent content = MonoBehaviourSingleton<UIPopupManager>.Instance.Request("Prompt");
      this.newFolderPopup = content as UIPopupPrompt;

      // Nothing opens if the popup manager returns no content or content of another type.
      if (this.newFolderPopup == null)
      {
        return;
      }

      this.newFolderPopup.window.headerLabel = ScriptLocalization.ScriptAccess.NEW_FOLDER;
      this.newFolderPopup.window.leftButtonLabel = ScriptLocalization.ScriptAccess.CANCEL;
      this.newFolderPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.CREATE;
      this.newFolderPopup.label = ScriptLocalization.ScriptAccess.FOLDER_NAME.ToUpper();
      this.newFolderPopup.placeholder = ScriptLocalization.ScriptAccess.ENTER_FOLDER_NAME;
      // The input text is read when the right button is clicked, not when the popup is built. The
      // captured entry picks the parent folder, or the sessions root when it is null.
      this.newFolderPopup.window.onRightButtonClick.AddListener(() => this.AddFolder(folderBrowserEntry, this.newFolderPopup.inputField.text));
      // Clearing the field on close stops UpdateLocalization from writing to a closed popup.
      this.newFolderPopup.window.onClose.AddListener(() => this.newFolderPopup = null);
      MonoBehaviourSingleton<UIPopupManager>.Instance.Open(this.newFolderPopup);
    }

    public void OpenRemoveFolderPopup(FolderBrowserEntry folderBrowserEntry)
    {
      if (folderBrowserEntry == null)
      {
        return;
      }

      if (this.removeFolderPopup != null)
      {
        MonoBehaviourSingleton<UIPopupManager>.Instance.Close(this.removeFolderPopup);
      }

      UIPopupContent content = MonoBehaviourSingleton<UIPopupManager>.Instance.Request("Alert");
      this.removeFolderPopup = content as UIPopupAlert;

      if (this.removeFolderPopup == null)
      {
        return;
      }

      this.removeFolderPopup.message = ScriptLocalization.ScriptAccess.SURE_DELETE_FOLDER;
      this.removeFolderPopup.window.headerLabel = ScriptLocalization.ScriptAccess.REMOVE_FOLDER;
      this.removeFolderPopup.window.leftButtonLabel = ScriptLocalization.ScriptAccess.NO;
      this.removeFolderPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.YES;
      // Deletion runs only from the right button; the captured entry names the folder to delete.
      this.removeFolderPopup.window.onRightButtonClick.AddListener(() => this.RemoveFolder(folderBrowserEntry));
      this.removeFolderPopup.window.onClose.AddListener(() => this.removeFolderPopup = null);
      MonoBehaviourSingleton<UIPopupManager>.Instance.Open(this.removeFolderPopup);
    }

    private void UpdateLocalization()
    {
      // Repeats the labels set when each popup opened, for whichever popups are still open.
      if (this.newFolderPopup != null)
      {
        this.newFolderPopup.window.headerLabel = ScriptLocalization.ScriptAccess.NEW_FOLDER;
        this.newFolderPopup.window.leftButtonLabel = ScriptLocalization.ScriptAccess.CANCEL;
        this.newFolderPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.CREATE;
        this.newFolderPopup.label = ScriptLocalization.ScriptAccess.FOLDER_NAME.ToUpper();
        this.newFolderPopup.placeholder = ScriptLocalization.ScriptAccess.ENTER_FOLDER_NAME;
      }

      if (this.removeFolderPopup == null)
      {
        return;
      }

      this.removeFolderPopup.message = ScriptLocalization.ScriptAccess.SURE_DELETE_FOLDER;
      this.removeFolderPopup.window.headerLabel = ScriptLocalization.ScriptAccess.REMOVE_FOLDER;
      this.removeFolderPopup.window.leftButtonLabel = ScriptLocalization.ScriptAccess.NO;
      this.removeFolderPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.YES;
    }

    /// <summary>
    /// LocalSessionFolders shows the folders under the sessions path. SystemSessionFiles starts at
    /// the drives and also shows .shotfile.xml and .shotfile.json files.
    /// </summary>
    public enum BrowserMode
    {
      LocalSessionFolders,
      SystemSessionFiles
    }
  }
}
