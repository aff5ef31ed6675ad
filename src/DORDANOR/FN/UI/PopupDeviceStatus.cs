/*
 * Shows one status row per device known to the DeviceManager singleton. OnOpen defers the listing
 * to the end of the frame through a coroutine. The coroutine instantiates a row for every
 * connected and limbo device and hides the empty-list notice when any row exists. When the popup
 * is opened from a device error, it also locks the back button for two seconds. OnReset stops that
 * coroutine, destroys the rows and shows the notice again.
 */
using DORDANOR.Art.UI;
using DORDANOR.Utilities.Singletons;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Assets.Source.GameObjects;
using Assets.Source.Managers.DeviceManager;

namespace DORDANOR.FN.UI {
    public class PopupDeviceStatus : UIPopupContent
	{
		[Header("Popup")]
        [SerializeField] private GameObject connectionStatusDeviceEntry;
		[SerializeField] private RectTransform connectionStatusDeviceContainer;
		[SerializeField] private GameObject noDevicesFound;

		//temporarily disables the back button when opened by clicking on a device error
		[HideInInspector]public bool fromDeviceError;

        public override void OnOpen() {
            base.OnOpen();
            StartCoroutine(this.EndOfFrame());
        }

        public override void OnReset() {
            base.OnReset();
            // Stops a listing still waiting for the end of frame, so it cannot add rows after they
            // are cleared.
            this.StopAllCoroutines();
            ClearChildren(connectionStatusDeviceContainer);
            noDevicesFound.SetActive(true);
        }

        void AddDevice(Device device)
        {
            Instantiate(connectionStatusDeviceEntry, connectionStatusDeviceContainer).GetComponent<ConnectionStatusDeviceEntry>().Initialize(device);
        }
        IEnumerator EndOfFrame()
        {
            yield return new WaitForEndOfFrame();
        
            //adds connected devices
            foreach (var entry in MonoBehaviourSingleton<DeviceManager>.Instance.Devices)
            {
                AddDevice(entry.Value);
            }
            //adds limboDevices
            foreach (var entry in MonoBehaviourSingleton<DeviceManager>.Instance.LimboDevices)
            {
                AddDevice(entry.Value);
            }
        
            if (connectionStatusDeviceContainer.childCount > 0)
            {
                noDevicesFound.SetActive(false);
            }
        
            if(fromDeviceError)
            {   
                window.leftButton.interactable = false;
                yield return new WaitForSeconds(2);
                window.leftButton.interactable = true;
            }
        }

        public void ClearChildren(Transform transform)
        {
            // Runs backward because DestroyImmediate removes each child at once, shrinking
            // childCount as it goes.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(transform.GetChild(i).gameObject);
            }
        }
	}
}
