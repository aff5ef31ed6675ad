using System.Collections;
using Assets.Source.Managers.DeviceManager;
using DORDANOR.Art.UI;
using DORDANOR.UI;
using DORDANOR.Utilities.Singletons;
using I2.Loc;
using UnityEngine;

namespace DORDANOR.FN.UI
{
	/// <summary>
	/// Shows one screen at a time, starting with the splash screen, and opens the popups that
	/// belong to no single screen: the device scan, the device status list and the quit prompt.
	/// The settings screen is initialized before anything opens, so its files are loaded by the
	/// time the main menu reads them.
	/// </summary>
	public class UIManager : MonoBehaviourSingleton<UIManager>
	{
		public enum UIScreen
		{
			Splash,
			MainMenu,
			NewSession,
			TrainingSession,
			ApplicationSettings,
			PreviousSession
		}

		#region Serialized Variables
		[SerializeField]private UICanvasScaler canvasScaler;
		[SerializeField]private UIDropdownSelector condensedDropdownSelector;

		[Header("SCREENS")]
		[SerializeField]private SplashScreenUI splashScreen;
		[SerializeField]private MainMenuScreenUI mainMenuScreen;
		[SerializeField]private ApplicationSettingsScreenUI applicationSettingsScreen;
		[SerializeField]private NewSessionScreenUI newSessionScreen;
		[SerializeField]private TrainingSessionScreenUI trainingSessionScreen;
		[SerializeField]private PreviousSessionScreenUI previousSessionScreen;
		#endregion

		private UIScreen currentScreen = UIScreen.Splash;
		private UIScreen previousScreen = UIScreen.MainMenu;

		private UIPopupContent deviceStatusPopup;
		private UIPopupAlert quitApplicationPopup;

		public UICanvasScaler CanvasScaler
		{
			get { return canvasScaler; }
		}

		public ApplicationSettingsScreenUI ApplicationSettingsScreen
		{
			get { return applicationSettingsScreen; }
		}

		/// <summary>
		/// The selector the dropdowns share on phones.
		/// </summary>
		public UIDropdownSelector CondensedDropdownSelector
		{
			get { return condensedDropdownSelector; }
		}

		private void Start()
		{
			applicationSettingsScreen.Initialize();
			OpenScreen(UIScreen.Splash);
		}

		/// <summary>
		/// Closes the screen being shown and opens the given one; the closed screen is the one
		/// OpenPreviousScreen returns to.
		/// </summary>
		public void OpenScreen(UIScreen screen, bool animate = true)
		{
			Debug.Log("Open screen: " + screen);
			if (screen != currentScreen)
			{
				GetScreen(currentScreen).Close(animate);
				previousScreen = currentScreen;
				currentScreen = screen;
			}

			GetScreen(screen).Open(animate);
		}

		public void OpenPreviousScreen()
		{
			OpenScreen(previousScreen);
		}

		private UIComponent GetScreen(UIScreen screen)
		{
			switch (screen)
			{
				case UIScreen.Splash:
					return splashScreen;
				case UIScreen.MainMenu:
					return mainMenuScreen;
				case UIScreen.ApplicationSettings:
					return applicationSettingsScreen;
				case UIScreen.NewSession:
					return newSessionScreen;
				case UIScreen.TrainingSession:
					return trainingSessionScreen;
				case UIScreen.PreviousSession:
					return previousSessionScreen;
				default:
					return null;
			}
		}

		/// <summary>
		/// Scans for sensors behind a progress popup. DeviceManager.ConnectDevices writes the
		/// popup's task texts and closes it when the scan ends.
		/// </summary>
		public IEnumerator DeviceConnectionPopup()
		{
			UIPopupProgress connectionPopup = MonoBehaviourSingleton<UIPopupManager>.Instance.Request("Progress") as UIPopupProgress;
			if (connectionPopup == null)
			{
				yield break;
			}

			connectionPopup.progressType = UIPopupProgress.ProgressType.LinearUnknown;
			connectionPopup.window.headerLabel = ScriptLocalization.ScriptAccess.CONNECTING_DEVICES;
			connectionPopup.message = ScriptLocalization.ScriptAccess.SCANNING_FOR_DEVICES_DONT_DISCONNECT;
			MonoBehaviourSingleton<UIPopupManager>.Instance.Open(connectionPopup);

			yield return MonoBehaviourSingleton<DeviceManager>.Instance.StartCoroutine(MonoBehaviourSingleton<DeviceManager>.Instance.ConnectDevices(connectionPopup));
		}

		/// <summary>
		/// Lists the connected and lost devices; its left button closes it and scans again.
		/// </summary>
		public void OpenDeviceStatusPopup(bool fromDeviceError)
		{
			if (deviceStatusPopup != null)
			{
				return;
			}

			deviceStatusPopup = MonoBehaviourSingleton<UIPopupManager>.Instance.Request("DeviceStatus");
			if (deviceStatusPopup == null)
			{
				return;
			}

			((PopupDeviceStatus)deviceStatusPopup).fromDeviceError = fromDeviceError;
			deviceStatusPopup.window.headerLabel = ScriptLocalization.ScriptAccess.DEVICE_STATUS;
			deviceStatusPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.OK;
			deviceStatusPopup.window.leftButtonLabel = ScriptLocalization.ScriptAccess.RECONNECT;
			deviceStatusPopup.window.onLeftButtonClick.AddListener(() => { StartCoroutine(DeviceConnectionPopup()); });
			deviceStatusPopup.window.onClose.AddListener(() => { deviceStatusPopup = null; });

			MonoBehaviourSingleton<UIPopupManager>.Instance.Open(deviceStatusPopup);
		}

		public void OpenQuitApplicationPopup()
		{
			if (quitApplicationPopup != null)
			{
				return;
			}

			quitApplicationPopup = MonoBehaviourSingleton<UIPopupManager>.Instance.Request("Alert") as UIPopupAlert;
			if (quitApplicationPopup == null)
			{
				return;
			}

			quitApplicationPopup.message = ScriptLocalization.ScriptAccess.SURE_QUIT_APPLICATION;
			quitApplicationPopup.window.headerLabel = ScriptLocalization.ScriptAccess.QUIT_APPLICATION;
			quitApplicationPopup.window.leftButtonLabel = ScriptLocalization.ScriptAccess.NO;
			quitApplicationPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.YES;
			quitApplicationPopup.window.onRightButtonClick.AddListener(() => { Application.Quit(); });
			quitApplicationPopup.window.onClose.AddListener(() => { quitApplicationPopup = null; });

			MonoBehaviourSingleton<UIPopupManager>.Instance.Open(quitApplicationPopup);
		}
	}
}
