/*
 * Shows the current session's device: serial number, mount position, connection type, and live
 * tilt and rotation readouts. The device is taken from the session at initialization and replaced
 * on status changes. Training frames and communication mode changes redraw the gauges, while
 * status and language changes redraw the connection label and icon. The frame, communication and
 * status handlers do nothing while the session is null or of type NoSession, and the component
 * closes itself when such a session is initialized.
 */
using Assets.Source.GameObjects;
using Assets.Source.GameObjects.Hardware;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.FN.UI
{
	public class DeviceDataUI : SessionViewerComponent
	{
		[Header("TILT")]
		[SerializeField] private RectTransform tilt;
		[SerializeField] private CanvasGroup tiltCanvasGroup;
		[SerializeField] private Text tiltText;
		[SerializeField] private CanvasGroup tiltTextCanvasGroup;

		[Header("ROTATION")]
		[SerializeField] private RectTransform rotation;
		[SerializeField] private CanvasGroup rotationCanvasGroup;
		[SerializeField] private Text rotationText;
		[SerializeField] private CanvasGroup rotationTextCanvasGroup;

		[Header("DATA")]
		[SerializeField] private Text idText;
		[SerializeField] private Text connectionText;
		[SerializeField] private Image connectionImage;
		[SerializeField] private Sprite bluetoothSprite;
		[SerializeField] private Sprite usbSprite;
		[SerializeField] private Sprite disconnectedSprite;
		[SerializeField] private Text mountPositionText;

		/// <summary>
		/// Device whose data is shown. It is cleared on reset, set from the session, and
		/// overwritten by the device reported in status changes.
		/// </summary>
		private Device device;

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Removes the static localization subscription added in OnInitialized, so the event no
			// longer calls into this destroyed component.
			LocalizationManager.OnLocalizeEvent -= UpdateLocalization;
		}

		protected override void OnInitialized()
		{
			LocalizationManager.OnLocalizeEvent += UpdateLocalization;
		}

		protected override void OnReset()
		{
			device = null;
		}

		protected override void OnAddListeners()
		{
			sessionViewer.OnSessionViewerReset += Reset;
			sessionViewer.OnSessionInitialized += OnSessionInitialized;
			sessionViewer.OnTrainingFrameUpdated += OnTrainingFrameUpdated;
			sessionViewer.OnDeviceCommunicationModeChange += OnDeviceCommunicationModeChange;
			sessionViewer.OnDeviceStatusChanged += OnDeviceStatusChanged;
		}

		protected override void OnRemoveListeners()
		{
			sessionViewer.OnSessionViewerReset -= Reset;
			sessionViewer.OnSessionInitialized -= OnSessionInitialized;
			sessionViewer.OnTrainingFrameUpdated -= OnTrainingFrameUpdated;
			sessionViewer.OnDeviceCommunicationModeChange -= OnDeviceCommunicationModeChange;
			sessionViewer.OnDeviceStatusChanged -= OnDeviceStatusChanged;
		}

		protected override void OnSessionInitialized(Session session)
		{
			base.OnSessionInitialized(session);
			if (session == null || session.Type == Session.SessionType.NoSession)
			{
				Close();
				return;
			}

			device = session.Device;

			// The serial number is shown in upper case, and both labels are blanked when the
			// session has no device.
			if (idText != null) { idText.text = device == null ? string.Empty : device.DeviceInfo.SerialNumber.ToUpper(); }
			if (mountPositionText != null) { mountPositionText.text = device == null ? string.Empty : device.DeviceInfo.Mounting.ToString(); }

			UpdateConnectionStatus();
		}

		protected override void OnTrainingFrameUpdated(TrainingFrame trainingFrame)
		{
			base.OnTrainingFrameUpdated(trainingFrame);
			if (currentSession == null || currentSession.Type == Session.SessionType.NoSession) { return; }
			// Skips per-frame work while the component is inactive in the hierarchy; communication
			// mode changes have no such check.
			if (!gameObject.activeInHierarchy) { return; }
			UpdateData();
		}

		protected override void OnDeviceCommunicationModeChange(bool isCommunicating)
		{
			base.OnDeviceCommunicationModeChange(isCommunicating);
			if (currentSession == null || currentSession.Type == Session.SessionType.NoSession) { return; }
			UpdateData();
		}

		protected override void OnDeviceStatusChanged(Device device, Device.Connection connection)
		{
			base.OnDeviceStatusChanged(device, connection);
			if (currentSession == null || currentSession.Type == Session.SessionType.NoSession) { return; }
			// The reported device replaces the stored one before the label is redrawn.
			this.device = device;
			UpdateConnectionStatus();
		}

		private void UpdateConnectionStatus()
		{
			// A missing device is treated as NoConnection.
			var connection = device == null ? Device.Connection.NoConnection : device.ConnectionStatus;
			switch (connection)
			{
				// Default shares the NoConnection branch, so any other connection value shows as
				// disconnected.
				default:
				case Device.Connection.NoConnection:
					// Only the disconnected text has its first letter upper-cased. In each branch
					// the icon is hidden when its sprite is unassigned instead of keeping the
					// previous sprite.
					if (connectionText != null) { connectionText.text = GoogleTranslation.UppercaseFirst(ScriptLocalization.ScriptAccess.DISCONNECTED); }
					if (connectionImage != null)
					{
						if (disconnectedSprite != null) { connectionImage.sprite = disconnectedSprite; }
						connectionImage.gameObject.SetActive(disconnectedSprite != null);
					}
					break;

				case Device.Connection.UsbCDC:
					if (connectionText != null) { connectionText.text = ScriptLocalization.ScriptAccess.USB; }
					if (connectionImage != null)
					{
						if (usbSprite != null) { connectionImage.sprite = usbSprite; }
						connectionImage.gameObject.SetActive(usbSprite != null);
					}
					break;

				case Device.Connection.Bluetooth:
					if (connectionText != null) { connectionText.text = ScriptLocalization.ScriptAccess.BLUETOOTH; }
					if (connectionImage != null)
					{
						if (bluetoothSprite != null) { connectionImage.sprite = bluetoothSprite; }
						connectionImage.gameObject.SetActive(bluetoothSprite != null);
					}
					break;
			}
		}

		private void UpdateData()
		{
			// With no device the readout is left as it is; a disconnected device counts as off target.
			if (device == null) { return; }
			var isOnTarget = device.IsOnTarget && device.ConnectionStatus != Device.Connection.NoConnection;
			var tiltDeg = device.TiltDeg;
			var rotDeg = device.RotDeg;

			// Handle Tilt
			if (tilt != null)
			{
				// Only the z angle is replaced, so the gauge keeps its authored x and y. Off
				// target, the last angle stays but is hidden by alpha 0.
				if (isOnTarget) { tilt.localEulerAngles = new Vector3(tilt.localEulerAngles.x, tilt.localEulerAngles.y, tiltDeg); }
				if (tiltCanvasGroup != null) { tiltCanvasGroup.alpha = isOnTarget ? 1 : 0; }
			}

			// Handle Tilt Text
			if (tiltText != null)
			{
				if (isOnTarget) { tiltText.text = tiltDeg.ToString(); }
				if (tiltTextCanvasGroup != null) { tiltTextCanvasGroup.alpha = isOnTarget ? 1 : 0; }
			}

			// Handle Rotation
			if (rotation != null)
			{
				// Rotation is drawn with the opposite sign: a RotDeg of 30 turns the gauge to -30
				// about z, while its text still reads 30.
				if (isOnTarget) { rotation.localEulerAngles = new Vector3(rotation.localEulerAngles.x, rotation.localEulerAngles.y, -rotDeg); }
				if (rotationCanvasGroup != null) { rotationCanvasGroup.alpha = isOnTarget ? 1 : 0; }
			}

			// Handle Rotation Text
			if (rotationText != null)
			{
				if (isOnTarget) { rotationText.text = rotDeg.ToString(); }
				if (rotationTextCanvasGroup != null) { rotationTextCanvasGroup.alpha = isOnTarget ? 1 : 0; }
			}
		}

		/// <summary>
		/// Runs on each language change, because the connection text is read from localized strings
		/// when it is drawn.
		/// </summary>
		private void UpdateLocalization()
		{
			UpdateConnectionStatus();
		}
	}
}
