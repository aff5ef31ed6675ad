/*
 * Hosts a FolderBrowser in a popup. Opening fills the browser and resetting clears it.
 * GetShotFiles returns the Path of each selected entry in the order of the browser's selected
 * list, or an empty list when no browser is assigned.
 */
using DORDANOR.Art.UI;
using DORDANOR.Utilities.Singletons;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DORDANOR.UI;
using Assets.Source.GameObjects;
using System.IO;

namespace DORDANOR.FN.UI {
    public class PopupDownloadShots : UIPopupContent
	{
		[SerializeField] private FolderBrowser folderBrowser;

        public override void OnReset() {
            base.OnReset();
			if(folderBrowser != null) {
				folderBrowser.Clear();
			}
        }

		public override void OnOpen() {
            base.OnOpen();
			if(folderBrowser != null) {
				folderBrowser.Populate();
			}
        }

		public List<string> GetShotFiles() {

			List<string> paths = new List<string>();

			if(folderBrowser != null) {
				folderBrowser.SelectedFolderEntries.ForEach((FolderBrowserEntry fe) => {
					paths.Add(fe.Path);
				});
			}

			return paths;
		}
    }
}
