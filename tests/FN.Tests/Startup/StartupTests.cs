/*
 * Tests of the player's start: the splash screen and its timing, a first run that asks for the
 * language before the device scan, and quitting from the main menu. They build on
 * StartedPlayerTest's double start. The first-run test deletes the defaults file and the
 * background image and restarts to bring back first-run behaviour, and it cleans up after itself
 * in a finally block.
 */
using System.IO;
using System.Linq;
using DORDANOR.Art.UI;
using DORDANOR.FN.UI;
using DORDANOR.UI;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartupTests : StartedPlayerTest
{
	[Fact]
	public void TheSplashShowsForItsDurationThenOpensTheMainMenu()
	{
		SplashScreenUI splash = UI.GetComponentInChildren<SplashScreenUI>(true);
		RunUntil(() => splash.IsOpen, 2f);
		float opened = Time.time;
		// The canvas uses 540 by 400 while the splash is shown and switches to 1600 by 900 when
		// the main menu opens.
		Assert.Equal(new Vector2(540, 400), UI.CanvasScaler.TargetScreenResolution);

		RunUntil(() => MainMenu.IsOpen, 6f);

		// The splash must stay open between 3 and 3.5 seconds.
		Assert.InRange(Time.time - opened, 3f, 3.5f);
		Assert.False(splash.IsOpen);
		Assert.Equal(1f, Widget<Image>(splash, "splashProgressImage").fillAmount);
		Assert.Equal(new Vector2(1600, 900), UI.CanvasScaler.TargetScreenResolution);
	}

	[Fact]
	public void OnTheFirstRunTheChosenLanguageIsStoredAndThenTheScanStarts()
	{
		File.Delete(Settings.DefaultSettings);
		File.Delete(MainMenu.BackgroundImage);
		Restart();
		try
		{
			RunUntil(() => MainMenu.IsOpen);
			UIPopupContent selector = OpenPopup<UIPopupContent>();
			Assert.Equal(ScriptLocalization.ScriptAccess.LANGUAGE_SELECTION.ToUpper(), selector.window.headerLabel);
			Assert.True(File.Exists(MainMenu.BackgroundImage));
			Assert.NotNull(Widget<RawImage>(MainMenu, "backgroundImage").texture);
			// The condition is never true, so this only lets half a second of frames pass; its
			// result is ignored, and no scan may start while the selector is open.
			EngineLoop.RunUntil(() => false, 0.5f);
			Assert.False(Devices.ScanningDevices);

			Widget<Button>(selector, "Spanish").onClick.Invoke();
			// The header changes to Spanish as soon as the language button is clicked, before
			// confirming.
			Assert.Equal("SELECCIÓN DE IDIOMA", selector.window.headerLabel);
			selector.window.rightButton.onClick.Invoke();
			RunUntil(() => !Settings.ShowLanguageSelector, 2f);

			Assert.Contains("language=\"Spanish\"", File.ReadAllText(Settings.DefaultSettings));
			Assert.Equal("CONECTANDO DISPOSITIVOS", OpenPopup<UIPopupProgress>().window.headerLabel);
			StartWithSensor();
			Widget<Button>(MainMenu, "applicationSettingsButton").onClick.Invoke();
			Assert.Equal(new[] { "De pie", "De rodillas", "Sentado", "Tendido" }, Widget<UIDropdown>(Settings, "bodyPositionDropdown").Items.Select(item => item.Text));
		}
		finally
		{
			LocalizationManager.CurrentLanguage = "English";
			// Removes the Spanish defaults so that later starts are not first runs in Spanish.
			File.Delete(Settings.DefaultSettings);
		}
	}

	[Fact]
	public void QuitAsksFirstAndEndsTheProgramOnYes()
	{
		RunUntil(() => MainMenu.IsOpen);
		Button quit = Widget<Button>(MainMenu, "QuitButton");

		quit.onClick.Invoke();
		UIPopupAlert alert = OpenPopup<UIPopupAlert>();
		Assert.Equal(ScriptLocalization.ScriptAccess.QUIT_APPLICATION.ToUpper(), alert.window.headerLabel);
		// The left button declines, so the alert closes and the program keeps playing.
		alert.window.leftButton.onClick.Invoke();
		RunUntil(() => !UIPopupManager.Instance.activePopups.Contains(alert), 2f);
		Assert.True(Application.isPlaying);

		quit.onClick.Invoke();
		OpenPopup<UIPopupAlert>().window.rightButton.onClick.Invoke();
		// One frame is enough for the confirmed quit to stop play.
		EngineLoop.RunFrames(1);

		Assert.False(Application.isPlaying);
	}
}
