/*
 * Builds the screen where a user sets up a new training session, lists the targets that fit the
 * chosen modes, and uploads the session to every connected device. Settings persist in an XML file
 * under the Common Documents folder. Each time the screen opens it rebuilds the target list,
 * writes that file if it is missing, and reads it back into the widgets. Pressing start opens a
 * progress popup and runs a coroutine. The coroutine saves the settings, builds one Session per
 * device from the public properties, waits on the DeviceManager upload, then either shows a
 * stand-alone confirmation or starts connected training.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Assets.DataType;
using Assets.Source.GameObjects;
using I2.Loc;
using DORDANOR.UI;
using DORDANOR.Art.UI;
using DORDANOR.Utilities.Coroutines;
using DORDANOR.Utilities.ObjectPooling;
using DORDANOR.Utilities.Singletons;
using UnityEngine;
using SessionTrainingMode = Assets.Source.GameObjects.Session.SessionTrainingMode;
using ConnectionMode = Assets.Source.GameObjects.Session.ConnectionMode;

namespace DORDANOR.FN.UI
{
	using Managers = Assets.Source.Managers;
	/// <summary>
	/// Every public property reads its value live from a widget and returns a fixed default when
	/// that widget is not assigned, so SaveSessionSettings, target filtering and the upload all see
	/// the same values.
	/// </summary>
	public class NewSessionScreenUI : UIComponent
	{
		// Components
		[SerializeField, Header("HEADER")] private UnityEngine.UI.Button applicationSettingsButton;

		[SerializeField, Header("FOOTER")] private UnityEngine.UI.Button cancelButton;
		[SerializeField] private UnityEngine.UI.Button startTrainingButton;

		/// <summary>
		/// Pool preset for target entries; TargetEntryPool resolves it into a pool on first use.
		/// </summary>
		[SerializeField, Header("TARGETS")] private ObjectPoolPreset targetEntry;
		[SerializeField] private RectTransform targetEntryContainer;
		/// <summary>
		/// Holds every target entry's toggle, so switching one on switches the others off.
		/// </summary>
		[SerializeField] private UnityEngine.UI.ToggleGroup targetTogglegroup;

		/// <summary>
		/// The dropdowns below are read by UUID, not by index, so their item UUIDs must match the
		/// strings tested in the matching properties.
		/// </summary>
		[SerializeField, Header("SESSION SETTINGS")] private UIDropdown trainingModeDropdown;
		[SerializeField] private UIDropdown connectionModeDropdown;
		[SerializeField] private UIDropdown deviceMountedPositionDropdown;
		[SerializeField] private GameObject simulatedTargetDistanceContainer;
		[SerializeField] private UnityEngine.UI.InputField simulatedTargetDistanceInput;
		[SerializeField] private UIDropdown simulatedTargetDistanceUnitDropdown;
		[SerializeField] private UnityEngine.UI.InputField caliberInput;
		[SerializeField] private UIDropdown caliberUnitDropdown;
		[SerializeField] private GameObject networkingSettingsContainer;
		[SerializeField] private UnityEngine.UI.Toggle networkVisibilityToggle;
		[SerializeField] private GameObject sessionMetadataSettingsContainer;
		[SerializeField] private UnityEngine.UI.InputField sessionNameInput;
		[SerializeField] private GameObject shooterNameContainer;
		[SerializeField] private UnityEngine.UI.InputField shooterNameInput;
		[SerializeField] private UnityEngine.UI.InputField weaponInput;

		// Object pool
		private ObjectPool targetEntryPool;

		// Popup references
		private UIPopupProgress startSessionPopup;
		/// <summary>
		/// The popup fields double as "is open" flags: each open method returns early while its
		/// field is set, and the popup's onClose listener sets the field back to null.
		/// </summary>
		private UIPopupAlert deviceUploadFailurePopup;
		private UIPopupAlert fieldSessionPopup;

		// Properties
		private ObjectPool TargetEntryPool
		{
			// Lazy lookup: when no preset is assigned the property stays null, and
			// PopulateTargets, OnClosed and AddTarget treat that as "nothing to do".
			get
			{
				if (targetEntryPool == null && targetEntry != null)
				{
					// Cached after the first lookup, so later calls reuse the same pool.
					targetEntryPool = ScriptableObjectSingleton<ObjectPoolManager>.Instance.GetObjectPoolFromPreset(targetEntry);
				}

				return targetEntryPool;
			}
		}

		private string SessionSettingsPath
		{
			// The path is joined with backslashes, so it assumes a Windows-style file system;
			// OnInitialized creates the folder if it is absent.
			get { return System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments) + "\\FN\\Expert\\Settings\\"; }
		}

		/// <summary>
		/// Full path of the XML file that SaveSessionSettings writes and LoadSessionSettings reads.
		/// </summary>
		public string SessionSettings
		{
			get { return SessionSettingsPath + "NewSessionSettings.xml"; }
		}

		/// <summary>
		/// PopulateTargets rewrites this folder from bundled resources every time it runs.
		/// </summary>
		private string TargetsPath
		{
			get { return System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments) + "\\FN\\Expert\\Targets\\"; }
		}

		/// <summary>
		/// Search pattern for Directory.GetFiles, so only names ending in ".target.json" are
		/// listed.
		/// </summary>
		public string TargetFiles
		{
			get { return "*.target.json"; }
		}
		/// <summary>
		/// An unassigned dropdown, an empty selection or an unknown UUID all give Marksmanship.
		/// </summary>
		public SessionTrainingMode TrainingMode
		{
			get
			{
				// With nothing selected, target filtering and the saved XML both use Marksmanship.
				if (trainingModeDropdown == null || trainingModeDropdown.SelectedItems == null || trainingModeDropdown.SelectedItems.Count == 0) return SessionTrainingMode.Marksmanship;

				switch (trainingModeDropdown.SelectedItems[0].UUID)
				{
					case "Marksmanship": return SessionTrainingMode.Marksmanship;
					case "Field": return SessionTrainingMode.Field;
					default: return SessionTrainingMode.Marksmanship;
				}
			}
		}

		/// <summary>
		/// Falls back to Connected. The dropdown UUID "Stand-Alone" is not the same as the enum
		/// name StandAlone that SaveSessionSettings writes, so LoadSessionSettings selects the
		/// item by the UUID for that name.
		/// </summary>
		public ConnectionMode ConnectionMode
		{
			get
			{
				if (connectionModeDropdown == null || connectionModeDropdown.SelectedItems == null || connectionModeDropdown.SelectedItems.Count == 0) return ConnectionMode.Connected;

				switch (connectionModeDropdown.SelectedItems[0].UUID)
				{
					case "Connected": return ConnectionMode.Connected;
					case "Stand-Alone": return ConnectionMode.StandAlone;
					default: return ConnectionMode.Connected;
				}
			}
		}

		/// <summary>
		/// Returns the selected item's UUID as is; the upload upper-cases it before storing it on
		/// each device.
		/// </summary>
		public string DeviceMountedPosition
		{
			get
			{
				// "Above" is also the value written to XML when the dropdown is missing.
				if (deviceMountedPositionDropdown == null || deviceMountedPositionDropdown.SelectedItems == null || deviceMountedPositionDropdown.SelectedItems.Count == 0) return "Above";

				return deviceMountedPositionDropdown.SelectedItems[0].UUID;
			}
		}

		public string SimulatedTargetDistance
		{
			get
			{
				// Returned as text; the upload turns it into an int with int.Parse, so a decimal
				// or empty value throws there and goes to the upload failure path.
				if (simulatedTargetDistanceInput == null) return "100";

				return simulatedTargetDistanceInput.text;
			}
		}

		public string SimulatedTargetDistanceUnit
		{
			get
			{
				if (simulatedTargetDistanceUnitDropdown == null || simulatedTargetDistanceUnitDropdown.SelectedItems == null || simulatedTargetDistanceUnitDropdown.SelectedItems.Count == 0) return "yd";

				return simulatedTargetDistanceUnitDropdown.SelectedItems[0].UUID;
			}
		}

		/// <summary>
		/// Parsed with the current culture, and Caliber.ToString in SaveSessionSettings also uses
		/// it, so the saved value reads back the same way.
		/// </summary>
		public float Caliber
		{
			get
			{
				if (caliberInput == null) return 5.56f;

				// Empty or non-numeric text makes float.Parse throw a FormatException out of this
				// getter.
				return float.Parse(caliberInput.text);
			}
		}

		public string CaliberUnit
		{
			get
			{
				if (caliberUnitDropdown == null || caliberUnitDropdown.SelectedItems == null || caliberUnitDropdown.SelectedItems.Count == 0) return "mm";

				return caliberUnitDropdown.SelectedItems[0].UUID;
			}
		}

		/// <summary>
		/// OnOpened resets this toggle to off, so the choice never carries over from an earlier
		/// visit.
		/// </summary>
		public bool SessionNetworkVisibility
		{
			get
			{
				if (networkVisibilityToggle == null) return false;

				return networkVisibilityToggle.isOn;
			}
		}

		/// <summary>
		/// OnOpened clears this field on each open; when it is empty, the upload names the session
		/// after its date.
		/// </summary>
		public string SessionName
		{
			get
			{
				if (sessionNameInput == null) return "";

				return sessionNameInput.text;
			}
		}

		public string ShooterName
		{
			get
			{
				if (shooterNameInput == null) return "";

				return shooterNameInput.text;
			}
		}

		public string Weapon
		{
			get
			{
				if (weaponInput == null) return "";

				return weaponInput.text;
			}
		}

		// Unity methods
		private void OnDestroy()
		{
			// Unsubscribes the handlers added in OnInitialized so the static event and the
			// singleton do not call back into a destroyed screen.
			LocalizationManager.OnLocalizeEvent -= UpdateLocalization;

			// The null check covers a DeviceManager singleton that is already gone at teardown.
			if (MonoBehaviourSingleton<Managers.DeviceManager.DeviceManager>.Instance != null) MonoBehaviourSingleton<Managers.DeviceManager.DeviceManager>.Instance.OnDeviceStatusChanged -= OnDeviceStatusChanged;
		}

		// UIComponent methods
		protected override void OnInitialized()
		{
			// Lets open popups swap their text when the language changes.
			LocalizationManager.OnLocalizeEvent += UpdateLocalization;

			// Unlike OnDestroy, this assumes the DeviceManager singleton already exists when the
			// screen initializes.
			MonoBehaviourSingleton<Managers.DeviceManager.DeviceManager>.Instance.OnDeviceStatusChanged += OnDeviceStatusChanged;

			// Header button jumps to the application settings screen; this screen's state is left
			// as it is.
			if (applicationSettingsButton != null) applicationSettingsButton.onClick.AddListener(() => MonoBehaviourSingleton<UIManager>.Instance.OpenScreen(UIManager.UIScreen.ApplicationSettings));
			if (cancelButton != null) cancelButton.onClick.AddListener(() => MonoBehaviourSingleton<UIManager>.Instance.OpenScreen(UIManager.UIScreen.MainMenu));
			// Wrapped in a lambda because OpenStartSessionPopup takes no arguments and the click
			// event supplies none.
			if (startTrainingButton != null) startTrainingButton.onClick.AddListener(() => OpenStartSessionPopup());

			if (trainingModeDropdown != null) trainingModeDropdown.OnSelectedIndexesChanged.AddListener(OnTrainingModeChanged);

			if (connectionModeDropdown != null) connectionModeDropdown.OnSelectedIndexesChanged.AddListener(OnConnectionModeChanged);

			if (caliberUnitDropdown != null) caliberUnitDropdown.OnSelectedIndexesChanged.AddListener(OnCaliberUnitChanged);

			// Clean up target entries
			for (int i = 0; i < targetEntryContainer.childCount; i++)
			{
				// Unity defers Destroy to the end of the frame, so childCount does not change
				// during this loop and each existing child is visited once.
				Destroy(targetEntryContainer.GetChild(i).gameObject);
			}

			// Directory check
			if (!Directory.Exists(SessionSettingsPath)) Directory.CreateDirectory(SessionSettingsPath);
			// Both folders must exist before OnOpened writes the XML and PopulateTargets lists and
			// writes target files.
			if (!Directory.Exists(TargetsPath)) Directory.CreateDirectory(TargetsPath);

			// The screen starts closed; OnOpened does the real setup whenever it is shown.
			Close(false);
		}

		/// <summary>
		/// The order matters: targets must exist before the XML is saved or loaded, because both
		/// read the entry whose toggle is on.
		/// </summary>
		protected override void OnOpened(bool calledFromOnEnable)
		{
			PopulateTargets();
			// On the first run no XML exists, so the current widget values are written out to make
			// one before loading. SaveSessionSettings stores the UUID of the entry that
			// PopulateTargets switched on, or an empty UUID when no entry is on.
			if (!File.Exists(SessionSettings)) SaveSessionSettings();
			// Loading switches on the saved target entry, and that toggle's listener overwrites
			// the distance fields. The saved distance is then applied again, because the distance
			// is loaded before the target.
			LoadSessionSettings();
			// Network visibility and session name are not kept between visits, so they are reset
			// after loading.
			if (networkVisibilityToggle != null) networkVisibilityToggle.isOn = false;
			if (sessionNameInput != null) sessionNameInput.text = string.Empty;
		}

		/// <summary>
		/// Returns every pooled entry when the screen hides; PopulateTargets fills the list again
		/// on the next open.
		/// </summary>
		protected override void OnClosed(bool calledFromOnDisable)
		{
			if (TargetEntryPool != null) TargetEntryPool.DeactivateAll();
		}

		// Functionality methods
		private void SaveSessionSettings()
        {
			// Writes one element per setting under a root "Document" element, each with its value
			// in attributes; LoadSessionSettings reads these same tag and attribute names.
			XmlDocument doc = new XmlDocument();

			XmlNode decl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
			doc.AppendChild(decl);

			XmlNode rootNode = doc.CreateElement("Document");
			doc.AppendChild(rootNode);

			XmlNode trainingModeNode = doc.CreateElement("TrainingMode");
			XmlAttribute trainingModeAttribute = doc.CreateAttribute("trainingMode");
			// Stored as the enum name, which equals the dropdown UUIDs "Marksmanship" and "Field".
			trainingModeAttribute.Value = TrainingMode.ToString();
			trainingModeNode.Attributes.Append(trainingModeAttribute);
			rootNode.AppendChild(trainingModeNode);

			XmlNode connectionModeNode = doc.CreateElement("ConnectionMode");
			XmlAttribute connectionModeAttribute = doc.CreateAttribute("connectionMode");
			// StandAlone is saved under its enum name; LoadSessionSettings maps it back to the
			// dropdown UUID.
			connectionModeAttribute.Value = ConnectionMode.ToString();
			connectionModeNode.Attributes.Append(connectionModeAttribute);
			rootNode.AppendChild(connectionModeNode);

			XmlNode deviceMountedPositionNode = doc.CreateElement("DeviceMountedPosition");
			XmlAttribute deviceMountedPositionAttribute = doc.CreateAttribute("deviceMountedPosition");
			deviceMountedPositionAttribute.Value = DeviceMountedPosition;
			deviceMountedPositionNode.Attributes.Append(deviceMountedPositionAttribute);
			rootNode.AppendChild(deviceMountedPositionNode);

			XmlNode simulatedTargetDistanceNode = doc.CreateElement("SimulatedTargetDistance");
			XmlAttribute simulatedTargetDistanceAttribute = doc.CreateAttribute("simulatedTargetDistanceValue");
			simulatedTargetDistanceAttribute.Value = SimulatedTargetDistance;
			simulatedTargetDistanceNode.Attributes.Append(simulatedTargetDistanceAttribute);
			XmlAttribute simulatedTargetDistanceUnitAttribute = doc.CreateAttribute("simulatedTargetDistanceUnit");
			simulatedTargetDistanceUnitAttribute.Value = SimulatedTargetDistanceUnit;
			simulatedTargetDistanceNode.Attributes.Append(simulatedTargetDistanceUnitAttribute);
			rootNode.AppendChild(simulatedTargetDistanceNode);

			XmlNode caliberNode = doc.CreateElement("Caliber");
			XmlAttribute caliberAttribute = doc.CreateAttribute("caliberValue");
			// Uses the current culture, so the decimal separator follows the machine's settings.
			caliberAttribute.Value = Caliber.ToString();
			caliberNode.Attributes.Append(caliberAttribute);
			XmlAttribute caliberUnitAttribute = doc.CreateAttribute("caliberUnit");
			caliberUnitAttribute.Value = CaliberUnit;
			caliberNode.Attributes.Append(caliberUnitAttribute);
			rootNode.AppendChild(caliberNode);

			XmlNode shooterNode = doc.CreateElement("Shooter");
			XmlAttribute shooterAttribute = doc.CreateAttribute("name");
			shooterAttribute.Value = ShooterName;
			shooterNode.Attributes.Append(shooterAttribute);
			rootNode.AppendChild(shooterNode);

			XmlNode weaponNode = doc.CreateElement("Weapon");
			XmlAttribute weaponAttribute = doc.CreateAttribute("name");
			weaponAttribute.Value = Weapon;
			weaponNode.Attributes.Append(weaponAttribute);
			rootNode.AppendChild(weaponNode);

			XmlNode targetNode = doc.CreateElement("Target");
			XmlAttribute targetAttribute = doc.CreateAttribute("uuid");
			// Only the first target of the entry that is switched on is saved, by UUID. An empty
			// string means no entry was switched on.
			List<Target> selectedTargets = GetSelectedTarget();
			targetAttribute.Value = selectedTargets.Count > 0 ? selectedTargets[0].UUID : string.Empty;
			targetNode.Attributes.Append(targetAttribute);
			rootNode.AppendChild(targetNode);

			// Overwrites any existing file at SessionSettings.
			doc.Save(SessionSettings);
		}

		/// <summary>
		/// Moves each saved value into its widget. A missing attribute or an unassigned widget
		/// leaves that value as it is, except for weapon and shooter, which are cleared.
		/// </summary>
		private void LoadSessionSettings()
		{
			// The file is absent only if OnOpened's save failed to create it, so in that case the
			// widgets keep their current values.
			if (!File.Exists(SessionSettings)) return;

			XmlDocument doc = new XmlDocument();
			// With no resolver, loading does not fetch any external DTD or entity the file refers
			// to.
			doc.XmlResolver = null;
			doc.Load(SessionSettings);

			// Training Mode
			XmlNodeList trainingModeNodes = doc.GetElementsByTagName("TrainingMode");
			// GetElementsByTagName never returns null, so this check always passes; the code then
			// reads element [0] as if it always exists.
			if (trainingModeNodes != null)
			{
				XmlAttribute trainingModeAttribute = trainingModeNodes[0].Attributes["trainingMode"];
				if (trainingModeAttribute != null && trainingModeDropdown != null) trainingModeDropdown.SelectItemByUUID(trainingModeAttribute.Value);
			}

			// Connection Mode
			trainingModeNodes = doc.GetElementsByTagName("ConnectionMode");
			if (trainingModeNodes != null)
			{
				XmlAttribute connectionModeAttribute = trainingModeNodes[0].Attributes["connectionMode"];
				// Example: a saved "StandAlone" becomes the UUID "Stand-Alone", while "Connected"
				// is passed through as is.
				if (connectionModeAttribute != null && connectionModeDropdown != null) connectionModeDropdown.SelectItemByUUID(connectionModeAttribute.Value == ConnectionMode.StandAlone.ToString() ? "Stand-Alone" : connectionModeAttribute.Value);
			}

			// Device Mounted Position
			trainingModeNodes = doc.GetElementsByTagName("DeviceMountedPosition");
			if (trainingModeNodes != null)
			{
				XmlAttribute deviceMountedPositionAttribute = trainingModeNodes[0].Attributes["deviceMountedPosition"];
				if (deviceMountedPositionAttribute != null && deviceMountedPositionDropdown != null) deviceMountedPositionDropdown.SelectItemByUUID(deviceMountedPositionAttribute.Value);
			}

			// Simulated Target Distance
			trainingModeNodes = doc.GetElementsByTagName("SimulatedTargetDistance");
			if (trainingModeNodes != null)
			{
				XmlAttribute simulatedTargetDistanceAttribute = trainingModeNodes[0].Attributes["simulatedTargetDistanceValue"];
				// The distance is set straight into the input; no unit conversion happens when
				// loading.
				if (simulatedTargetDistanceAttribute != null && simulatedTargetDistanceInput != null) simulatedTargetDistanceInput.text = simulatedTargetDistanceAttribute.Value;
				simulatedTargetDistanceAttribute = trainingModeNodes[0].Attributes["simulatedTargetDistanceUnit"];
				if (simulatedTargetDistanceAttribute != null && simulatedTargetDistanceUnitDropdown != null) simulatedTargetDistanceUnitDropdown.SelectItemByUUID(simulatedTargetDistanceAttribute.Value);
			}

			// Caliber
			trainingModeNodes = doc.GetElementsByTagName("Caliber");
			if (trainingModeNodes != null)
			{
				XmlAttribute caliberAttribute = trainingModeNodes[0].Attributes["caliberValue"];
				// Setting the text does not trigger OnCaliberUnitChanged; only a dropdown
				// selection change converts the value.
				if (caliberAttribute != null && caliberInput != null) caliberInput.text = caliberAttribute.Value;
				caliberAttribute = trainingModeNodes[0].Attributes["caliberUnit"];
				if (caliberAttribute != null && caliberUnitDropdown != null) caliberUnitDropdown.SelectItemByUUID(caliberAttribute.Value);
			}

			// Weapon
			trainingModeNodes = doc.GetElementsByTagName("Weapon");
			if (trainingModeNodes != null)
			{
				XmlAttribute weaponAttribute = trainingModeNodes[0].Attributes["name"];
				if (weaponAttribute != null && weaponInput != null) weaponInput.text = weaponAttribute.Value;
				else weaponInput.text = string.Empty;
			}

			// Shooter
			trainingModeNodes = doc.GetElementsByTagName("Shooter");
			if (trainingModeNodes != null)
			{
				XmlAttribute shooterAttribute = trainingModeNodes[0].Attributes["name"];
				if (shooterAttribute != null && shooterNameInput != null) shooterNameInput.text = shooterAttribute.Value;
				else shooterNameInput.text = string.Empty;
			}

			// Target
			trainingModeNodes = doc.GetElementsByTagName("Target");
			if (trainingModeNodes != null)
			{
				// Select the target with the given UUID from XML and turn the others off, or select the first target
				XmlAttribute shooterAttribute = trainingModeNodes[0].Attributes["uuid"];
				// Runs only when PopulateTargets created at least one entry under the container.
				if (shooterAttribute != null && targetEntryContainer != null && targetEntryContainer.childCount > 0)
				{
					bool targetFound = false;
					// Entries before the match are switched off and the loop stops at the match,
					// so later entries are left to the toggle group.
					for (int i = 0; i < targetEntryContainer.childCount; i++)
					{
						TargetEntry targetEntry = targetEntryContainer.GetChild(i).GetComponent<TargetEntry>();
						if (targetEntry == null) continue;

						// Matches only the first target of each entry, the same target whose UUID
						// SaveSessionSettings writes.
						if (targetEntry.Targets[0].UUID == shooterAttribute.Value)
						{
							targetFound = true;
							targetEntry.toggle.isOn = true;
							break;
						}
						else targetEntry.toggle.isOn = false;
					}

					// When the saved UUID is empty or no longer listed, the first entry is
					// selected instead.
					if (!targetFound) targetEntryContainer.GetChild(0).GetComponent<TargetEntry>().toggle.isOn = true;
				}
			}
		}

		/// <summary>
		/// Converts the caliber shown in the input whenever the unit changes. It reads the current
		/// text through Caliber, so it assumes the value was in the other unit.
		/// </summary>
		private void OnCaliberUnitChanged(List<int> selectedIndexes)
		{
			double currentCaliber = Caliber;

			// Example: index 0 turns 0.223 into 0.223 × 25.4 = 5.6642, shown as 5.664; any other
			// index turns 5.56 into 5.56 ÷ 25.4 ≈ 0.21890, shown as 0.219.
			if (selectedIndexes[0] == 0) currentCaliber *= 25.4;
			else currentCaliber /= 25.4;

			// We need to round off because we are using .toString() and that can cause decimals to be really long
			// Round to 3 decimal places
			currentCaliber = System.Math.Round(currentCaliber * 1000) / 1000;

			// Uses double.ToString with the current culture, the same culture that Caliber parses
			// with.
			if (caliberInput != null) caliberInput.text = currentCaliber.ToString();
		}

		/// <summary>
		/// The simulated distance input is shown only for Marksmanship, and the list is rebuilt
		/// because targets are filtered by training mode.
		/// </summary>
		private void OnTrainingModeChanged(List<int> selectedIndexes)
		{
			// Reads TrainingMode back from the dropdown, so this works whatever selectedIndexes
			// contains.
			if (simulatedTargetDistanceContainer != null) simulatedTargetDistanceContainer.SetActive(TrainingMode == SessionTrainingMode.Marksmanship);

			PopulateTargets();
		}

		/// <summary>
		/// The networking and session metadata groups are shown only in Connected mode, and the
		/// target list is rebuilt because targets are also filtered by connection mode.
		/// </summary>
		private void OnConnectionModeChanged(List<int> selectedIndexes)
		{
			if (networkingSettingsContainer != null) networkingSettingsContainer.SetActive(ConnectionMode == ConnectionMode.Connected);
			if (sessionMetadataSettingsContainer != null) sessionMetadataSettingsContainer.SetActive(ConnectionMode == ConnectionMode.Connected);

			PopulateTargets();
		}

		/// <summary>
		/// Shared reset after a failed upload: it stops the device threads, drops the pending
		/// reply, closes the progress popup and clears the device session state.
		/// </summary>
		private void HandleDeviceError()
		{
			//clean up DLLService & loop thread
			MonoBehaviourSingleton<Managers.DeviceManager.DeviceManager>.Instance.MultiThreadActive = false;
			// MultiThreadActive is set to false first, so the wait loop in
			// UploadSessionSettingsToDevice ends on its next check.
			MonoBehaviourSingleton<Managers.DeviceManager.DeviceManager>.Instance.ClearComsResponse();

			//clean up popup
			if (startSessionPopup != null) MonoBehaviourSingleton<UIPopupManager>.Instance.Close(startSessionPopup);

			//clean up
			MonoBehaviourSingleton<Managers.DeviceManager.DeviceManager>.Instance.ClearSessionVariables();
			MonoBehaviourSingleton<Managers.DeviceManager.DeviceManager>.Instance.ResetConnectionThreads();

			// Clears the static flag set while sessions were being built, in case the failure
			// happened in the middle of that loop.
			Managers.DeviceManager.DeviceManager.IteratingDevices = false;
		}

		/// <summary>
		/// Rebuilds the target entries: it replaces the files in TargetsPath with the bundled
		/// "Targets" resources, parses each file, and adds one entry per file for the targets that
		/// fit both current modes.
		/// </summary>
		private void PopulateTargets()
		{
			// Without a pool no entries can be made, so the list and the target folder are left as
			// they are.
			if (TargetEntryPool == null) return;

			//clear
			targetTogglegroup.SetAllTogglesOff();
			// Toggles are switched off before the entries are deactivated, so no stale entry stays
			// selected when it is reused.
			TargetEntryPool.DeactivateAll();

			//Read, from Both resource and file structure, all files & populate
			string[] files = Directory.GetFiles(TargetsPath, TargetFiles);
			// Loads every TextAsset under a Resources folder named "Targets".
			TextAsset[] resourceTargetFiles = Resources.LoadAll<TextAsset>("Targets");
			List<TextAsset> finalResourceTargetFiles = new List<TextAsset>();

			//remove all targets in our base dir
			for (int i = 0; i < files.Length; i++)
			{
				// Removes every matching file already in the folder, so only the bundled targets
				// remain after the rewrite.
				File.Delete(files[i]);
			}

			foreach (var item in resourceTargetFiles)
			{
				finalResourceTargetFiles.Add(item);
			}

			 //write all resource targets to file system
			foreach (var item in finalResourceTargetFiles)
			{
				// Each asset is written as its name plus ".json", so only assets whose names end
				// in ".target" match TargetFiles when the folder is listed again.
				File.WriteAllText(TargetsPath + item.name + ".json", item.text);
			}
			// The folder is listed again only after something was written; the new list then holds
			// just the freshly written matching files.
			if (finalResourceTargetFiles.Count > 0)
			{
				//fetch the new files in the target directory
				files = Directory.GetFiles(TargetsPath, TargetFiles);
			}

			for (int i = 0; i < files.Length; ++i)
			{
				// Each file holds a JSON array of targets. All targets from one file that pass the
				// filters end up in a single entry.
				string targetFileText = File.ReadAllText(files[i]);
				List<Target> targets = new List<Target>();

				// Parsed into a JSON tree so that the booleans, type and silhouette grid can be
				// read by key, which JsonUtility does not fill in.
				ZALDATODataTypeJSON jsonRootNode = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_ARRAY);
				jsonRootNode.Parse(targetFileText);
				for (int elementIndex = 0; elementIndex < jsonRootNode.mJSONNode.Count; elementIndex++)
				{
					//add new element
					ZALDATODataTypeJSON targetNode = new ZALDATODataTypeJSON();
					targetNode.mJSONNode = jsonRootNode.mJSONNode[elementIndex];

					//a lot of the following properties aren't supported by unity to String, so we set them manual
					Target target = JsonUtility.FromJson<Target>(targetNode.toString());

					//create our booleans
					target.MarksmanshipMode = (bool)targetNode.getValueById("MarksmanshipMode", typeof(bool));
					// The four mode flags decide the filtering below; each one is read separately
					// from the same element.
					target.FieldMode = (bool)targetNode.getValueById("FieldMode", typeof(bool));
					target.ConnectedMode = (bool)targetNode.getValueById("ConnectedMode", typeof(bool));
					target.StandAloneMode = (bool)targetNode.getValueById("StandAloneMode", typeof(bool));

					//update our Target type int, string to int mapping is a bit weird
					string targetType = (string)targetNode.getValueById("TargetType", typeof(string));
					// The type is taken from TargetType when present and from TargetName when not,
					// because of the mapping below.
					string targetName = (string)targetNode.getValueById("TargetName", typeof(string));

					// Either field counts as ring only if, ignoring case, it equals "ring" or
					// "ring_target"; anything else is a silhouette. Example: "Ring_Target" gives
					// RING_TARGET, and "Silhouette" gives SILHOUETTE_TARGET.
					if (string.IsNullOrEmpty(targetType))
						target.Type = (targetName.ToLower().Equals("ring") || targetName.ToLower().Equals("ring_target")) ? Target.TargetTypes.RING_TARGET : Target.TargetTypes.SILHOUETTE_TARGET;
					else
						target.Type = (targetType.ToLower().Equals("ring") || targetType.ToLower().Equals("ring_target")) ? Target.TargetTypes.RING_TARGET : Target.TargetTypes.SILHOUETTE_TARGET;

					//Previously a made mistake, if the file is the correct inch unit, transform to new inch version
					if (target.RingGapUnitType == "in" || target.RingGapUnitType == "Inches")
						target.RingGapUnitType = "inch";

					//If we are dealing with silhouette targets
					if (target.Type == Target.TargetTypes.SILHOUETTE_TARGET) 
                    {
                        // Only silhouette targets carry a grid; ring targets leave
                        // SilhouetteTarget as JsonUtility set it.
                        ZALDATODataTypeJSON silhouetteRowsNode = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_ARRAY);

						// The "SilhouetteTarget" key holds an array of rows, and each row is an
						// array of ints.
						silhouetteRowsNode.mJSONNode = targetNode.mJSONNode["SilhouetteTarget"].AsArray;

						// The grid is always 64 by 64 and unset cells stay 0, so the file may hold
						// at most 64 rows and 64 columns; more would raise an index exception.
						target.SilhouetteTarget = new int[64, 64];

                        // A shorter row or fewer rows leave the remaining cells at 0.
                        for (int row = 0; row < silhouetteRowsNode.mJSONNode.Count; row++) 
                        {
							ZALDATODataTypeJSON rowNode = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_ARRAY);
							rowNode.mJSONNode = silhouetteRowsNode.mJSONNode[row].AsArray;

                            for (int column = 0; column < rowNode.mJSONNode.Count; column++) 
                            {
								// Cell [row, column] matches the row's position in the outer array
								// and the value's position in that row.
								target.SilhouetteTarget[row, column] = rowNode.mJSONNode[column].AsInt;
							}
						}
					}

					//Method to check for specific filtering.
					bool isAddToList = true;

					//TrainingModes
					if (TrainingMode == SessionTrainingMode.Marksmanship)
					{
						// A target is kept only if it allows the current training mode and also
						// the current connection mode. Example: Field with StandAlone needs both
						// FieldMode and StandAloneMode set to true.
						if (target.MarksmanshipMode == false) isAddToList = false;
					}
					else
					{
						if (target.FieldMode == false) isAddToList = false;
					}

					//Session Modes
					if (ConnectionMode == ConnectionMode.Connected)
					{
						// ConnectionMode is read again for each target; the dropdown cannot change
						// in between, so every target in a call gets the same filter.
						if (target.ConnectedMode == false) isAddToList = false;
					}
					else
					{
						if (target.StandAloneMode == false) isAddToList = false;
					}

					//add if we are supposed to
					if (isAddToList)
					{
						// Targets keep their order from the file, so the first one that passes is
						// the one ContainsTarget and the UUID lookup use.
						targets.Add(target);
					}
				}

				//create new elements only if we have some, and the first one doesn't already exist by UUID (so subsequent targets are not visible)
				if (targets.Count != 0 && !ContainsTarget(targets[0]))
				{
					//create new element and populate with pool information
					AddTarget(targets);
				}

				//set first toggle active, this will cascade down to the corresponding settings for the target
				if (targetEntryContainer.childCount > 0)
				{
					// Runs after each file, switching the first entry on. Through the toggle group
					// and the listener added in AddTarget, this fills in the first entry's
					// distance and unit.
					targetEntryContainer.GetChild(0).GetComponent<UnityEngine.UI.Toggle>().isOn = true;
				}
			}
		}

		/// <summary>
		/// Takes an entry from the pool under the container, joins it to the toggle group, and
		/// hooks its toggle to the distance fields before handing it the targets.
		/// </summary>
		private void AddTarget(List<Target> targets)
		{
			// Can we even pool this thing to begin with?
			if (targetEntryContainer == null || TargetEntryPool == null) return;

			// Place the prefab
			GameObject targetEntryGameObject = TargetEntryPool.Activate(true, targetEntryContainer);

			// We we able to place the prefab?
			if (targetEntryGameObject == null) return;

			// Grab references
			TargetEntry targetEntry = targetEntryGameObject.GetComponent<TargetEntry>();

			// Do we have references?
			if (targetEntry == null) return;

			// Set the group
			if (targetTogglegroup != null) targetEntry.toggle.group = targetTogglegroup;

			// Add a listener
			targetEntry.toggle.onValueChanged.AddListener((value) =>
			{
				// Set the distance to the target's distance
				if (value)
				{
					// Only switching on copies the distance; switching off leaves the fields as
					// they are. Through the toggle group, every selection change overwrites the
					// distance the user typed.
					if (simulatedTargetDistanceInput != null) simulatedTargetDistanceInput.text = targetEntry.Targets[0].NominalDistance.ToString();
					if (simulatedTargetDistanceUnitDropdown != null) simulatedTargetDistanceUnitDropdown.SelectItemByUUID(targetEntry.Targets[0].NominalShootingDistanceUnit);
				}
			});

			// Initialize
			targetEntry.Initialize(targets);
		}

		/// <summary>
		/// Returns the Targets of the first entry whose toggle is on, or an empty list when none is
		/// on; callers use only this result to tell the two apart.
		/// </summary>
		private List<Target> GetSelectedTarget()
		{
			List<Target> targetsSelected = new List<Target>();

			for (int i = 0; i < targetEntryContainer.childCount; i++)
			{
				TargetEntry targetEntry = targetEntryContainer.GetChild(i).GetComponent<TargetEntry>();

				// Assumes every child has a TargetEntry; a child without one would throw here.
				if (targetEntry.toggle.isOn)
				{
					// Returns the entry's own Targets value, so the upload's later changes to
					// those targets, such as trimming the name, apply to the objects this entry
					// holds.
					targetsSelected = targetEntry.Targets;
					break;
                }
			}

			return targetsSelected;
		}

		/// <summary>
		/// Checks by first-target UUID whether an entry already exists, so a second file that
		/// starts with the same target adds nothing.
		/// </summary>
		private bool ContainsTarget(Target target)
		{
			// A missing target or an empty UUID counts as already present, so PopulateTargets
			// never adds such a file.
			if (target == null || string.IsNullOrEmpty(target.UUID)) return true;

			bool containsTarget = false;
			for (int i = 0; i < targetEntryContainer.childCount; i++)
			{
				TargetEntry targetEntry = targetEntryContainer.GetChild(i).GetComponent<TargetEntry>();

				// Any child that is not a usable entry also returns true, which stops new entries
				// from being added while one is present.
				if (targetEntry == null || targetEntry.Targets == null || targetEntry.Targets.Count == 0 || targetEntry.Targets[0] == null) return true;

				// Check the UUID
				if (target.UUID.Equals(targetEntry.Targets[0].UUID))
				{
					containsTarget = true;
					break;
				}
			}

			return containsTarget;
		}

		/// <summary>
		/// Opens the progress popup and starts the upload coroutine; it does nothing while a start
		/// popup is already open.
		/// </summary>
		private void OpenStartSessionPopup()
		{
			// Guards against a second click starting another upload while the first popup is still
			// open.
			if (startSessionPopup != null) return;

			// Request
			startSessionPopup = MonoBehaviourSingleton<UIPopupManager>.Instance.Request("Progress") as UIPopupProgress;

			// Terminate if we didn't get the popup
			if (startSessionPopup == null) return;

			// Configuration
			startSessionPopup.progressType = UIPopupProgress.ProgressType.LinearUnknown;
			// UpdateLocalization sets these same labels again if the language changes while the
			// popup is open.
			startSessionPopup.window.headerLabel = ScriptLocalization.ScriptAccess.UPLOAD_TO_DEVICE;
			startSessionPopup.message = ScriptLocalization.ScriptAccess.UPLOADING_SESSION_SETTINGS;
			// Clearing the field on close lets the next click start a fresh upload and lets the
			// coroutine's null checks see the popup as gone.
			startSessionPopup.window.onClose.AddListener(() => { startSessionPopup = null; });

			// Open
			MonoBehaviourSingleton<UIPopupManager>.Instance.Open(startSessionPopup, false);

			// StartCoroutine runs the iterator up to its first yield right away, so only an
			// exception thrown before that yield reaches this catch.
			try
			{
				// The coroutine runs on this screen's own MonoBehaviour; only the device upload
				// inside it runs on the CoroutineManager.
				StartCoroutine(UploadSessionSettingsToDevice());
			}
			catch (System.Exception exception)
			{
				Debug.Log(exception.Message);
				// Resets the DeviceManager's static reply state and thread flag, then swaps the
				// progress popup for the failure alert.
				Managers.DeviceManager.DeviceManager.dllSuccessResponse = false;
				Managers.DeviceManager.DeviceManager.dllWaitingResponse = false;
				Managers.DeviceManager.DeviceManager.dllResponse = "";
				MonoBehaviourSingleton<Managers.DeviceManager.DeviceManager>.Instance.threadRunning = false;
				MonoBehaviourSingleton<Managers.DeviceManager.DeviceManager>.Instance.ClearSessionVariables();
				MonoBehaviourSingleton<UIPopupManager>.Instance.Close(startSessionPopup);
				OpenDeviceUploadFailurePopup();
			}
		}

		/// <summary>
		/// Shows a single OK alert reporting that the upload failed. The left button label is
		/// empty, and while one alert is open no second one is made.
		/// </summary>
		private void OpenDeviceUploadFailurePopup()
		{
			if (deviceUploadFailurePopup != null) return;

			// Request
			deviceUploadFailurePopup = MonoBehaviourSingleton<UIPopupManager>.Instance.Request("Alert") as UIPopupAlert;

			// Terminate if we didn't get the popup
			if (deviceUploadFailurePopup == null) return;

			// Configuration
			deviceUploadFailurePopup.window.headerLabel = ScriptLocalization.ScriptAccess.DEVICE_FAILURE;
			deviceUploadFailurePopup.message = ScriptLocalization.ScriptAccess.UPLOAD_FAILED;
			deviceUploadFailurePopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.OK;
			deviceUploadFailurePopup.window.leftButtonLabel = string.Empty;
			// Clearing the field on close lets a later failure open the alert again.
			deviceUploadFailurePopup.window.onClose.AddListener(() => { deviceUploadFailurePopup = null; });

			// Open
			MonoBehaviourSingleton<UIPopupManager>.Instance.Open(deviceUploadFailurePopup, false);
		}

		/// <summary>
		/// Confirms that settings were sent for a stand-alone session; OK returns to the main menu.
		/// </summary>
		private void OpenStandAloneSessionPopup()
		{
			if (fieldSessionPopup != null) return;

			// Request
			fieldSessionPopup = MonoBehaviourSingleton<UIPopupManager>.Instance.Request("Alert") as UIPopupAlert;

			// Terminate if we didn't get the popup
			if (fieldSessionPopup == null) return;

			// Configuration
			fieldSessionPopup.window.headerLabel = ScriptLocalization.ScriptAccess.STAND_ALONE;
			fieldSessionPopup.message = ScriptLocalization.ScriptAccess.SETTINGS_SENT_TO_DEVICE;
			fieldSessionPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.OK;
			fieldSessionPopup.window.leftButtonLabel = string.Empty;
			// Only the right button returns to the main menu; closing the popup another way leaves
			// this screen open.
			fieldSessionPopup.window.onRightButtonClick.AddListener(() => MonoBehaviourSingleton<UIManager>.Instance.OpenScreen(UIManager.UIScreen.MainMenu));
			fieldSessionPopup.window.onClose.AddListener(() => { fieldSessionPopup = null; });

			// Open
			MonoBehaviourSingleton<UIPopupManager>.Instance.Open(fieldSessionPopup, false);
		}

		// Callback methods
		private void OnDeviceStatusChanged()
		{
			// Count of devices
			int deviceCount = MonoBehaviourSingleton<Managers.DeviceManager.DeviceManager>.Instance.Devices.Count;

			// Starting is allowed only while at least one device is known.
			if (startTrainingButton != null) startTrainingButton.interactable = deviceCount > 0;
			// The shooter name field is shown only for Connected mode with exactly one device,
			// which matches the upload: with more than one device each shooter is named after its
			// device's serial number.
			if (shooterNameContainer != null) shooterNameContainer.SetActive(ConnectionMode == ConnectionMode.Connected && deviceCount == 1);
		}

		/// <summary>
		/// Reapplies localized strings to whichever of the three popups is open, using the same
		/// keys as when they were opened.
		/// </summary>
		private void UpdateLocalization()
		{
			if (startSessionPopup != null)
			{
				startSessionPopup.window.headerLabel = ScriptLocalization.ScriptAccess.UPLOAD_TO_DEVICE;
				startSessionPopup.message = ScriptLocalization.ScriptAccess.UPLOADING_SESSION_SETTINGS;
			}

			if (deviceUploadFailurePopup != null)
			{
				deviceUploadFailurePopup.window.headerLabel = ScriptLocalization.ScriptAccess.DEVICE_FAILURE;
				deviceUploadFailurePopup.message = ScriptLocalization.ScriptAccess.UPLOAD_FAILED;
				deviceUploadFailurePopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.OK;
			}

			if (fieldSessionPopup != null)
			{
				fieldSessionPopup.window.headerLabel = ScriptLocalization.ScriptAccess.STAND_ALONE;
				fieldSessionPopup.message = ScriptLocalization.ScriptAccess.SETTINGS_SENT_TO_DEVICE;
				fieldSessionPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.OK;
			}
		}

		// Coroutines
		private IEnumerator UploadSessionSettingsToDevice()
		{
			// This first statement runs during StartCoroutine, before the first yield, so a
			// failure here is handled by the catch in OpenStartSessionPopup.
			startSessionPopup.taskDescription = ScriptLocalization.ScriptAccess.UPLOADING;
			yield return Yielders.Seconds(1.0f);

			// Assigned only inside the try; its catch always exits, so the code after it always
			// sees a filled list.
			List<Session> sessions;
			// Every step from saving to building the sessions sits in one try, so a parse error,
			// such as a non-integer distance, resets the devices and shows the failure alert.
			try
			{
			//Save Session Settings, to make sure the last settings are saved to file
			SaveSessionSettings();

			List<Target> targets = GetSelectedTarget();
			sessions = new List<Session>();
			// Static flag marking that the device dictionary is being walked; it is cleared after
			// the loop, or by HandleDeviceError on failure.
			Managers.DeviceManager.DeviceManager.IteratingDevices = true;
			foreach (KeyValuePair<string, Device> kvpDevice in MonoBehaviourSingleton<Managers.DeviceManager.DeviceManager>.Instance.Devices)
			{
				Device device = kvpDevice.Value;
				if (device == null) continue;

				// Each device gets an upper-case mounting position and a new session GUID, and its
				// existing DeviceSession object is reused as the session.
				device.DeviceInfo.Mounting = DeviceMountedPosition.ToUpper();
				device.DeviceSession.GUID = System.Guid.NewGuid().ToString();
				Session session = device.DeviceSession;
				session.Type = Session.SessionType.NewSession;
				session.Device = device;
				session.IsInFieldMode = TrainingMode == SessionTrainingMode.Field;
				System.DateTime dateTime = System.DateTime.Now.ToLocalTime();
				session.Date = dateTime.ToShortDateString() + " " + dateTime.ToShortTimeString();
				// An empty name falls back to the date text; both then have every invalid
				// file-name character replaced by '.', so "A/B" becomes "A.B".
				session.Name = string.IsNullOrEmpty(SessionName) ? session.Date : sessionNameInput.text;
				char[] invalid = System.IO.Path.GetInvalidFileNameChars();
				int i;
				// i is declared outside the loop and reused by the target loop below.
				for (i = 0; i < invalid.Length; i++)
				{
					session.Name = session.Name.Replace(invalid[i], '.');
				}

				Shooter shooter = new Shooter();
				shooter.Id = "0";
				// With more than one device, or with no name typed, the shooter is named after the
				// device's serial number.
				shooter.Name = MonoBehaviourSingleton<Managers.DeviceManager.DeviceManager>.Instance.Devices.Count > 1 || string.IsNullOrEmpty(ShooterName) ? device.DeviceInfo.SerialNumber : ShooterName;
				shooter.SerialNumber = System.Guid.NewGuid().ToString();

				// Populate target settings
				for (i = 0; i < targets.Count; i++)
				{
					Target target = targets[i];

					// Fix target name length
					if (target.TargetName.Length > 10) target.TargetName = target.TargetName.Substring(0, 10);

					target.Caliber = Caliber;
					target.CaliberUnit = CaliberUnit;
					// The distance and caliber typed on this screen overwrite each target's own
					// values before upload.
					target.NominalDistance = int.Parse(SimulatedTargetDistance);
					target.NominalShootingDistanceUnit = SimulatedTargetDistanceUnit;
					// The first selected target becomes the device's main target; every selected
					// target is also added to AllTargets and to the shooter.
					if (i == 0) device.Target = target;
					device.AllTargets.Add(target);
					shooter.AddTarget(target);
				}

				// add weapons
				shooter.Weapon = weaponInput.text;

				// Populate the shooters
				session.Shooters.Add(shooter);

				// Add the session to the sessions that will start up
				sessions.Add(session);
			}
			// Reached only when the loop finishes without an exception.
			Managers.DeviceManager.DeviceManager.IteratingDevices = false;
			}
			catch (System.Exception exception)
			{
				Debug.Log(exception.Message);
				HandleDeviceError();
				OpenDeviceUploadFailurePopup();
				yield break;
			}

			// Start sending, but wait for the process to be done.
			Coroutine currentCoroutine;
			try
			{
				// The upload runs as its own coroutine on the CoroutineManager and gets the
				// progress popup, while this coroutine only polls the DeviceManager flags.
				currentCoroutine = MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(MonoBehaviourSingleton<Managers.DeviceManager.DeviceManager>.Instance.UploadTargets(startSessionPopup));
			}
			catch (System.Exception exception)
			{
				Debug.Log(exception.Message);
				HandleDeviceError();
				yield break;
			}

			// Polls once per frame until the DeviceManager clears MultiThreadActive, which
			// HandleDeviceError also does.
			while (MonoBehaviourSingleton<Managers.DeviceManager.DeviceManager>.Instance.MultiThreadActive)
			{
				//check bool that we need to leave
				if (MonoBehaviourSingleton<Managers.DeviceManager.DeviceManager>.Instance.CheckDisconnect(""))
				{
					// On a disconnect the upload is stopped first, so it cannot go on after the
					// reset below.
					MonoBehaviourSingleton<CoroutineManager>.Instance.StopCoroutine(currentCoroutine);

					HandleDeviceError();

					//provide feedback to the user that the connection has failed, by showing the popup for max 4 seconds.
					startSessionPopup.taskDescription = GoogleTranslation.TitleCase(ScriptLocalization.ScriptAccess.UPLOAD_FAILED);

					yield return Yielders.Seconds(4.0f);

					//remove popup & go back to start screen, and exit session create
					if (startSessionPopup) MonoBehaviourSingleton<UIPopupManager>.Instance.Close(startSessionPopup);
					MonoBehaviourSingleton<UIManager>.Instance.OpenScreen(UIManager.UIScreen.MainMenu);

					yield break;
				}

				// Waits to the end of the frame between polls, so the loop never blocks the main
				// thread.
				yield return Yielders.EndOfFrame;
			}

			// After the threads stop, a device failure or a timeout ends the flow like a
			// disconnect: failure text for 4 seconds, then the main menu.
			if (MonoBehaviourSingleton<Managers.DeviceManager.DeviceManager>.Instance.CheckDeviceFailure() || MonoBehaviourSingleton<Managers.DeviceManager.DeviceManager>.Instance.ConnectionTimedOut)
			{
				HandleDeviceError();

				//provide feedback to the user that the connection has failed, by showing the popup for max 4 seconds.
				startSessionPopup.taskDescription = GoogleTranslation.TitleCase(ScriptLocalization.ScriptAccess.UPLOAD_FAILED);

				yield return Yielders.Seconds(4.0f);

				//remove popup & go back to start screen, and exit session create
				if (startSessionPopup) MonoBehaviourSingleton<UIPopupManager>.Instance.Close(startSessionPopup);
				MonoBehaviourSingleton<UIManager>.Instance.OpenScreen(UIManager.UIScreen.MainMenu);

				yield break;
			}
			//wait a moment
			yield return Yielders.Seconds(0.5f);

			//check if we still have devices
			if (MonoBehaviourSingleton<Managers.DeviceManager.DeviceManager>.Instance.Devices.Count == 0)
			{
				//indicate no devices connected
				startSessionPopup.taskDescription = GoogleTranslation.TitleCase(ScriptLocalization.ScriptAccess.UPLOAD_FAILED);

				// All devices are gone after the upload, so this is treated as a failure and the
				// flow returns to the main menu.
				yield return Yielders.Seconds(4.0f);

				//remove popup & go back to start screen, and exit session create
				if (startSessionPopup) MonoBehaviourSingleton<UIPopupManager>.Instance.Close(startSessionPopup);
				MonoBehaviourSingleton<UIManager>.Instance.OpenScreen(UIManager.UIScreen.MainMenu);

				yield break;
			}

			// Populate connection status
			startSessionPopup.taskDescription = GoogleTranslation.TitleCase(ScriptLocalization.ScriptAccess.UPLOAD_COMPLETE);

			// Wait to make sure the user doesn't get cut off
			yield return Yielders.Seconds(1.0f);

			// Checked for null because the popup may have been closed during the wait, which
			// clears the field through onClose.
			if (startSessionPopup != null) MonoBehaviourSingleton<UIPopupManager>.Instance.Close(startSessionPopup);

			// Start session on device(s)
			if (ConnectionMode == ConnectionMode.StandAlone)
			{
				// Open stand-alone mode
				OpenStandAloneSessionPopup();
			}
			else
			{
				// Configure for connected mode
				MonoBehaviourSingleton<Managers.DeviceManager.DeviceManager>.Instance.SaveLiveSessionSettings();
				// Connected mode hands the per-device sessions built above to the training
				// manager; network visibility is switched on only after training starts.
				MonoBehaviourSingleton<TrainingSessionManager>.Instance.StartTraining(TrainingSessionManager.TrainingSessionMode.Connected, sessions);
				if (SessionNetworkVisibility) MonoBehaviourSingleton<TrainingSessionManager>.Instance.SetNetworkVisibilityMode(true);
			}

			yield return null;
		}
	}
}
