using System;
using System.Collections;
using System.IO;
using System.Linq;
using Assets.Source.GameObjects;
using Assets.Source.Managers.DeviceManager;
using DORDANOR.Art.UI;
using DORDANOR.FN.UI;
using DORDANOR.UI;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The player on a later run with the scene's default settings: the settings files are removed,
/// the first start writes the defaults file, the second reads it. Tests reach the screens' widgets
/// by the names the scene wiring gives them (their field names).
/// </summary>
public abstract class StartedPlayerTest : PlayerTest
{
	protected const string SensorPort = "COM3";

	protected StartedPlayerTest()
	{
		LocalizationManager.CurrentLanguage = "English";
		File.Delete(Settings.CurrentSettings);
		File.Delete(Settings.DefaultSettings);
		File.Delete(UI.GetComponentInChildren<NewSessionScreenUI>(true).SessionSettings);
		Restart();
		Restart();
	}

	protected static UIManager UI => UIManager.Instance;
	protected static ApplicationSettingsScreenUI Settings => UIManager.Instance.ApplicationSettingsScreen;
	protected static MainMenuScreenUI MainMenu => UI.GetComponentInChildren<MainMenuScreenUI>(true);
	internal static DeviceManager Devices => DeviceManager.Instance;
	protected static Device Sensor => Devices.Devices[SensorPort];

	/// <summary>Ends the run and starts the player again, as a new start of the program.</summary>
	protected static void Restart()
	{
		EngineLoop.Reset();
		FNPlayer.MainScene.Load();
		EngineLoop.Start();
	}

	protected static void RunUntil(Func<bool> condition, float timeoutSeconds = 20f)
	{
		Assert.True(EngineLoop.RunUntil(condition, timeoutSeconds));
	}

	/// <summary>Runs frames past the splash screen and the device scan that follows it.</summary>
	protected static void StartWithSensor()
	{
		RunUntil(() => MainMenu.IsOpen);
		RunUntil(() => Devices.Devices.Count > 0 && !Devices.ScanningDevices && UIPopupManager.Instance.activePopups.Count == 0, 30f);
	}

	/// <summary>Opens the new session screen from the main menu and starts the upload in the connection (and training) mode.</summary>
	protected static void StartNewSession(string connectionMode, string trainingMode = null)
	{
		StartWithSensor();
		Widget<Button>(MainMenu, "newSessionButton").onClick.Invoke();
		NewSessionScreenUI newSession = UI.GetComponentInChildren<NewSessionScreenUI>(true);
		RunUntil(() => newSession.IsOpen);
		if (trainingMode != null)
			Widget<UIDropdown>(newSession, "trainingModeDropdown").SelectItemByUUID(trainingMode);
		Widget<UIDropdown>(newSession, "connectionModeDropdown").SelectItemByUUID(connectionMode);
		Widget<Button>(newSession, "startTrainingButton").onClick.Invoke();
	}

	/// <summary>Runs a coroutine on the device manager, as the screens do, until it ends.</summary>
	protected static void Run(IEnumerator routine, float timeoutSeconds = 40f)
	{
		bool done = false;
		Devices.StartCoroutine(Then(routine, () => done = true));
		RunUntil(() => done, timeoutSeconds);
	}

	private static IEnumerator Then(IEnumerator routine, Action action)
	{
		yield return routine;
		action();
	}

	protected static T Widget<T>(Component under, string name) where T : Component
	{
		return under.GetComponentsInChildren<T>(true).First(widget => widget.name == name);
	}

	protected static T OpenPopup<T>() where T : UIPopupContent
	{
		RunUntil(() => UIPopupManager.Instance.activePopups.OfType<T>().Any(), 5f);
		return UIPopupManager.Instance.activePopups.OfType<T>().First();
	}
}
