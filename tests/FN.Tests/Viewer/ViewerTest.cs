using System;
using System.IO;
using System.Linq;
using Assets.Source.Data;
using Assets.Source.GameObjects;
using DORDANOR.FN.UI;
using DORDANOR.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The training screen's session viewer from the player's start, on saved sessions opened from the
/// previous-sessions screen, or on a live session of the simulated sensor.
/// </summary>
public abstract class ViewerTest : StartedPlayerTest
{
	protected static TrainingSessionScreenUI Training => UI.GetComponentInChildren<TrainingSessionScreenUI>(true);
	protected static SessionViewerUI Viewer => Widget<SessionViewerUI>(Training, "primarySessionViewer");

	/// <summary>The viewer's component of the type (the viewer prefab's, and the training screen has only the one viewer open).</summary>
	protected static T Part<T>() where T : Component => Viewer.GetComponentsInChildren<T>(true).First();

	protected static readonly string SessionsFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\FN\\Expert\\Sessions";

	/// <summary>
	/// For each name a shot file of shooter Ann's session of three shots on a ring target (hits at
	/// x = 10, -20 and 40 mm, y = 5 mm, each closing in from 30 mm off over 100 samples) in the
	/// sessions folder, opened from the previous-sessions screen.
	/// </summary>
	protected static Session[] OpenSaved(params string[] names)
	{
		names = names.DefaultIfEmpty("Range").ToArray();
		foreach (string name in names)
		{
			Directory.CreateDirectory(SessionsFolder);
			Session session = new Session { Name = name, Path = Path.Combine(SessionsFolder, name + ".Ann.shotfile.json") };
			Shooter shooter = new Shooter { Name = "Ann", Id = "0", SerialNumber = "SIM-0001", Weapon = "M4" };
			Target target = ModelData.RingTarget();
			shooter.AddTarget(target);
			float[] hits = { 10f, -20f, 40f };
			for (int number = 0; number < hits.Length; number++)
			{
				float hitX = hits[number];
				Shot shot = ModelData.Shot(number, 100, i => hitX + 30f * (99 - i) / 99f);
				foreach (CurvePoint point in shot.points)
					point.point.y = 5f;
				shot.score = target.CalculateScore(shot.GetHitPoint().point);
				shooter.AddShot(shot, false);
			}
			session.Shooters.Add(shooter);
			ShotFile.WriteShotFile(session);
		}

		StartWithSensor();
		PreviousSessionScreenUI screen = UI.GetComponentInChildren<PreviousSessionScreenUI>(true);
		Widget<Button>(MainMenu, "previousSessionButton").onClick.Invoke();
		RunUntil(() => screen.IsOpen);
		EngineLoop.RunFrames(2);
		PreviousSessionEntry[] rows = Widget<RectTransform>(screen, "localSessionsContainer").GetComponentsInChildren<PreviousSessionEntry>();
		foreach (string name in names)
			rows.First(row => row.FileName == name).button.onClick.Invoke();
		Widget<Button>(screen, "openSelectedButton").onClick.Invoke();
		RunUntil(() => Training.IsOpen && Viewer.CurrentSession != null);
		foreach (string name in names)
			File.Delete(Path.Combine(SessionsFolder, name + ".Ann.shotfile.json"));
		return TrainingSessionManager.Instance.Sessions.ToArray();
	}

	/// <summary>A connected session on the simulated sensor, streaming until it has filed the shots.</summary>
	protected static Session StartLive(int shots = 1)
	{
		StartWithSensor();
		Widget<Button>(MainMenu, "newSessionButton").onClick.Invoke();
		NewSessionScreenUI newSession = UI.GetComponentInChildren<NewSessionScreenUI>(true);
		RunUntil(() => newSession.IsOpen);
		Widget<UIDropdown>(newSession, "connectionModeDropdown").SelectItemByUUID("Connected");
		Widget<Button>(newSession, "startTrainingButton").onClick.Invoke();
		RunUntil(() => Training.IsOpen && Viewer.CurrentSession != null, 60f);
		Widget<Button>(Training, "startAllCommunicationButtons").onClick.Invoke();
		RunUntil(() => Viewer.CurrentShooter.GetShotCount() >= shots, 20f * shots);
		return Viewer.CurrentSession;
	}
}
