/*
 * Shows one device's serial number and its connection state as a localized label plus a USB,
 * Bluetooth or disconnected icon. Initialize stores the device and fills every view field. The
 * localization event calls Initialize again with that stored device, so the texts follow language
 * changes. Any serialized reference left unassigned is skipped rather than written.
 */
using System;
using Assets.Source.GameObjects;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.FN.UI
{
  public class ConnectionStatusDeviceEntry : MonoBehaviour
  {
    [SerializeField]
    private Text deviceIDText;

    [SerializeField]
    private Image deviceStatusIcon;

    [SerializeField]
    private Sprite usbSprite;

    [SerializeField]
    private Sprite bluetoothSprite;

    [SerializeField]
    private Sprite noConnectionSprite;

    [SerializeField]
    private Text deviceStatusText;

    /// <summary>
    /// Kept only so UpdateLocalization can rebuild the view; null is a valid value and is shown as
    /// disconnected.
    /// </summary>
    private Device device;

    private void Awake()
    {
      // Paired with the removal in OnDestroy so that a destroyed entry is no longer called by the
      // static event.
      LocalizationManager.OnLocalizeEvent += this.UpdateLocalization;
    }

    private void OnDestroy()
    {
      LocalizationManager.OnLocalizeEvent -= this.UpdateLocalization;
    }

    public void Initialize(Device device)
    {
      this.device = device;

      if (this.deviceIDText != null)
      {
        this.deviceIDText.text = device == null ? string.Empty : device.DeviceInfo.SerialNumber;
      }

      // A null device is handled like NoConnection, and any connection value without its own case
      // also lands in the default branch.
      switch (device == null ? Device.Connection.NoConnection : device.ConnectionStatus)
      {
        case Device.Connection.NoConnection:
        default:

          if (this.deviceStatusText != null)
          {
            this.deviceStatusText.text = ScriptLocalization.ScriptAccess.DISCONNECTED;
          }

          if (this.deviceStatusIcon != null)
          {
            if (this.noConnectionSprite != null)
            {
              this.deviceStatusIcon.sprite = this.noConnectionSprite;
            }

            // The icon is hidden when no sprite is assigned for this state, so a sprite left from
            // an earlier state is never shown.
            this.deviceStatusIcon.gameObject.SetActive(this.noConnectionSprite != null);
            break;
          }

          break;

        case Device.Connection.USB:
          
          if (this.deviceStatusText != null)
          {
            this.deviceStatusText.text = ScriptLocalization.ScriptAccess.USB;
          }

          if (this.deviceStatusIcon == null)
          {
            break;
          }

          if (this.usbSprite != null)
          {
            this.deviceStatusIcon.sprite = this.usbSprite;
          }

          this.deviceStatusIcon.gameObject.SetActive(this.usbSprite != null);

          break;

        case Device.Connection.Bluetooth:
          if (this.deviceStatusText != null)
          {
            this.deviceStatusText.text = ScriptLocalization.ScriptAccess.BLUETOOTH;
          }

          if (this.deviceStatusIcon == null)
          {
            break;
          }

          if (this.bluetoothSprite != null)
          {
            this.deviceStatusIcon.sprite = this.bluetoothSprite;
          }

          this.deviceStatusIcon.gameObject.SetActive(this.bluetoothSprite != null);

          break;
      }
    }
    private void UpdateLocalization()
    {
      // Re-running Initialize refreshes the status text, which is the only localized string this
      // entry shows.
      this.Initialize(this.device);
    }
  }
}
