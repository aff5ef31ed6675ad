/*
 * Drives one pooled row of a folder browser tree, either a folder or a file. Initialize binds the
 * row to a FolderBrowser and sets its indent, icon and toggles. Opening a folder's accordion
 * toggle calls Populate once, which asks the browser to fill folderContainer with child rows from
 * the browser's FolderEntryPool. SetSelection mirrors the row's selection into the browser's
 * SelectedFolderEntries list. OnDeactivateFromPool returns child rows to the pool and wipes all
 * per-use state, so Initialize must run again after each activation.
 */
using DORDANOR.Art.UI;
using DORDANOR.Utilities.ObjectPooling;
using DORDANOR.Utilities.Singletons;
using Microsoft.Win32;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DORDANOR.FN.UI {
	public class FolderBrowserEntry : MonoBehaviour, IObjectPoolObject {

		/// <summary>
		/// Pixels of left padding per hierarchy level; Initialize multiplies it by the indent
		/// level.
		/// </summary>
		[SerializeField] private int indentAmount = 20;

		[SerializeField] private Toggle accordianToggle;
		[SerializeField] private Toggle selectionToggle;
		[SerializeField] private Image iconImage;
		[SerializeField] private Text nameText;
		[SerializeField] private HorizontalLayoutGroup indentLayoutGroup;

		[Header("FOLDER")]
		[SerializeField] private Sprite folderOpenSprite;
		[SerializeField] private Sprite folderClosedSprite;
		[SerializeField] private RectTransform folderContainer;
		[SerializeField] private LayoutElement folderLayoutElement;
		[SerializeField] private RectTransform arrow;
		[SerializeField] private CanvasGroup arrowCanvasGroup;
		[SerializeField] private GameObject folderOptions;
		[SerializeField] private Button newFolderButton;
		[SerializeField] private Button removeFolderButton;

		[Header("FILE")]
		[SerializeField] private Sprite fileSprite;

		private FolderBrowser browser;

		private string path;
		public string Path {
			get { return path; } set { path = value; }
		}

		private int hierarchyLevel;
		private bool lowestLevelFolder = true;

		/// <summary>
		/// True once Populate has asked the browser for this folder's children, so collapsing and
		/// reopening the accordion does not rebuild them.
		/// </summary>
		private bool isPopulated;
		public bool IsPopulated { get { return isPopulated; } }

		private bool isSelected;

		private void Awake() {

			// destroys originally placed prefab instances in project to be pooled
			if(folderContainer != null) {
				// Destroy is deferred to the end of the frame, so childCount stays constant and a
				// forward loop reaches every child.
				for(int i = 0; i < folderContainer.childCount; i++) {
					Destroy(folderContainer.GetChild(i).gameObject);
				}
			}

			if(accordianToggle != null) {
				accordianToggle.onValueChanged.AddListener(OnAccordian);
			}

			if(newFolderButton != null) {
				newFolderButton.onClick.AddListener(() => {
					browser.OpenNewFolderPopup(this);
				});
			}

			if(removeFolderButton != null) {
				removeFolderButton.onClick.AddListener(() => {
					browser.OpenRemoveFolderPopup(this);
				});
			}
		}

		public void OnActivateFromPool() {

		}

		public void OnDeactivateFromPool() {

			// Child rows go back to the shared pool rather than being destroyed. The loop runs
			// backward so indices stay valid if returning a row detaches it from the container.
			if(browser != null && folderContainer != null && browser.FolderEntryPool != null) {
				for(int i = folderContainer.childCount - 1; i >= 0; i--) {
					browser.FolderEntryPool.Deactivate(folderContainer.GetChild(i).gameObject, 0f);
				}
			}

			if(accordianToggle != null) {
				accordianToggle.isOn = false;
			}

			if(selectionToggle != null) {
				// The group is left first, or it keeps its last row on and SetSelection(false) never runs.
				selectionToggle.group = null;
				selectionToggle.isOn = false;
				// Drops the SetSelection listener added by Initialize so a reused row does not
				// register it twice.
				selectionToggle.onValueChanged.RemoveAllListeners();
			}

			// Unlists the row from the browser's FolderEntries so a pooled, inactive row is not
			// counted among live entries.
			if(browser != null && browser.FolderEntries.Contains(this)) {
				browser.FolderEntries.Remove(this);
			}

			browser = null;
			path = null;
			hierarchyLevel = 0;
			lowestLevelFolder = true;
			isPopulated = false;
			isSelected = false;
		}

		public void Initialize(FolderBrowser folderBrowser, string name, string path, int indentLevel, bool isFolder) {

			if(folderBrowser == null) {
				return;
			}

			browser = folderBrowser;
			this.path = path;

			if(nameText != null) {
				nameText.text = name;
			}

			hierarchyLevel = indentLevel;

			if(indentLayoutGroup != null) {
				// For example, indentLevel 3 with indentAmount 20 gives 60 pixels of left padding.
				indentLayoutGroup.padding.left = indentLevel * indentAmount;
			}

			if(arrow != null) {
				arrow.gameObject.SetActive(isFolder);
			}

			if(folderOptions != null) {
				folderOptions.SetActive(browser.AllowFolderEditing);
			}

			if(accordianToggle != null) {
				accordianToggle.enabled = isFolder;
			}

			if(isFolder) {

				if(selectionToggle != null) {

					// Folders are selectable only in LocalSessionFolders mode; in other modes
					// their checkbox is shown but cannot be clicked.
					bool interactable = browser.Mode == FolderBrowser.BrowserMode.LocalSessionFolders;

					selectionToggle.interactable = interactable;
					selectionToggle.onValueChanged.AddListener(SetSelection);

					// In single-selection mode the shared toggle group lets only one row be on at
					// a time; turning another row on switches this one off through SetSelection.
					if(interactable && !browser.AllowMultipleSelections) {
						selectionToggle.group = browser.SelectedToggleGroup;
					}
				}

				if(iconImage != null) {
					if(folderClosedSprite != null) {
						iconImage.sprite = folderClosedSprite;
					}
					else {
						iconImage.sprite = null;
					}
				}
			}
			else {

				if(selectionToggle != null) {
					selectionToggle.interactable = true;
					selectionToggle.onValueChanged.AddListener(SetSelection);

					if(!browser.AllowMultipleSelections) {
						selectionToggle.group = browser.SelectedToggleGroup;
					}
				}


				if(iconImage != null) {
					if(fileSprite != null) {
						iconImage.sprite = fileSprite;
					}
					else {
						iconImage.sprite = null;
					}
				}
			}

			if(iconImage != null) {
				iconImage.gameObject.SetActive(iconImage.sprite != null);
			}
		}

		public void Populate() {

			// Cleared first so the flag stays false when there is no browser to populate from.
			isPopulated = false;

			if(browser != null && folderContainer != null && browser.FolderEntryPool != null) {
				for(int i = folderContainer.childCount - 1; i >= 0; i--) {
					browser.FolderEntryPool.Deactivate(folderContainer.GetChild(i).gameObject, 0f);
				}
			}

			if(browser != null) {
				// The browser fills folderContainer with this folder's contents and receives the
				// row's own level for indenting them.
				browser.PopulateDirectory(path, folderContainer, hierarchyLevel);
				isPopulated = true;
			}
		}

		public void SetSelection(bool isSelected) {

			// State and the browser's list change only on a real transition, so repeated calls
			// with the same value do nothing, including the one triggered by setting isOn below.
			// The Contains checks keep the list free of duplicates.
			if(!this.isSelected && isSelected == true) {

				this.isSelected = true;

				if(browser != null && !browser.SelectedFolderEntries.Contains(this)) {
					browser.SelectedFolderEntries.Add(this);
				}
			}
			else if(this.isSelected && !isSelected) {

				this.isSelected = false;

				if(browser != null && browser.SelectedFolderEntries.Contains(this)) {
					browser.SelectedFolderEntries.Remove(this);
				}
			}

			if(selectionToggle != null) {
				selectionToggle.isOn = isSelected;
			}
		}

		private void OnAccordian(bool value) {

			if(value) {

				if(!isPopulated) {
					Populate();
				}

				if(iconImage != null && folderOpenSprite != null) {
					iconImage.sprite = folderOpenSprite;
				}

				if(folderLayoutElement != null) {
					// A value of -1 unsets the preferred and minimum heights, so the expanded
					// container takes its flexible share; zeroing all three when collapsed hides
					// the children.
					folderLayoutElement.flexibleHeight = 1;
					folderLayoutElement.preferredHeight = -1;
					folderLayoutElement.minHeight = -1;
				}

				if(arrow != null) {
					// Turns the arrow a quarter-turn clockwise when open; identity restores it
					// when closed.
					arrow.localRotation = Quaternion.Euler(new Vector3(0, 0, -90));
				}
			}
			else {
				
				if(iconImage != null && folderClosedSprite != null) {
					iconImage.sprite = folderClosedSprite;
				}

				if(folderLayoutElement != null) {
					folderLayoutElement.flexibleHeight = 0;
					folderLayoutElement.preferredHeight = 0;
					folderLayoutElement.minHeight = 0;
				}

				if(arrow != null) {
					arrow.localRotation = Quaternion.identity;
				}
			}
		}
	}
}
