/*
 * Runs the main menu screen. It wires buttons to open other screens or start a networked training
 * session, and enables the new-session button only while the DeviceManager reports connected
 * devices. It shows a background image from the user's application data folder, seeding that file
 * from a bundled resource on first run. On each open it shows the language selector if settings
 * request it; otherwise it starts the device connection popup, once per application run.
 * Localization and device events are subscribed in OnInitialized and released in OnDestroy.
 */
using DORDANOR.Art.UI;
using DORDANOR.UI;
using DORDANOR.Utilities.Coroutines;
using DORDANOR.Utilities.Singletons;
using I2.Loc;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Assets.Source.Managers.DeviceManager;

namespace DORDANOR.FN.UI
{
	public class MainMenuScreenUI : UIComponent
	{
		#region Serialized Variables
		[SerializeField]private RawImage backgroundImage;

		[Header("HEADER")]
		[SerializeField]private Button applicationSettingsButton;

		[Header("FOOTER")]
		[SerializeField]private Button previousSessionButton;
		[SerializeField]private Button networkedSessionButton;
		[SerializeField]private Button newSessionButton; 
		#endregion

		private UIPopupContent languageSelectorPopup;

		/// <summary>
		/// Stays true until the device connection popup has been started once, either from OnOpened
		/// or from the language popup's close handler, so it is never started twice.
		/// </summary>
		private bool isApplicationOpening = true;  

		private string BackgroundImagePath
		{
			get
			{
				// Ends with a separator so that BackgroundImage can append the file name directly.
				return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\FN\\Expert\\Settings\\";
			}
		}

		public string BackgroundImage
		{
			get
			{
				return BackgroundImagePath+"Background.png";
			}
		}

		private void OnDestroy()
		{
			LocalizationManager.OnLocalizeEvent -= UpdateLocalization;

			// The DeviceManager singleton may already be gone during teardown, so it is checked
			// before unsubscribing.
			if (MonoBehaviourSingleton<DeviceManager>.Instance != null)
			{
				MonoBehaviourSingleton<DeviceManager>.Instance.OnDeviceStatusChanged -= OnDeviceStatusChanged;
			}
		}

		protected override void OnInitialized()
		{
			LocalizationManager.OnLocalizeEvent += UpdateLocalization;

			MonoBehaviourSingleton<DeviceManager>.Instance.OnDeviceStatusChanged += OnDeviceStatusChanged;
			if (applicationSettingsButton != null)
			{
				applicationSettingsButton.onClick.AddListener(() =>
				{
					MonoBehaviourSingleton<UIManager>.Instance.OpenScreen(UIManager.UIScreen.ApplicationSettings, true);
				});
			}

			if (previousSessionButton != null)
			{
				previousSessionButton.onClick.AddListener(() =>
				{
					MonoBehaviourSingleton<UIManager>.Instance.OpenScreen(UIManager.UIScreen.PreviousSession, true);
				});
			}

			if (networkedSessionButton != null)
			{
				networkedSessionButton.onClick.AddListener(() =>
				{
					MonoBehaviourSingleton<TrainingSessionManager>.Instance.StartTraining(TrainingSessionManager.TrainingSessionMode.Networked, null);
				});
			}

			if (newSessionButton != null)
			{
				// Starts disabled and only OnDeviceStatusChanged enables it, so it stays off until
				// the first device status event arrives.
				newSessionButton.interactable = false;
				newSessionButton.onClick.AddListener(() =>
				{
					MonoBehaviourSingleton<UIManager>.Instance.OpenScreen(UIManager.UIScreen.NewSession, true);
				});
			}

			InitializeBackgroundImage();

			// Hides the screen after wiring, so it appears only when opened later.
			Close(false);
		}

		protected override void OnOpened(bool calledFromOnEnable)
		{
			// The language selector takes precedence, and the device connection popup is deferred
			// to the selector's close handler.
			if (MonoBehaviourSingleton<UIManager>.Instance.ApplicationSettingsScreen.ShowLanguageSelector)
			{
				OpenLanguageSelectionPopup();
			}
			else if (isApplicationOpening)
			{
				MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(MonoBehaviourSingleton<UIManager>.Instance.DeviceConnectionPopup());
				isApplicationOpening = false;
			}

			// Runs on every open, including returns from other screens, so session state is reset
			// and settings are reapplied each time.
			MonoBehaviourSingleton<DeviceManager>.Instance.ClearSessionVariables();
			MonoBehaviourSingleton<UIManager>.Instance.ApplicationSettingsScreen.ApplySettingsToDevice();
		}

		private void InitializeBackgroundImage()
		{
			if (!Directory.Exists(BackgroundImagePath))
			{
				Directory.CreateDirectory(BackgroundImagePath);
			}

            Texture2D myTexture;
            byte[] bytesToLoad;

            // On first run the bundled texture is shown and also written out as a PNG, so later
            // runs load the file from disk instead.
            if (!File.Exists(BackgroundImage))
			{

				myTexture = (Resources.Load("Background/Background") as Texture2D);
			
				var data = myTexture.EncodeToPNG();
				File.WriteAllBytes(BackgroundImage, data);
			}
			else
			{
            
                bytesToLoad = File.ReadAllBytes(BackgroundImage);
				// The 2x2 size is only a starting point, because LoadImage resizes the texture to
				// the decoded image.
				myTexture = new Texture2D(2, 2);
				myTexture.LoadImage(bytesToLoad);
            }

			if (backgroundImage != null)
			{
				backgroundImage.texture = myTexture;
				// A white tint shows the texture in its own colours.
				backgroundImage.color = Color.white;
			}
		}

		private void OnDeviceStatusChanged()
		{
			int connectedDevices = MonoBehaviourSingleton<DeviceManager>.Instance.Devices.Count;
			if (newSessionButton != null)
			{
				// With 0 devices the button is disabled, and with 1 or more it is enabled.
				newSessionButton.interactable = connectedDevices > 0;
			}
		}

		private void OpenLanguageSelectionPopup()
		{
			// Prevents a second selector while one is open; the close handler resets this field to
			// null.
			if (languageSelectorPopup != null)
			{
				return;
			}

			languageSelectorPopup = MonoBehaviourSingleton<UIPopupManager>.Instance.Request("LanguageSelector", true);

			// If no popup is returned, ShowLanguageSelector stays true, so the next OnOpened tries
			// again and skips the device popup this time.
			if (languageSelectorPopup == null)
			{
				return;
			}

			languageSelectorPopup.window.headerLabel = ScriptLocalization.ScriptAccess.LANGUAGE_SELECTION;
			languageSelectorPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.OK;
			languageSelectorPopup.window.leftButtonLabel = string.Empty;

			languageSelectorPopup.window.onClose.AddListener(() =>
			{
				// Clears the flag and saves the chosen language, so the selector is not shown on
				// later opens.
				MonoBehaviourSingleton<UIManager>.Instance.ApplicationSettingsScreen.ShowLanguageSelector = false;
				MonoBehaviourSingleton<UIManager>.Instance.ApplicationSettingsScreen.Language = LocalizationManager.CurrentLanguage;
				MonoBehaviourSingleton<UIManager>.Instance.ApplicationSettingsScreen.WriteSettingsToFile(MonoBehaviourSingleton<UIManager>.Instance.ApplicationSettingsScreen.DefaultSettings);

				languageSelectorPopup = null;

				if (isApplicationOpening)
				{
					MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(MonoBehaviourSingleton<UIManager>.Instance.DeviceConnectionPopup());
					isApplicationOpening = false;
				}
			});

			MonoBehaviourSingleton<UIPopupManager>.Instance.Open(languageSelectorPopup, false, UIPopupWindow.Animation.Undefined);
		}

		private void UpdateLocalization()
		{
			// Relabels an open selector when the language changes, so its text follows the
			// language just picked. The empty left label is not reapplied.
			if (languageSelectorPopup != null)
			{
				languageSelectorPopup.window.headerLabel = ScriptLocalization.ScriptAccess.LANGUAGE_SELECTION;
				languageSelectorPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.OK;
			}
		}
	}
}
