/*
 * Fills one device row with an icon, a tooltip and an ID label from a connection type and an ID
 * string. The ID label is also the only place GetDeviceId reads the value back from.
 */
using Assets.Source.GameObjects;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using DORDANOR.UI;

namespace DORDANOR.FN.UI
{
  public class DeviceEntry : MonoBehaviour
  {
    [SerializeField]
    private Image iconImage;

    [SerializeField]
    private Sprite usbIcon;

    [SerializeField]
    private Sprite bluetoothIcon;

    [SerializeField]
    private Text deviceIdText;

    [SerializeField]
    private UITooltip tooltip;

    public void Initialize(Device.Connection connectionType, string deviceID)
    {
      // Connection types other than USB and Bluetooth leave the icon and tooltip as they were.
      switch (connectionType)
      {
        case Device.Connection.USB:
          this.iconImage.sprite = this.usbIcon;
          this.tooltip.Text = ScriptLocalization.ScriptAccess.USB;
          break;

        case Device.Connection.Bluetooth:
          this.iconImage.sprite = this.bluetoothIcon;
          this.tooltip.Text = ScriptLocalization.ScriptAccess.BLUETOOTH;
          break;
      }

      this.deviceIdText.text = deviceID;
    }

    public string GetDeviceId()
    {
      return this.deviceIdText.text;
    }
  }
}
