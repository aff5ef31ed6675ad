/*
 * Keeps a label showing how many devices the device manager holds, and opens the device status
 * popup when the attached button is clicked. The count is refreshed on each status-change event
 * and once at startup.
 */
using System;
using Assets.Source.Managers.DeviceManager;
using DORDANOR.Utilities.Singletons;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.FN.UI
{
  [RequireComponent(typeof(Button))]
  public class DeviceStatusButtonUI : MonoBehaviour
  {
    [SerializeField]
    private Text deviceCountText;

    private Button button;

    private Button Button
    {
      get
      {
        // Cached on first use; RequireComponent ensures a Button is present.
        if (this.button == null)
        {
          this.button = this.GetComponent<Button>();
        }

        return this.button;
      }
    }

    private void Awake()
    {
      MonoBehaviourSingleton<DeviceManager>.Instance.OnDeviceStatusChanged += this.OnDeviceStatusChanged;
      this.Button.onClick.AddListener(() => MonoBehaviourSingleton<UIManager>.Instance.OpenDeviceStatusPopup(false));
      // Called directly so the label is correct before the first status change fires.
      this.OnDeviceStatusChanged();
    }

    private void OnDestroy()
    {
      // Skips unsubscribing when no manager instance exists at teardown.
      if (MonoBehaviourSingleton<DeviceManager>.Instance == null)
      {
        return;
      }

      MonoBehaviourSingleton<DeviceManager>.Instance.OnDeviceStatusChanged -= this.OnDeviceStatusChanged;
    }

    private void OnDeviceStatusChanged()
    {
      int count = MonoBehaviourSingleton<DeviceManager>.Instance.Devices.Count;

      if (this.deviceCountText == null)
      {
        return;
      }

      this.deviceCountText.text = count.ToString();
    }
  }
}
