using System.Linq;
using Assets.Source.GameObjects;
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
	private static NewSessionScreenUI NewSession => UI.GetComponentInChildren<NewSessionScreenUI>(true);
	private static TrainingSessionScreenUI Training => UI.GetComponentInChildren<TrainingSessionScreenUI>(true);
	private static TrainingSessionManager Manager => TrainingSessionManager.Instance;

	/// <summary>Opens the new session screen from the main menu and starts the upload in the connection mode.</summary>
	private static void StartTraining(string connectionMode)
	{
		StartWithSensor();
		Widget<Button>(MainMenu, "newSessionButton").onClick.Invoke();
		RunUntil(() => NewSession.IsOpen);
		Widget<UIDropdown>(NewSession, "connectionModeDropdown").SelectItemByUUID(connectionMode);
		Widget<Button>(NewSession, "startTrainingButton").onClick.Invoke();
	}

	private static UIPopupAlert Alert(float timeoutSeconds = 5f)
	{
		RunUntil(() => UIPopupManager.Instance.activePopups.OfType<UIPopupAlert>().Any(), timeoutSeconds);
		return UIPopupManager.Instance.activePopups.OfType<UIPopupAlert>().First();
	}

	[Fact]
	public void AStandAloneSessionIsUploadedToTheSensorAndTheProgramReturnsToTheMainMenu()
	{
		StartTraining("Stand-Alone");

		UIPopupAlert sent = Alert(60f);
		Assert.Equal(ScriptLocalization.ScriptAccess.SETTINGS_SENT_TO_DEVICE, sent.message);
		Assert.True(Sensor.ReadyForSession);
		Assert.Equal("Ring", ((Target)Sensor.AllTargets[0]).TargetName);

		sent.window.rightButton.onClick.Invoke();
		RunUntil(() => MainMenu.IsOpen);
		Assert.False(Manager.InSession);
	}

	/// <summary>Starts a connected session and the sensor's stream from the training screen.</summary>
	private static Session StartStreaming()
	{
		StartTraining("Connected");
		RunUntil(() => Training.IsOpen && Manager.Sessions.Count > 0, 60f);
		Widget<Button>(Training, "startAllCommunicationButtons").onClick.Invoke();
		return Manager.Sessions[0];
	}

	[Fact]
	public void AConnectedSessionStreamsTheAimPointAndFilesScoredShotsWithTheirFollowThrough()
	{
		Session session = StartStreaming();
		var frames = new System.Collections.Generic.List<Assets.Source.GameObjects.Hardware.TrainingFrame>();
		var shots = new System.Collections.Generic.List<Shot>();
		session.OnTrainingFrameUpdated += frames.Add;
		session.OnShotAdded += shots.Add;

		RunUntil(() => shots.Count > 0, 20f);

		Assert.Equal(TrainingSessionManager.TrainingSessionMode.Connected, Manager.SessionMode);
		Assert.Same(Sensor, session.Device);
		Assert.True(frames.Select(frame => frame.PositionX).Distinct().Count() > 10);
		Shot shot = shots[0];
		Assert.Same(shot, session.Shooters[0].Shots[0]);
		Assert.InRange(shot.score, 1f, 11f);
		Assert.Equal(3, shot.GetHitPoint().sampleType);
		Assert.True(shot.hasFollowThroughSamples);
		Assert.Contains(shot.points, point => point.sampleType == 4);
	}
}
