using System.Linq;
using System.Runtime.InteropServices;
using Assets.Source.GameObjects;
using DORDANOR.Art.UI;
using DORDANOR.FN.UI;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DeviceManagerTests : StartedPlayerTest
{
	/// <summary>The simulated sensor's test-only call: the link on the port drops and the failure callback fires.</summary>
	[DllImport("FN_DEVICE_INTERFACE_LAYER")]
	private static extern int SIM_DropPort(string comPort);

	private int statusChanges;

	public DeviceManagerTests()
	{
		Devices.OnDeviceStatusChanged += () => statusChanges++;
	}

	/// <summary>The sensor set up for a session as the new-session screen does it: a session on the device, a shooter, one target.</summary>
	private static void PrepareSession()
	{
		Shooter shooter = new Shooter { Id = "0", Name = "Shooter" };
		Sensor.DeviceSession.Device = Sensor;
		Sensor.DeviceSession.Shooters.Add(shooter);
		Sensor.Target = ModelData.RingTarget();
		Sensor.AllTargets.Add(Sensor.Target);
		shooter.AddTarget(Sensor.Target);
	}

	/// <summary>Clicks the screen's device status button.</summary>
	private static PopupDeviceStatus OpenDeviceStatus(Component screen)
	{
		Widget<Button>(screen, "DeviceStatusButton").onClick.Invoke();
		return OpenPopup<PopupDeviceStatus>();
	}

	/// <summary>Clicks the popup's RECONNECT and runs until the scan behind its progress popup ends.</summary>
	private static void Reconnect(PopupDeviceStatus popup)
	{
		Assert.Equal(ScriptLocalization.ScriptAccess.RECONNECT.ToUpper(), popup.window.leftButtonLabel);
		popup.window.leftButton.onClick.Invoke();
		Assert.NotNull(OpenPopup<UIPopupProgress>());
		RunUntil(() => !Devices.ScanningDevices && UIPopupManager.Instance.activePopups.Count == 0, 60f);
	}

	[Fact]
	public void TheScanAfterTheSplashConnectsTheSensorAndEnablesANewSession()
	{
		RunUntil(() => MainMenu.IsOpen);
		Assert.NotNull(OpenPopup<UIPopupProgress>());

		StartWithSensor();

		Assert.Equal(new[] { SensorPort }, Devices.Devices.Keys);
		Assert.Equal("SIM-0001", Sensor.DeviceInfo.SerialNumber);
		Assert.Equal(Device.Connection.Bluetooth, Sensor.ConnectionStatus);
		Assert.Equal(1, statusChanges);
		Assert.True(Widget<Button>(MainMenu, "newSessionButton").interactable);
	}

	[Fact]
	public void TheDeviceStatusButtonCountsTheSensorAndItsPopupListsIt()
	{
		StartWithSensor();
		Assert.Equal("1", Widget<Text>(MainMenu, "deviceCountText").text);

		PopupDeviceStatus popup = OpenDeviceStatus(MainMenu);
		RunUntil(() => popup.GetComponentsInChildren<ConnectionStatusDeviceEntry>().Any(), 2f);

		ConnectionStatusDeviceEntry entry = popup.GetComponentsInChildren<ConnectionStatusDeviceEntry>().Single();
		Assert.Equal("SIM-0001", Widget<Text>(entry, "deviceIDText").text);
		Assert.Equal(ScriptLocalization.ScriptAccess.BLUETOOTH, Widget<Text>(entry, "deviceStatusText").text);
		Assert.False(Widget<Transform>(popup, "noDevicesFound").gameObject.activeSelf);
	}

	[Fact]
	public void AnErrorReplyAbortsTheUpload()
	{
		StartWithSensor();
		PrepareSession();
		Sensor.disconnectDevice();

		Run(Devices.UploadTargets(null));

		Assert.True(Sensor.DeviceFailed);
		Assert.False(Sensor.ReadyForSession);
		Assert.False(Devices.ConnectionTimedOut);
	}

	[Fact]
	public void ALostSensorIsListedAsDisconnectedAndReconnectedFromTheMainMenusDeviceStatus()
	{
		StartWithSensor();

		Assert.Equal(1, SIM_DropPort(SensorPort));
		RunUntil(() => Devices.Devices.Count == 0, 2f);
		Assert.Equal(2, statusChanges);
		Assert.Equal("0", Widget<Text>(MainMenu, "deviceCountText").text);
		PopupDeviceStatus popup = OpenDeviceStatus(MainMenu);
		RunUntil(() => popup.GetComponentsInChildren<ConnectionStatusDeviceEntry>().Any(), 2f);
		Assert.Equal(ScriptLocalization.ScriptAccess.DISCONNECTED, Widget<Text>(popup.GetComponentsInChildren<ConnectionStatusDeviceEntry>().Single(), "deviceStatusText").text);

		Reconnect(popup);

		Assert.Equal(new[] { SensorPort }, Devices.Devices.Keys);
		Assert.Empty(Devices.LimboDevices);
		Assert.Equal("1", Widget<Text>(MainMenu, "deviceCountText").text);
	}

	[Fact]
	public void InAConnectedSessionTheTrainingScreensDeviceStatusGivesTheSessionBackToTheReconnectedSensor()
	{
		TrainingSessionScreenUI training = UI.GetComponentInChildren<TrainingSessionScreenUI>(true);
		StartNewSession("Connected");
		RunUntil(() => training.IsOpen && TrainingSessionManager.Instance.Sessions.Count > 0, 60f);
		Session session = TrainingSessionManager.Instance.Sessions[0];
		Button start = Widget<Button>(training, "startAllCommunicationButtons");
		start.onClick.Invoke();
		Device lost = Sensor;
		string target = lost.Target.TargetName;

		SIM_DropPort(SensorPort);
		RunUntil(() => Devices.Devices.Count == 0, 2f);
		Reconnect(OpenDeviceStatus(training));

		Assert.NotSame(lost, Sensor);
		Assert.Same(session, Sensor.DeviceSession);
		Assert.Same(Sensor, session.Device);
		Assert.True(Sensor.ReadyForSession);
		Assert.Equal(target, Sensor.Target.TargetName);
		Assert.Empty(Devices.LimboDevices);
		int frames = 0;
		session.OnTrainingFrameUpdated += frame => frames++;
		// The drop switched the session's communication off; the user starts it again.
		RunUntil(() => start.interactable, 10f);
		start.onClick.Invoke();
		RunUntil(() => frames > 0, 5f);
	}
}
