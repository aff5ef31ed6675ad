using System.Collections.Generic;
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

		Widget<Button>(MainMenu, "DeviceStatusButton").onClick.Invoke();
		PopupDeviceStatus popup = OpenPopup<PopupDeviceStatus>();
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
	public void ALostSensorIsRemovedAndBackedUpAndFoundAgainOnTheNextScan()
	{
		StartWithSensor();

		Assert.Equal(1, SIM_DropPort(SensorPort));
		RunUntil(() => Devices.Devices.Count == 0, 2f);

		Assert.Equal(Device.Connection.NoConnection, Devices.LimboDevices["SIM-0001"].ConnectionStatus);
		Assert.Equal(2, statusChanges);
		Assert.Equal("0", Widget<Text>(MainMenu, "deviceCountText").text);

		Run(UI.DeviceConnectionPopup());

		Assert.Equal(new[] { SensorPort }, Devices.Devices.Keys);
		Assert.Empty(Devices.LimboDevices);
	}

	[Fact]
	public void InAConnectedSessionTheNextScanGivesTheSessionBackToTheReconnectedSensor()
	{
		StartWithSensor();
		PrepareSession();
		Run(Devices.UploadTargets(null));
		Devices.SaveLiveSessionSettings();
		Session session = Sensor.DeviceSession;
		TrainingSessionManager.Instance.StartTraining(TrainingSessionManager.TrainingSessionMode.Connected, new List<Session> { session });
		Device lost = Sensor;

		SIM_DropPort(SensorPort);
		RunUntil(() => Devices.Devices.Count == 0, 2f);
		Assert.Equal(Device.Connection.NoConnection, lost.ConnectionStatus);
		Run(UI.DeviceConnectionPopup(), 60f);

		Assert.NotSame(lost, Sensor);
		Assert.Same(session, Sensor.DeviceSession);
		Assert.Same(Sensor, session.Device);
		Assert.True(Sensor.ReadyForSession);
		Assert.Equal("Ring", Sensor.Target.TargetName);
		Assert.Empty(Devices.LimboDevices);
	}
}
