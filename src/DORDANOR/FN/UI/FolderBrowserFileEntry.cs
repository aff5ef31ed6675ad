/*
 * Holds the path of one file row in a folder browser and takes part in object pooling; returning
 * the row to its pool nulls the path, so a reused row never reports a stale one.
 */
using DORDANOR.Utilities.ObjectPooling;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.FN.UI {
    public class FolderBrowserFileEntry : MonoBehaviour, IObjectPoolObject {

		[SerializeField] private int indentAmount = 20;

		[SerializeField] private Toggle selectionToggle;
		[SerializeField] private Text fileNameText;
		[SerializeField] private HorizontalLayoutGroup indentLayoutGroup;
        
		private string path;
		public string Path { get { return path; } set { path = value; } }

		public void OnActivateFromPool() {

		}

		public void OnDeactivateFromPool() {
			path = null;
		}

		public void Initialize(FolderBrowser folderBrowser, string path, int indentLevel) {

		}
	}
}
