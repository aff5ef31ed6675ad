/*
 * Tests of the application settings screen, run after StartedPlayerTest has deleted the settings
 * files and started the player twice. Each test opens the screen from the main menu and changes
 * its widgets by field name. It presses buttons through Click, then checks the settings file, the
 * sensor's device session, the fields and which screen is open.
 */
using System.IO;
using System.Linq;
using DORDANOR.Art.UI;
using DORDANOR.Audio.AudioPlayer;
using DORDANOR.UI;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ApplicationSettingsTests : StartedPlayerTest
{
	/// <summary>
	/// Looked up again on each use, so it always refers to the screen's current input.
	/// </summary>
	private static InputField SleepTimeout => Widget<InputField>(Settings, "sleepTimeoutInput");

	private static void OpenSettings()
	{
		// Waits out the splash screen, since the menu button is only usable once the main menu is
		// open.
		RunUntil(() => MainMenu.IsOpen);
		Widget<Button>(MainMenu, "applicationSettingsButton").onClick.Invoke();
		Assert.True(Settings.IsOpen);
		Assert.False(MainMenu.IsOpen);
	}

	/// <summary>Clicks a button, which first takes the selection from an input being edited.</summary>
	private static void Click(string button)
	{
		Widget<Button>(Settings, button).Select();
		Widget<Button>(Settings, button).onClick.Invoke();
	}

	/// <summary>Clicks into the sleep timeout, which selects its text, and types the keys.</summary>
	private static void TypeSleepTimeout(string keys)
	{
		SleepTimeout.Select();
		SleepTimeout.Type(keys);
	}

	[Fact]
	public void ApplyWritesTheSettingsPushesThemToTheSensorAndReturnsAndTheVolumeFollowsTheSlider()
	{
		StartWithSensor();
		OpenSettings();
		// Selecting highlights the old "5", the "a" is rejected by the input, and the "7" replaces
		// the selection, giving "7".
		TypeSleepTimeout("a7");
		Assert.Equal("7", SleepTimeout.text);
		Widget<Toggle>(Settings, "playSoundToggle").isOn = false;
		Widget<Slider>(Settings, "volumeSlider").value = 0.8f;
		// The volume follows the slider before Apply is pressed.
		Assert.Equal(0.8f, AudioPlayer.Instance.volume);

		Click("applyChangesButton");

		Assert.Contains("sleepTimeout=\"7\"", File.ReadAllText(Settings.CurrentSettings));
		Assert.Contains("volumeValue=\"0.8\"", File.ReadAllText(Settings.CurrentSettings));
		Assert.Equal(7, Sensor.DeviceSession.SleepTimeout);
		// The toggle was turned off, so the sensor's sound setting becomes 0 and its hit buzzer
		// turns off.
		Assert.Equal(0, Sensor.DeviceSession.SoundEnabled);
		Assert.False(Sensor.DeviceInfo.HitSoundBuzzer);
		Assert.True(MainMenu.IsOpen);

		// An emptied input keeps its value, so the next start's scan can apply the settings.
		OpenSettings();
		// The backspace deletes the selected text and leaves the input empty, yet the file must
		// still hold 7.
		TypeSleepTimeout("\b");
		Click("applyChangesButton");
		Assert.Contains("sleepTimeout=\"7\"", File.ReadAllText(Settings.CurrentSettings));
		// After the restart, the device scan applies the stored settings again, so a sleep timeout
		// of 7 proves the value survived.
		Restart();
		StartWithSensor();
		Assert.Equal(7, Sensor.DeviceSession.SleepTimeout);
	}

	[Fact]
	public void CancelAsksToSaveOnlyAfterAChangeAndNoPutsTheSavedSettingsBack()
	{
		OpenSettings();
		Click("cancelButton");
		// Two frames give an alert time to appear, and none may appear when nothing changed.
		EngineLoop.RunFrames(2);
		Assert.Empty(UIPopupManager.Instance.activePopups.OfType<UIPopupAlert>());
		Assert.True(MainMenu.IsOpen);

		OpenSettings();
		SleepTimeout.text = "9";
		Click("cancelButton");
		UIPopupAlert alert = OpenPopup<UIPopupAlert>();
		Assert.Equal(ScriptLocalization.ScriptAccess.SAVE_CHANGES.ToUpper(), alert.window.headerLabel);
		alert.window.leftButton.onClick.Invoke();

		Assert.Equal("5", SleepTimeout.text);
		// Nothing was applied in this test and the base constructor deleted the file, so "No" must
		// not create it.
		Assert.False(File.Exists(Settings.CurrentSettings));
		Assert.True(MainMenu.IsOpen);
	}

	[Fact]
	public void ResetPutsTheDefaultsIntoTheScreenOnly()
	{
		OpenSettings();
		SleepTimeout.text = "7";
		Click("applyChangesButton");
		OpenSettings();

		Click("resetToDefaultsButton");
		// The right button confirms the reset.
		OpenPopup<UIPopupAlert>().window.rightButton.onClick.Invoke();

		Assert.Equal("5", SleepTimeout.text);
		Assert.Contains("sleepTimeout=\"7\"", File.ReadAllText(Settings.CurrentSettings));
		Assert.True(Settings.IsOpen);
	}

	[Fact]
	public void TheLanguageDropdownSwitchesTheLanguage()
	{
		OpenSettings();
		try
		{
			Widget<UIDropdown>(Settings, "languageDropdown").SelectItem("French");

			Assert.Equal("French", LocalizationManager.CurrentLanguage);
			Assert.Equal("Oui", ScriptLocalization.ScriptAccess.YES);
			Assert.Equal("À genoux", Widget<UIDropdown>(Settings, "bodyPositionDropdown").Items[1].Text);
		}
		finally
		{
			// Runs even when an assertion fails, so the language is restored for the next test.
			LocalizationManager.CurrentLanguage = "English";
		}
	}
}
