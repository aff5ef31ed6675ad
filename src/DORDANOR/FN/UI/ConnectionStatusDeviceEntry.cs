using System;
using Assets.Source.GameObjects;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.FN.UI
{
  /// <summary>
  /// One row in the connection status list, showing a device's serial number, a connection label
  /// and an icon.
  /// </summary>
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

    private Device device;

    private void Awake()
    {
      // Re-running Initialize on a language change refreshes the localized status text; the
      // handler is removed in OnDestroy so a destroyed row is not called.
      LocalizationManager.OnLocalizeEvent += new LocalizationManager.OnLocalizeCallback(this.UpdateLocalization);
    }

    private void OnDestroy()
    {
      LocalizationManager.OnLocalizeEvent -= new LocalizationManager.OnLocalizeCallback(this.UpdateLocalization);
    }

    /// <summary>
    /// A null device is shown as disconnected with an empty serial number. Every serialized
    /// reference is optional and skipped when unassigned.
    /// </summary>
    public void Initialize(Device device)
    {
      this.device = device;

      if ((UnityEngine.Object) this.deviceIDText != (UnityEngine.Object) null)
      {
        this.deviceIDText.text = device == null ? string.Empty : device.DeviceInfo.SerialNumber;
      }

      switch (device == null ? Device.Connection.NoConnection : device.ConnectionStatus)
      {
        // Any connection value not listed below falls through to the disconnected display.
        case Device.Connection.NoConnection:
        default:

          if ((UnityEngine.Object) this.deviceStatusText != (UnityEngine.Object) null)
          {
            this.deviceStatusText.text = ScriptLocalization.ScriptAccess.DISCONNECTED;
          }

          if ((UnityEngine.Object) this.deviceStatusIcon != (UnityEngine.Object) null)
          {
            if ((UnityEngine.Object) this.noConnectionSprite != (UnityEngine.Object) null)
            {
              this.deviceStatusIcon.sprite = this.noConnectionSprite;
            }

            // The icon is hidden when no sprite is assigned for this state, rather than keeping
            // the previous state's sprite visible.
            this.deviceStatusIcon.gameObject.SetActive((UnityEngine.Object) this.noConnectionSprite != (UnityEngine.Object) null);
            break;
          }

          break;

        case Device.Connection.USB:
          
          if ((UnityEngine.Object) this.deviceStatusText != (UnityEngine.Object) null)
          {
            this.deviceStatusText.text = ScriptLocalization.ScriptAccess.USB;
          }

          if (!((UnityEngine.Object) this.deviceStatusIcon != (UnityEngine.Object) null))
          {
            break;
          }

          if ((UnityEngine.Object) this.usbSprite != (UnityEngine.Object) null)
          {
            this.deviceStatusIcon.sprite = this.usbSprite;
          }

          // Same rule as above: no USB sprite means no icon.
          this.deviceStatusIcon.gameObject.SetActive((UnityEngine.Object) this.usbSprite != (UnityEngine.Object) null);

          break;

        case Device.Connection.Bluetooth:
          if ((UnityEngine.Object) this.deviceStatusText != (UnityEngine.Object) null)
          {
            this.deviceStatusText.text = ScriptLocalization.ScriptAccess.BLUETOOTH;
          }

          if (!((UnityEngine.Object) this.deviceStatusIcon != (UnityEngine.Object) null))
          {
            break;
          }

          if ((UnityEngine.Object) this.bluetoothSprite != (UnityEngine.Object) null)
          {
            this.deviceStatusIcon.sprite = this.bluetoothSprite;
          }

          this.deviceStatusIcon.gameObject.SetActive((UnityEngine.Object) this.bluetoothSprite != (UnityEngine.Object) null);

          break;
      }
    }
    /// <summary>
    /// Re-applies the stored device so the localized strings follow the current language.
    /// </summary>
    private void UpdateLocalization()
    {
      this.Initialize(this.device);
    }
  }
}
