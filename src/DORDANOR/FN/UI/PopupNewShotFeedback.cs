/*
 * Collects feedback on a shot: an author, a color code, an optional quick comment picked from a
 * dropdown and free text. Awake fills the quick dropdown from a JSON file in the user's Documents
 * settings folder, creating that file from a Resources asset when it is missing. Awake also wires
 * every input to ValidateInput. The window's right button is enabled only when both the author and
 * the combined feedback text are non-empty.
 */
using DORDANOR.UI;
using DORDANOR.Utilities.Singletons;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Assets.Source.GameObjects;
using System.IO;
using Assets.DataType;

namespace DORDANOR.FN.UI {
    public class PopupNewShotFeedback : DORDANOR.Art.UI.UIPopupContent {

		[Header("Popup")]
		[SerializeField] private InputField authorInput;
		[SerializeField] private CommentColorCodeDropdown colorCodeDropdown;
		[SerializeField] private UIDropdown quickFeedbackDropdown;
		[SerializeField] private InputField additionalFeedbackInput;
		[SerializeField] private ScrollRect additionalFeedbackScrollRect;

		[HideInInspector]
		public string author { get { return authorInput.text; } set { authorInput.text = value; } }

		[HideInInspector]
		public Color color {
			get {
				return colorCodeDropdown != null ? colorCodeDropdown.SelectedColor : Comment.DefaultColor;
			}
		}

		[HideInInspector]
		private string quickFeedback {
			get {
				return quickFeedbackDropdown.SelectedItems[0].Text;
			}
		}

		[HideInInspector]
		public string feedback {
			// Joins the quick comment and the free text with a blank line, and item 0 of the quick
			// dropdown counts as no choice. For example, quick item Good plus text More gives
			// Good, two newlines, then More; item 0 with empty text gives an empty string.
			get {

				string feedback = string.Empty;

				if(!quickFeedbackDropdown.SelectedIndexes.Contains(0)) {
					feedback = quickFeedback;
				}

				if(!string.IsNullOrEmpty(additionalFeedbackInput.text)) {
					if(!string.IsNullOrEmpty(feedback)) {
						feedback += "\n\n";
					}
					feedback += additionalFeedbackInput.text;
				}

				return feedback;
			}
		}

		private void Awake() {

			string path = "";
			string fileName = "QuickFeedback.json";
			
			// accessing Documents folder path -
			path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "\\FN\\Expert\\Settings\\";
			
			if (!Directory.Exists(path))
					Directory.CreateDirectory(path);
			
			// On first run the bundled copy is written out, and from then on the Documents file is
			// what gets read, so edits to it change the presets.
			if (!File.Exists(path + fileName)) {
				// if the file doesn't exists, we'll assume resources folder has a copy for it
				TextAsset txt = (TextAsset)Resources.Load("QuickComments/QuickComments");
				System.IO.Directory.CreateDirectory(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "\\FN\\Expert");
				File.WriteAllText(path + fileName, txt.text);
			}
			
			string _json = File.ReadAllText(path + fileName);

			ZALDATODataTypeJSON root = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_ARRAY);
			root.Parse(_json);

			for(int i = 0; i < root.mJSONNode.Count; i++)
			{
				ZALDATODataTypeJSON textItem = new ZALDATODataTypeJSON();
				textItem.mJSONNode = root.mJSONNode[i];

				// Each element of the top-level JSON array contributes the string under its
				// Comment key as one dropdown item, in array order.
				string comment = (string)textItem.getValueById("Comment", typeof(string));
				
				quickFeedbackDropdown.AddItem(comment, false, true);
			}

			authorInput.onValueChanged.AddListener(
				(string value) => {
					ValidateInput();
				}
			);

			quickFeedbackDropdown.OnSelectedIndexesChanged.AddListener(
				(List<int> value) => {
					ValidateInput();
				}
			);

			additionalFeedbackInput.onValueChanged.AddListener(
				(string value) => {
					ValidateInput();
				}
			);
		}

		public override void OnReset() {

			base.OnReset();

			author = string.Empty;
			additionalFeedbackInput.text = string.Empty;
			colorCodeDropdown.Dropdown.SelectItem(0, true);
			// Selecting item 0 returns the quick dropdown to its no-choice state, which the
			// feedback getter leaves out.
			quickFeedbackDropdown.SelectItem(0, true);
			additionalFeedbackScrollRect.verticalNormalizedPosition = 1;
		}

		public override void OnOpen() {
			
			base.OnOpen();

			ValidateInput();
		}

		private void ValidateInput() {
			window.rightButton.interactable = !string.IsNullOrEmpty(author) && !string.IsNullOrEmpty(feedback);
		}
	}
}
