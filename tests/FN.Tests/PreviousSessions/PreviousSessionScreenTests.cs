/*
 * Drives the previous-sessions screen through its named widgets, the way a user clicks it. The
 * constructor runs after the base class has started the player. It deletes the sessions folder and
 * a second folder so that each test starts with no files. Helpers write shot files with a chosen
 * write time, open the screen from the main menu, record on the sensor and download its memory
 * through the save popup. The tests cover the list and its sort toggles, the filter, the
 * selection, loading a file from elsewhere, making and removing folders, downloads that create,
 * replace or find nothing, and opening the selection as saved sessions.
 */
using System;
using System.Collections.Generic;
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

/// <summary>
/// The previous-sessions screen opened from the main menu, over shot files saved under the
/// sessions folder of the test run's HOME (emptied before each test).
/// </summary>
public class PreviousSessionScreenTests : StartedPlayerTest
{
	/// <summary>
	/// The folder browsers report paths below this prefix with "/", so the comparisons further down
	/// add "/" where the files are written with "\\".
	/// </summary>
	private static readonly string SessionsFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\FN\\Expert\\Sessions";

	/// <summary>A folder elsewhere on the machine, for files loaded from outside the sessions folder.</summary>
	private static readonly string ElsewhereFolder = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Elsewhere");

	/// <summary>
	/// The base constructor has already loaded the scene and started the engine when these folders
	/// are deleted.
	/// </summary>
	public PreviousSessionScreenTests()
	{
		foreach (string folder in new[] { SessionsFolder, ElsewhereFolder })
			if (Directory.Exists(folder))
				Directory.Delete(folder, true);
	}

	/// <summary>
	/// Looked up with inactive children included, so the screen is found before it opens. Inside
	/// this class the name hides UnityEngine.Screen.
	/// </summary>
	private static PreviousSessionScreenUI Screen => UI.GetComponentInChildren<PreviousSessionScreenUI>(true);

	/// <summary>The rows shown in a list of the screen, top to bottom.</summary>
	private static List<PreviousSessionEntry> Rows(string container)
	{
		// Only active rows whose direct parent is the container count, so an entry nested deeper
		// inside a row is left out.
		return Widget<RectTransform>(Screen, container).GetComponentsInChildren<PreviousSessionEntry>()
			.Where(row => row.transform.parent.name == container).ToList();
	}

	private static string[] Names(string container) => Rows(container).Select(row => row.FileName).ToArray();

	/// <summary>Clicks the main menu's previous-sessions button once the sensor scan is over.</summary>
	private static void OpenScreen()
	{
		// The previous-sessions button is clicked only after StartWithSensor.
		StartWithSensor();
		Widget<Button>(MainMenu, "previousSessionButton").onClick.Invoke();
		RunUntil(() => Screen.IsOpen, 5f);
		// Rows are read only after two more frames than the one that opens the screen.
		EngineLoop.RunFrames(2);
	}

	/// <summary>
	/// The sensor records for a while with the ring target uploaded, as in a session; the session's
	/// variables are cleared after it as the main menu clears them.
	/// </summary>
	private static void RecordOnSensor(float seconds)
	{
		// The order matters: the device and its ring target are set before the upload,
		// communication is switched on only after the upload, and the session variables are
		// cleared after it is switched off.
		Sensor.DeviceSession.Device = Sensor;
		Sensor.Target = ModelData.RingTarget();
		Sensor.AllTargets.Add(Sensor.Target);
		Run(Devices.UploadTargets(null));
		Sensor.DeviceSession.SetDeviceCommunicationMode(true);
		// The condition is never true, so this runs the engine for the whole time and its result
		// is ignored.
		EngineLoop.RunUntil(() => false, seconds);
		Sensor.DeviceSession.SetDeviceCommunicationMode(false);
		Devices.ClearSessionVariables();
	}

	/// <summary>A shot file as the program saves a session: one shooter with the ring target and a shot per point.</summary>
	private static string SaveShotFile(string folder, string name, string shooter, DateTime written, params Vector2[] hits)
	{
		// Needed because the constructor deleted the sessions folder.
		Directory.CreateDirectory(folder);
		// The name.shooter.shotfile.json pattern is where the list's file-name and shooter columns
		// come from, as the listing test checks.
		Session session = new Session { Path = Path.Combine(folder, name + "." + shooter + ".shotfile.json"), Name = name };
		Shooter person = new Shooter { Name = shooter };
		person.AddTarget(ModelData.RingTarget());
		foreach (Vector2 hit in hits)
		{
			// Ids and numbers follow the shot count, so the hits become shots 0, 1, 2 and so on,
			// in order.
			Shot shot = new Shot { id = "" + person.GetShotCount(), number = person.GetShotCount() };
			shot.points.Add(new CurvePoint(hit));
			person.AddShot(shot, false);
		}
		session.Shooters.Add(person);
		ShotFile.WriteShotFile(session);
		// Set after writing, so the Date column shows this time and not the time the file was
		// saved.
		File.SetLastWriteTime(session.Path, written);
		return session.Path;
	}

	/// <summary>Downloads from the sensor into the one folder under the sessions folder.</summary>
	private static void Download(string shooter, string file)
	{
		// Single throws unless the save popup's browser lists exactly one folder, so the download
		// tests create one subfolder first.
		Click("downloadFromExpertButton");
		PopupSaveSession popup = OpenPopup<PopupSaveSession>();
		popup.shooterName = shooter;
		popup.fileName = file;
		Widget<Toggle>(popup.GetComponent<FolderBrowser>().FolderEntries.Single(), "selectionToggle").isOn = true;
		EngineLoop.RunFrames(1);
		popup.window.rightButton.onClick.Invoke();
	}

	private static void Click(string button) => Widget<Button>(Screen, button).onClick.Invoke();

	private static Toggle Toggle(string toggle) => Widget<Toggle>(Screen, toggle);

	/// <summary>Ticks the filter's folder browser row of a folder under the sessions folder.</summary>
	private static void TickFolder(string folder)
	{
		// Single also fails when the folder is not listed, or when it is listed twice.
		FolderBrowserEntry row = Widget<FolderBrowser>(Screen, "folderBrowser").FolderEntries.Single(entry => entry.Path == SessionsFolder + "/" + folder);
		Widget<Toggle>(row, "selectionToggle").isOn = true;
	}

	[Fact]
	public void TheShotFilesUnderTheSessionsFolderAreListedWithTheirShooterAndDate()
	{
		SaveShotFile(SessionsFolder, "Morning", "Ann", new DateTime(2024, 1, 5, 10, 30, 0));
		SaveShotFile(SessionsFolder + "\\Team", "Evening", "Bob", new DateTime(2023, 12, 1, 18, 0, 0));
		File.WriteAllText(SessionsFolder + "\\notes.txt", "not a shot file");

		OpenScreen();

		var rows = Rows("localSessionsContainer").Select(row => row.FileName + "|" + row.ShooterName + "|" + row.Date);
		// Files in subfolders are listed while the text file is not. The date is shown as
		// month/day/year, then two spaces and the 24-hour time.
		Assert.Equal(new[] { "Evening|Bob|12/01/2023  18:00", "Morning|Ann|01/05/2024  10:30" }, rows);
		Assert.False(Widget<Transform>(Screen, "localSessionsNoFilesFound").gameObject.activeSelf);
	}

	[Fact]
	public void TheSortTogglesOrderTheListByNameShooterAndDateBothWays()
	{
		SaveShotFile(SessionsFolder, "Alpha", "Cid", new DateTime(2024, 1, 5, 9, 0, 0));
		SaveShotFile(SessionsFolder, "Bravo", "Ann", new DateTime(2023, 12, 1, 9, 0, 0));
		SaveShotFile(SessionsFolder, "Charlie", "Bob", new DateTime(2024, 3, 1, 9, 0, 0));
		OpenScreen();

		// Ticking a sort toggle gives this descending order, and unticking it reverses the order.
		// By shooter, descending runs Cid, Bob, Ann, which are the shooters of Alpha, Charlie and
		// Bravo. By date, Charlie is the newest file and Bravo the oldest.
		var descending = new[]
		{
			("localSessionsFileNameSort", new[] { "Charlie", "Bravo", "Alpha" }),
			("localSessionsShooterNameSort", new[] { "Alpha", "Charlie", "Bravo" }),
			("localSessionsDateSort", new[] { "Charlie", "Alpha", "Bravo" })
		};

		foreach ((string sort, string[] order) in descending)
		{
			Toggle(sort).isOn = true;
			Assert.Equal(order, Names("localSessionsContainer"));
			Toggle(sort).isOn = false;
			Assert.Equal(Enumerable.Reverse(order), Names("localSessionsContainer"));
		}
	}

	[Fact]
	public void TheFilterKeepsTheRowsOfAShooterAndOfTheTickedFolders()
	{
		SaveShotFile(SessionsFolder + "\\Team", "Evening", "Bob", DateTime.Now);
		SaveShotFile(SessionsFolder + "\\Team", "Noon", "Ann", DateTime.Now);
		SaveShotFile(SessionsFolder + "\\Club", "Morning", "Ann", DateTime.Now);
		SaveShotFile(SessionsFolder, "Solo", "Joanna", DateTime.Now);
		OpenScreen();
		Toggle("filterDropdown").isOn = true;

		// The filter text matches shooter names in any case and anywhere in the name. Solo stays
		// because its shooter's name contains "ann", while the Bob file is dropped.
		Toggle("masterShooterFilter").isOn = true;
		Widget<InputField>(Screen, "shooterFilter").text = "ANN";
		Click("filterApplyButton");

		Assert.Equal(new[] { "Morning", "Noon", "Solo" }, Names("localSessionsContainer"));
		// Applying the filter also closes the filter dropdown.
		Assert.False(Toggle("filterDropdown").isOn);

		// The shooter filter stays on while the Team folder is ticked, so the two conditions
		// combine and only Team's Ann file is left.
		Toggle("filterDropdown").isOn = true;
		Toggle("masterFolderFilter").isOn = true;
		TickFolder("Team");
		Click("filterApplyButton");

		Assert.Equal(new[] { "Noon" }, Names("localSessionsContainer"));
	}

	[Fact]
	public void CancelRestoresTheAppliedFilterAndResetClearsIt()
	{
		SaveShotFile(SessionsFolder + "\\Team", "Evening", "Bob", DateTime.Now);
		SaveShotFile(SessionsFolder + "\\Club", "Morning", "Ann", DateTime.Now);
		OpenScreen();
		Toggle("masterShooterFilter").isOn = true;
		Widget<InputField>(Screen, "shooterFilter").text = "bob";
		Click("filterApplyButton");

		Widget<InputField>(Screen, "shooterFilter").text = "ann";
		Toggle("masterFolderFilter").isOn = true;
		// Cancel discards the edits made after the last apply. The shooter text goes back to what
		// was applied and the folder switch goes back to off.
		Click("filterCancelButton");

		Assert.Equal("bob", Widget<InputField>(Screen, "shooterFilter").text);
		Assert.False(Toggle("masterFolderFilter").isOn);
		Assert.Equal(new[] { "Evening" }, Names("localSessionsContainer"));

		TickFolder("Club");
		// Reset clears the text, the shooter switch and the folder ticks. The list keeps its old
		// rows until Apply is clicked.
		Click("filterResetButton");

		Assert.Equal("", Widget<InputField>(Screen, "shooterFilter").text);
		Assert.False(Toggle("masterShooterFilter").isOn);
		Assert.Empty(Widget<FolderBrowser>(Screen, "folderBrowser").SelectedFolderEntries);
		Click("filterApplyButton");
		Assert.Equal(new[] { "Evening", "Morning" }, Names("localSessionsContainer"));
	}

	[Fact]
	public void ARowClickedInTheLocalListIsSelectedAndClickedAgainInTheSelectionIsUnselected()
	{
		SaveShotFile(SessionsFolder, "Alpha", "Ann", DateTime.Now);
		SaveShotFile(SessionsFolder, "Bravo", "Bob", DateTime.Now);
		OpenScreen();
		PreviousSessionEntry bravo = Rows("localSessionsContainer")[1];

		// Selecting a row copies it to the selection list and disables it in the local list. It
		// also enables Open and hides the instructions.
		bravo.button.onClick.Invoke();

		Assert.Equal(new[] { "Bravo" }, Names("selectedSessionsContainer"));
		Assert.False(bravo.button.interactable);
		Assert.True(Widget<Button>(Screen, "openSelectedButton").interactable);
		Assert.False(Widget<Transform>(Screen, "selectedSessionsInstructions").gameObject.activeSelf);

		Rows("selectedSessionsContainer")[0].button.onClick.Invoke();
		// The selection list is checked one frame after the click that removes the row.
		EngineLoop.RunFrames(1);

		Assert.Empty(Names("selectedSessionsContainer"));
		Assert.True(bravo.button.interactable);
		Assert.False(Widget<Button>(Screen, "openSelectedButton").interactable);
		Assert.True(Widget<Transform>(Screen, "selectedSessionsInstructions").gameObject.activeSelf);

		// Once unselected, the same row can be selected again.
		bravo.button.onClick.Invoke();
		Assert.Equal(new[] { "Bravo" }, Names("selectedSessionsContainer"));
	}

	[Fact]
	public void AShotFileLoadedFromTheMachineGoesIntoTheSelection()
	{
		string file = SaveShotFile(ElsewhereFolder, "Range", "Dan", DateTime.Now);
		OpenScreen();

		Click("loadFromSystemButton");
		PopupDownloadShots popup = OpenPopup<PopupDownloadShots>();
		FolderBrowser browser = popup.GetComponent<FolderBrowser>();
		// The browser starts at the root "/". Each folder on the file's path is expanded with its
		// accordion toggle so that its children get entries, and the next entry is found as parent
		// path plus "/" plus name.
		FolderBrowserEntry row = browser.FolderEntries.Single(entry => entry.Path == "/");
		foreach (string folder in Path.GetDirectoryName(file).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
		{
			Widget<Toggle>(row, "accordianToggle").isOn = true;
			row = browser.FolderEntries.Single(entry => entry.Path == row.Path.TrimEnd('/') + "/" + folder);
		}
		Widget<Toggle>(row, "accordianToggle").isOn = true;
		// Ticking the file's own entry, not a folder's, is what gets loaded.
		Widget<Toggle>(browser.FolderEntries.Single(entry => entry.Path == file), "selectionToggle").isOn = true;
		popup.window.rightButton.onClick.Invoke();

		var selected = Rows("selectedSessionsContainer").Select(entry => entry.FileName + "|" + entry.ShooterName + "|" + entry.path);
		// The file keeps its own path; it is not copied into the sessions folder.
		Assert.Equal(new[] { "Range|Dan|" + file }, selected);
		Assert.True(Widget<Button>(Screen, "openSelectedButton").interactable);
	}

	[Fact]
	public void ASessionFolderIsCreatedAndRemovedInTheSaveDialogsFolderBrowser()
	{
		OpenScreen();
		Click("downloadFromExpertButton");
		PopupSaveSession popup = OpenPopup<PopupSaveSession>();
		FolderBrowser browser = popup.GetComponent<FolderBrowser>();

		// The new-folder button chosen is the one directly under the popup, not a button of the
		// same name inside a browser row.
		Button newFolder = popup.GetComponentsInChildren<Button>().Single(button => button.name == "newFolderButton" && button.transform.parent == popup.transform);
		newFolder.onClick.Invoke();
		UIPopupPrompt prompt = OpenPopup<UIPopupPrompt>();
		// OK stays disabled until a folder name is typed.
		Assert.False(prompt.window.rightButton.interactable);
		prompt.inputField.text = "Club";
		prompt.window.rightButton.onClick.Invoke();

		Assert.True(Directory.Exists(SessionsFolder + "\\Club"));
		FolderBrowserEntry club = browser.FolderEntries.Single();
		Assert.Equal(SessionsFolder + "/Club", club.Path);

		// A second folder lists both afresh, with the tick on the first one cleared.
		Widget<Toggle>(club, "selectionToggle").isOn = true;
		// The second prompt is opened only after the first has left the active popups.
		RunUntil(() => !UIPopupManager.Instance.activePopups.Contains(prompt));
		newFolder.onClick.Invoke();
		prompt = OpenPopup<UIPopupPrompt>();
		prompt.inputField.text = "Range";
		prompt.window.rightButton.onClick.Invoke();
		// The prefix and its "/" are cut off and the names sorted, so the browser's own order
		// doesn't matter.
		Assert.Equal(new[] { "Club", "Range" }, browser.FolderEntries.Select(entry => entry.Path.Substring(SessionsFolder.Length + 1)).OrderBy(name => name));
		// Relisting after the new folder clears the tick set on the first folder.
		Assert.Empty(browser.SelectedFolderEntries);
		club = browser.FolderEntries.Single(entry => entry.Path.EndsWith("Club"));

		Widget<Button>(club, "removeFolderButton").onClick.Invoke();
		UIPopupAlert alert = OpenPopup<UIPopupAlert>();
		// Confirming the alert deletes the folder from disk and from the browser.
		alert.window.rightButton.onClick.Invoke();

		Assert.False(Directory.Exists(SessionsFolder + "\\Club"));
		Assert.EndsWith("Range", browser.FolderEntries.Single().Path);
		Directory.Delete(SessionsFolder + "\\Range");
	}

	[Fact]
	public void TheSensorsMemoryIsDownloadedIntoANamedShotFileThatJoinsTheList()
	{
		// Download needs exactly one folder in the browser.
		Directory.CreateDirectory(SessionsFolder + "\\Team");
		StartNewSession("Stand-Alone");
		// Starting a stand-alone session brings up an alert. After it is dismissed the engine runs
		// a full seven seconds, so that the sensor records before the screen opens.
		RunUntil(() => UIPopupManager.Instance.activePopups.OfType<UIPopupAlert>().Any(), 60f);
		OpenPopup<UIPopupAlert>().window.rightButton.onClick.Invoke();
		EngineLoop.RunUntil(() => false, 7f);
		OpenScreen();

		Download("Eve", "Range");

		RunUntil(() => Names("localSessionsContainer").Contains("Range") && UIPopupManager.Instance.activePopups.Count == 0);
		// Every downloaded shot scores between 1 and 11. The ring target's best score is 10.99 at
		// the centre.
		Assert.All(ShotFile.ReadShotFile(SessionsFolder + "\\Team\\Range.Eve.shotfile.json").Shooters[0].Shots, shot => Assert.InRange(shot.score, 1f, 11f));
		PreviousSessionEntry row = Rows("localSessionsContainer").Single();
		Assert.Equal("Range|Eve", row.FileName + "|" + row.ShooterName);
		Assert.EndsWith("/FN/Expert/Sessions/Team/Range.Eve.shotfile.json", row.path);
		Shooter downloaded = ShotFile.ReadShotFile(row.path).Shooters[0];
		Assert.NotEmpty(downloaded.Shots);
		Assert.Equal("Ring", downloaded.Targets[0].TargetName);
		// Each shot carries the ring target number of the target it was shot on.
		Assert.All(downloaded.Shots, shot => Assert.Equal(downloaded.Targets[0].RingTargetNumber, shot.ringTarget));
	}

	[Fact]
	public void ADownloadOverAnExistingFileAsksAndReplacesIt()
	{
		// This older file has the same name and shooter that the download uses.
		string old = SaveShotFile(SessionsFolder + "\\Team", "Range", "Eve", new DateTime(2023, 12, 1, 9, 0, 0));
		OpenScreen();
		RecordOnSensor(7f);

		Download("Eve", "Range");
		UIPopupAlert alert = OpenPopup<UIPopupAlert>();
		// The download asks before overwriting, and confirming replaces the file.
		Assert.Equal(ScriptLocalization.ScriptAccess.FILE_WITH_NAME_ALREADY_EXISTS, Widget<Text>(alert, "messageText").text);
		alert.window.rightButton.onClick.Invoke();

		RunUntil(() => Names("localSessionsContainer").Contains("Range") && UIPopupManager.Instance.activePopups.Count == 0);
		// A changed date shows the file was written again. The old path still reads shots because
		// the new content took its place.
		Assert.NotEqual("12/01/2023  09:00", Rows("localSessionsContainer").Single().Date);
		Assert.NotEmpty(ShotFile.ReadShotFile(old).Shooters[0].Shots);
	}

	[Fact]
	public void ASensorWithNothingRecordedGivesTheNoSessionsAlertAndNoFile()
	{
		Directory.CreateDirectory(SessionsFolder + "\\Team");
		OpenScreen();

		Download("Eve", "Range");

		UIPopupAlert alert = OpenPopup<UIPopupAlert>();
		Assert.Equal(ScriptLocalization.ScriptAccess.NO_SESSIONS_FOUND, Widget<Text>(alert, "messageText").text);
		Assert.Empty(Directory.GetFiles(SessionsFolder + "\\Team"));
		// The test ends only once the progress popup has closed, or fails after 2 seconds.
		RunUntil(() => !UIPopupManager.Instance.activePopups.OfType<UIPopupProgress>().Any(), 2f);
	}

	[Fact]
	public void OpeningTheSelectionStartsASavedSessionPerFileInTheTrainingScreen()
	{
		// Two hits in the first file and one in the second, so each session's shot count shows
		// which file it came from.
		SaveShotFile(SessionsFolder, "Alpha", "Ann", DateTime.Now, new Vector2(1, 2), new Vector2(-3, 4));
		SaveShotFile(SessionsFolder + "\\Team", "Bravo", "Bob", DateTime.Now, new Vector2(5, 5));
		OpenScreen();
		// Clicking every listed row selects them all.
		foreach (PreviousSessionEntry row in Rows("localSessionsContainer"))
			row.button.onClick.Invoke();

		Click("openSelectedButton");

		TrainingSessionManager manager = TrainingSessionManager.Instance;
		RunUntil(() => UI.GetComponentInChildren<TrainingSessionScreenUI>(true).IsOpen, 5f);
		Assert.False(Screen.IsOpen);
		Assert.True(manager.InSession);
		Assert.Equal(TrainingSessionManager.TrainingSessionMode.Saved, manager.SessionMode);
		var sessions = manager.Sessions.Select(session => session.Name + "|" + session.Shooters[0].Name + "|" + session.Shooters[0].Shots.Count);
		// Opening the selection closes this screen and starts one saved session per file, in
		// selection order.
		Assert.Equal(new[] { "Alpha|Ann|2", "Bravo|Bob|1" }, sessions);
	}
}
