/*
 * Runs the viewer on a live session of the simulated sensor. One test checks the device tab's live
 * readout of id, connection, on-target state and tilt. The other saves the session as a shot file
 * in a new Live folder, then saves again under the same name, which replaces the file only after
 * the replace alert is confirmed.
 */
using System.IO;
using System.Linq;
using Assets.Source.Data;
using Assets.Source.GameObjects;
using DORDANOR.Art.UI;
using DORDANOR.FN.UI;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The viewer's jobs on a live session of the simulated sensor.</summary>
public class LiveSessionViewerTests : ViewerTest
{
	[Fact]
	public void TheDeviceTabReadsOutTheSensorLive()
	{
		StartLive(0);
		Widget<Toggle>(Viewer, "deviceToggle").isOn = true;
		DeviceDataUI readout = Part<DeviceDataUI>();
		EngineLoop.RunFrames(10);

		Assert.Equal("SIM-0001", Widget<Text>(readout, "idText").text);
		Assert.Equal(ScriptLocalization.ScriptAccess.BLUETOOTH, Widget<Text>(readout, "connectionText").text);
		Assert.True(Sensor.IsOnTarget);
		Assert.Equal(1f, Widget<CanvasGroup>(readout, "tiltCanvasGroup").alpha);
		// The readout takes the newest frame's tilt on its next update.
		RunUntil(() => Widget<Text>(readout, "tiltText").text == Sensor.TiltDeg.ToString(), 5f);
	}

	[Fact]
	public void TheSessionIsSavedToAShotFileAndReplacesItOnlyWhenAsked()
	{
		Session session = StartLive(1);
		string folder = SessionsFolder + "\\Live";
		// The Live folder is deleted first so the new-folder prompt creates it afresh.
		if (Directory.Exists(folder))
			Directory.Delete(folder, true);
		PopupSaveSession save = OpenSave();
		Widget<Button>(save, "newFolderButton").onClick.Invoke();
		UIPopupPrompt prompt = OpenPopup<UIPopupPrompt>();
		prompt.inputField.text = "Live";
		prompt.window.rightButton.onClick.Invoke();
		Widget<Toggle>(save.GetComponent<FolderBrowser>().FolderEntries.Single(entry => entry.Path.EndsWith("Live")), "selectionToggle").isOn = true;
		Widget<InputField>(save, "fileNameInput").text = "Morning";
		// The path is read before confirming, since the assertions re-read the file at that path.
		string path = save.GetSavePath();
		save.window.rightButton.onClick.Invoke();

		int saved = session.Shooters[0].GetShotCount();
		Assert.Equal(saved, ShotFile.ReadShotFile(path).Shooters[0].GetShotCount());
		Assert.False(session.IsDirty);

		// The live stream keeps adding shots; waiting for a count above the saved one makes the
		// second save differ from the file on disk.
		RunUntil(() => session.Shooters[0].GetShotCount() > saved, 20f);
		save = OpenSave();
		Widget<Toggle>(save.GetComponent<FolderBrowser>().FolderEntries.Single(entry => entry.Path.EndsWith("Live")), "selectionToggle").isOn = true;
		save.window.rightButton.onClick.Invoke();
		// Saving to the same name raises the replace alert, and the file still holds the earlier
		// count until its right button is pressed.
		UIPopupAlert replace = OpenPopup<UIPopupAlert>();
		Assert.Equal(ScriptLocalization.ScriptAccess.FILE_WITH_NAME_ALREADY_EXISTS, replace.message);
		Assert.Equal(saved, ShotFile.ReadShotFile(path).Shooters[0].GetShotCount());
		replace.window.rightButton.onClick.Invoke();

		Assert.Equal(session.Shooters[0].GetShotCount(), ShotFile.ReadShotFile(path).Shooters[0].GetShotCount());
		Directory.Delete(folder, true);
	}

	/// <summary>
	/// Opens the save popup from the viewer's save button and returns it once shown.
	/// </summary>
	private static PopupSaveSession OpenSave()
	{
		Widget<Button>(Viewer, "saveSessionButtons").onClick.Invoke();
		return OpenPopup<PopupSaveSession>();
	}
}
