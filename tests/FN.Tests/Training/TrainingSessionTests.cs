/*
 * Each test drives the player on the simulated sensor through the helpers of StartedPlayerTest: it
 * runs frames past the splash screen and device scan, presses screen buttons found by widget name,
 * and waits on frames with RunUntil until the expected state shows up. StartConnected opens a
 * connected session, and StartStreaming then starts the sensor's stream from the training screen,
 * so tests that need frames or shots call it first. Assertions read the shared singletons
 * (TrainingSessionManager, DeviceManager, UIPopupManager) and the sessions those hold. Events are
 * subscribed only after the session exists, so anything raised before that is not seen.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Source.GameObjects;
using Assets.Source.GameObjects.Hardware;
using DORDANOR.Art.UI;
using DORDANOR.FN.UI;
using DORDANOR.UI;
using I2.Loc;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// New and live sessions from the player's start on the simulated sensor: the new session screen
/// uploads the session, the training screen's controls act on every session, and the live loop
/// turns the sensor's frames into shots.
/// </summary>
public class TrainingSessionTests : StartedPlayerTest
{
	/// <summary>
	/// Looked up on every access, with inactive objects included, so it resolves before the
	/// training screen has opened.
	/// </summary>
	private static TrainingSessionScreenUI Training => UI.GetComponentInChildren<TrainingSessionScreenUI>(true);
	private static TrainingSessionManager Manager => TrainingSessionManager.Instance;

	/// <summary>
	/// Waits for an alert and fails the test if none opens in time; if several are open, the first
	/// in the popup manager's list is returned.
	/// </summary>
	private static UIPopupAlert Alert(float timeoutSeconds = 5f)
	{
		RunUntil(() => UIPopupManager.Instance.activePopups.OfType<UIPopupAlert>().Any(), timeoutSeconds);
		return UIPopupManager.Instance.activePopups.OfType<UIPopupAlert>().First();
	}

	[Fact]
	public void AStandAloneSessionIsUploadedToTheSensorAndTheProgramReturnsToTheMainMenuAndTheNextStartKeepsTheChoice()
	{
		// A cleared distance fails the upload with an alert; after it the next start goes through.
		StartWithSensor();
		Widget<Button>(MainMenu, "newSessionButton").onClick.Invoke();
		NewSessionScreenUI newSession = UI.GetComponentInChildren<NewSessionScreenUI>(true);
		RunUntil(() => newSession.IsOpen);
		Widget<UIDropdown>(newSession, "connectionModeDropdown").SelectItemByUUID("Stand-Alone");
		Widget<InputField>(newSession, "simulatedTargetDistanceInput").text = "";
		Widget<Button>(newSession, "startTrainingButton").onClick.Invoke();
		// Waits 60 seconds instead of Alert's default 5, since the alert only opens once the
		// upload attempt has ended.
		UIPopupAlert failed = Alert(60f);
		Assert.Equal(ScriptLocalization.ScriptAccess.UPLOAD_FAILED, failed.message);
		failed.window.rightButton.onClick.Invoke();
		// The retry waits until the alert is gone and the device manager has stopped iterating
		// devices, so the second upload does not start while the failed one is still running.
		RunUntil(() => UIPopupManager.Instance.activePopups.Count == 0 && !Assets.Source.Managers.DeviceManager.DeviceManager.IteratingDevices);
		Widget<InputField>(newSession, "simulatedTargetDistanceInput").text = "100";
		Widget<Button>(newSession, "startTrainingButton").onClick.Invoke();

		UIPopupAlert sent = Alert(60f);
		Assert.Equal(ScriptLocalization.ScriptAccess.SETTINGS_SENT_TO_DEVICE, sent.message);
		Assert.True(Sensor.ReadyForSession);
		// The cast throws if the first target is not a Target, which also fails the test.
		Assert.Equal("Ring", ((Target)Sensor.AllTargets[0]).TargetName);

		sent.window.rightButton.onClick.Invoke();
		RunUntil(() => MainMenu.IsOpen);
		Assert.False(Manager.InSession);

		// The next start's new session screen opens with the stored choice.
		Restart();
		StartWithSensor();
		Widget<Button>(MainMenu, "newSessionButton").onClick.Invoke();
		Assert.Equal(Session.ConnectionMode.StandAlone, UI.GetComponentInChildren<NewSessionScreenUI>(true).ConnectionMode);
	}

	private static Session StartConnected(string trainingMode = null)
	{
		StartNewSession("Connected", trainingMode);
		// Waits for both the open screen and a session, then takes the first session as the one
		// for the sensor.
		RunUntil(() => Training.IsOpen && Manager.Sessions.Count > 0, 60f);
		return Manager.Sessions[0];
	}

	/// <summary>Starts a connected session and the sensor's stream from the training screen.</summary>
	private static Session StartStreaming()
	{
		Session session = StartConnected();
		Click("startAllCommunicationButtons");
		return session;
	}

	private static void Click(string trainingScreenButton)
	{
		Widget<Button>(Training, trainingScreenButton).onClick.Invoke();
	}

	/// <summary>Runs the player for a while whatever happens.</summary>
	private static void RunFor(float seconds)
	{
		// The condition is never true, so frames run for the full time; the result is ignored,
		// whereas the base RunUntil would fail the test on timeout.
		UnityEngine.EngineLoop.RunUntil(() => false, seconds);
	}

	[Fact]
	public void AConnectedSessionStreamsTheAimPointAndFilesScoredShotsWithTheirFollowThrough()
	{
		Session session = StartStreaming();
		var frames = new List<TrainingFrame>();
		var shots = new List<Shot>();
		// Subscribed after the stream has started, so frames and shots raised before this line are
		// not collected.
		session.OnTrainingFrameUpdated += frames.Add;
		session.OnShotAdded += shots.Add;

		RunUntil(() => shots.Count > 0, 20f);

		Assert.Equal(TrainingSessionManager.TrainingSessionMode.Connected, Manager.SessionMode);
		Assert.Equal(Devices.Devices.Count, Manager.Sessions.Count);
		Assert.Same(Sensor, session.Device);
		// More than 10 distinct X positions shows the aim point is moving, not a repeated frame.
		Assert.True(frames.Select(frame => frame.PositionX).Distinct().Count() > 10);
		Shot shot = shots[0];
		Assert.Same(shot, session.Shooters[0].Shots[0]);
		Assert.InRange(shot.score, 1f, 11f);
		Assert.Equal(3, shot.GetHitPoint().sampleType);
		Assert.True(shot.hasFollowThroughSamples);
		// Points of sample type 4 are what the test counts as follow-through: 60 to 66 of them,
		// all within 1 second after the shot's connected time stamp.
		List<CurvePoint> followThrough = shot.points.Where(point => point.sampleType == 4).ToList();
		Assert.InRange(followThrough.Count, 60, 66);
		Assert.All(followThrough, point => Assert.InRange(point.timeStamp, shot.connectedTimeStamp + 0.001f, shot.connectedTimeStamp + 1f));
		// The sample count must include the follow-through points added after the hit.
		Assert.Equal(shot.points.Count, shot.sampleCount);
	}

	[Fact]
	public void PausingStopsTheStreamAndStartingAgainResumesIt()
	{
		Session session = StartStreaming();
		int frames = 0;
		session.OnTrainingFrameUpdated += frame => frames++;
		RunUntil(() => frames > 0);

		Click("pauseAllCommunicationButtons");
		RunFor(0.5f);
		// The count is taken 0.5 seconds after pausing, so frames already on their way are
		// absorbed; the next second must add none.
		int framesWhilePaused = frames;
		RunFor(1f);

		Assert.False(session.DeviceCommunicationMode);
		Assert.Equal(framesWhilePaused, frames);
		// Starting again is only possible once the start button is interactable again.
		RunUntil(() => Widget<Button>(Training, "startAllCommunicationButtons").interactable, 10f);
		Click("startAllCommunicationButtons");
		RunUntil(() => frames > framesWhilePaused);
		Assert.True(session.DeviceCommunicationMode);
	}

	[Fact]
	public void RestartingAllSessionsClearsTheirShots()
	{
		Session session = StartStreaming();
		RunUntil(() => session.Shooters[0].Shots.Count > 0, 20f);

		Click("restartAllButtons");
		UIPopupAlert restart = Alert();
		Assert.StartsWith(ScriptLocalization.ScriptAccess.SURE_RESTART_ALL_SESSIONS, restart.message);
		// The shots are checked without running a frame, so confirming must clear them at once.
		restart.window.rightButton.onClick.Invoke();

		Assert.Empty(session.Shooters[0].Shots);
		Assert.Empty(session.pendingShots);
	}

	[Fact]
	public void SoftwareZeroStartsTheStreamAndRecordsZeroingShotsApartFromTheSession()
	{
		Session session = StartConnected();
		Shooter shooter = session.Shooters[0];

		Click("startSoftwareZeroAllButtons");
		// Starting software zero turns the stream on by itself.
		Assert.True(shooter.IsInSoftwareZero);
		Assert.True(session.DeviceCommunicationMode);
		RunUntil(() => shooter.GetShotCount() > 0, 20f);
		// Zeroing shots show in GetShotCount but are not filed into Shots, and stopping software
		// zero resets that count to 0.
		Assert.Empty(shooter.Shots);

		Click("stopSoftwareZeroAllButtons");
		Assert.False(shooter.IsInSoftwareZero);
		Assert.Equal(0, shooter.GetShotCount());
	}

	[Fact]
	public void AFieldSessionHidesSoftwareZeroAndSkillLevelAndBodyPositionAreSetForAllSessions()
	{
		Session session = StartConnected("Field");

		Assert.False(Widget<Button>(Training, "startSoftwareZeroAllButtons").gameObject.activeSelf);
		Assert.False(Widget<Button>(Training, "stopSoftwareZeroAllButtons").gameObject.activeSelf);

		Widget<UIDropdown>(Training, "allSkillLevelsDropdown").SelectItemByUUID("Expert");
		Widget<UIDropdown>(Training, "allBodyPositionsDropdown").SelectItemByUUID("Prone");

		Assert.Equal(Shooter.SkillLevels.Expert, session.Shooters[0].SkillLevel);
		Assert.Equal(Shooter.BodyPositions.Prone, session.Shooters[0].BodyPosition);

		// The viewer's own body position dropdown shows the choice made for all sessions and
		// writes a new choice back to the shooter.
		UIDropdown viewerBodyPosition = Widget<UIDropdown>(Widget<SessionViewerUI>(Training, "primarySessionViewer"), "bodyPositionDropdown");
		Assert.True(viewerBodyPosition.gameObject.activeSelf);
		Assert.Equal("Prone", viewerBodyPosition.SelectedItems.Single().UUID);
		viewerBodyPosition.SelectItemByUUID("Kneeling");
		Assert.Equal(Shooter.BodyPositions.Kneeling, session.Shooters[0].BodyPosition);
	}

	[Fact]
	public void ExitWarnsOfUnsavedShotsAndReturnsToTheMainMenu()
	{
		Session session = StartStreaming();
		// The exit alert is only checked once the session reports unsaved data.
		RunUntil(() => session.IsDirty, 20f);

		Click("exitSessionButtons");
		UIPopupAlert exit = Alert();
		// EndsWith is used because the unsaved-data warning comes at the end of a longer message.
		Assert.EndsWith(ScriptLocalization.ScriptAccess.UNSAVED_DATA_WILL_BE_LOST, exit.message);
		exit.window.rightButton.onClick.Invoke();

		RunUntil(() => MainMenu.IsOpen);
		Assert.False(Manager.InSession);
		Assert.Empty(Manager.Sessions);
		Assert.Empty(session.Shooters);
	}

	[Fact]
	public void AShotWaitingForItsFollowThroughIsFiledWhenTheStreamPauses()
	{
		Session session = StartStreaming();
		var shots = new List<Shot>();
		session.OnShotAdded += shots.Add;
		// A pending shot is still collecting its follow-through, so OnShotAdded has not been
		// raised yet.
		RunUntil(() => session.pendingShots.Count > 0, 20f);
		Shot pending = session.pendingShots[0];
		Assert.Empty(shots);

		// Pausing files the pending shot at once, with no frames run in between.
		Click("pauseAllCommunicationButtons");

		Assert.Equal(new[] { pending }, shots);
		Assert.True(pending.hasFollowThroughSamples);
		Assert.Empty(session.pendingShots);
	}

	[Fact]
	public void AfterAWatchedSessionViewersAreCountedAndAViewersCommentEchoedBackIsHeldOnceAndRemovedByItsId()
	{
		// The training screen first opens to watch a networked session, then for the connected one.
		StartWithSensor();
		// The training screen is opened and exited once for a networked session before the
		// connected session opens it again.
		Widget<Button>(MainMenu, "networkedSessionButton").onClick.Invoke();
		RunUntil(() => Training.IsOpen);
		Click("exitSessionButtons");
		Alert().window.rightButton.onClick.Invoke();
		Session session = StartStreaming();
		// The viewer count text updates without running a frame.
		DORDANOR.Networking.Core.FNNetworkManager.Instance.ViewerChange(2);
		Assert.Equal("2", Widget<Text>(Training, "connectionCountText").text);
		// Waiting for an empty pending list makes sure the first shot has been filed with its
		// follow-through.
		RunUntil(() => session.Shooters[0].Shots.Count > 0 && session.pendingShots.Count == 0, 20f);
		Shot shot = session.Shooters[0].Shots[0];
		Comment comment = new Comment("Viewer", "0", "Steady", Comment.DefaultColor);

		Manager.NetworkedAddShotComment(session.GUID, shot.id, comment);
		// A copy rebuilt from JSON is a different object with the same content, yet it is not
		// added a second time.
		Manager.NetworkedAddShotComment(session.GUID, shot.id, Comment.FromJSON(comment.toJSON().toString()));
		Assert.Single(shot.Comments);

		// Removal is also done with a JSON copy, so the comment is matched without the original
		// instance.
		Manager.NetworkedRemoveShotComment(session.GUID, shot.id, Comment.FromJSON(comment.toJSON().toString()));
		Assert.Empty(shot.Comments);
	}
}
