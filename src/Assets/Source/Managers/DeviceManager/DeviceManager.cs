/*
 * Drives hardware training devices on serial ports through a native interface library, as a
 * singleton Unity component. Coroutines on the main thread start blocking native calls on
 * background threads, then poll once a frame until shared state changes. For single calls that
 * state is the static mailbox of dllWaitingResponse, dllSuccessResponse and dllResponse. For
 * parallel per-device calls it is connectionThreads, keyed by "ThreadID" plus an index and counted
 * by activeConnectionThreads. ConnectDevices discovers, adds and connects devices and can resend
 * saved session data, and UploadTargets pushes four rounds of data to every device. Native and
 * Java callbacks queue removals and responses, which Update applies on the main thread when no
 * scan or multi-device job is running.
 */
using Assets.DataType;
using Assets.Source.GameObjects;
using Assets.Source.GameObjects.Hardware;
using DORDANOR.Art.UI;
using DORDANOR.FN.UI;
using DORDANOR.Utilities.Coroutines;
using DORDANOR.Utilities.Singletons;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using I2.Loc;
using Newtonsoft.Json;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Assets.Source.Managers.DeviceManager
{
    using Target = Assets.Source.GameObjects.Target;
    /// <summary>
    /// Singleton MonoBehaviour that owns the live device table (mDevices, keyed by COM port), the
    /// limbo table (keyed by serial number) and all native call plumbing. Most members read or
    /// write static flags that native callback threads share.
    /// </summary>
    internal class DeviceManager : MonoBehaviourSingleton<Managers.DeviceManager.DeviceManager>
    {
        #region DELEGATES

        public delegate void ConnectionErrorCallback(string deviceID);
        public ConnectionErrorCallback OnConnectionErrorCallback;
        /// <summary>
        /// Native-callable status callback. The Cdecl convention must match the native library,
        /// because a pointer to this delegate is registered in Start.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DLLDeviceStatusDelegate(bool isSuccessful, string str);
	    /// <summary>
	    /// Native failure callback that receives the failing port. It is registered with the serial
	    /// library rather than the interface layer.
	    /// </summary>
	    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	    public delegate void DLLDeviceFailureDelegate(string comPort);
	    #endregion

        /// <summary>
        /// Connects every added device in one call and returns a pointer to ANSI text holding a
        /// JSON object of device data, which connectAllDevicesThread reads.
        /// </summary>
        [DllImport(@"FN_DEVICE_INTERFACE_LAYER", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr connectDevices();

        [DllImport(@"FN_DEVICE_INTERFACE_LAYER", CallingConvention = CallingConvention.Cdecl)]
        public static extern void disconnectDevices();

        /// <summary>
        /// Frees a string buffer returned by the native layer. The per-device workers call it right
        /// after copying the text with PtrToStringAnsi, so the pointer must not be read afterwards.
        /// </summary>
        [DllImport(@"FN_DEVICE_INTERFACE_LAYER", CallingConvention = CallingConvention.Cdecl)]
        public static extern void cleanFrameData(IntPtr allocatedMemory);

        /// <summary>
        /// Registers a port and an optional partner port with the native layer. addDeviceDLL does
        /// not use the returned bool; it waits for the status callback to clear dllWaitingResponse.
        /// </summary>
        [DllImport(@"FN_DEVICE_INTERFACE_LAYER", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool addDevice([MarshalAs(UnmanagedType.LPStr)] string comPort, [MarshalAs(UnmanagedType.LPStr)] string pairedComPort);

        /// <summary>
        /// threadID comes back at the front of the returned text, so the worker can route the reply
        /// to its connectionThreads entry.
        /// </summary>
        [DllImport(@"FN_DEVICE_INTERFACE_LAYER", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr connectDevice([MarshalAs(UnmanagedType.LPStr)] string comPort, [MarshalAs(UnmanagedType.LPStr)] string threadID, [MarshalAs(UnmanagedType.I1)]bool isBluetooth);

        [DllImport(@"FN_DEVICE_INTERFACE_LAYER", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool removeDevice([MarshalAs(UnmanagedType.LPStr)] string comPort);

        /// <summary>
        /// Takes a pointer made from a delegate that must stay reachable for as long as native code
        /// can call it.
        /// </summary>
        [DllImport(@"FN_DEVICE_INTERFACE_LAYER", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetDeviceStatusUpdateMethod(IntPtr fp);

        [DllImport(@"FN_SERIAL_COM", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetDeviceFailureMethod(IntPtr fp);

        /// <summary>
        /// targets and the settings parameters below are JSON text. The workers parse each result
        /// in the same ThreadID-prefixed form as connectDevice.
        /// </summary>
        [DllImport(@"FN_DEVICE_INTERFACE_LAYER", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr uploadTargetsOnDevice([MarshalAs(UnmanagedType.LPStr)] string comPort, [MarshalAs(UnmanagedType.LPStr)] string targets, [MarshalAs(UnmanagedType.LPStr)] string threadID);

        [DllImport(@"FN_DEVICE_INTERFACE_LAYER", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr setSessionSettings([MarshalAs(UnmanagedType.LPStr)] string comPort, [MarshalAs(UnmanagedType.LPStr)] string settings, [MarshalAs(UnmanagedType.LPStr)] string threadID);

        [DllImport(@"FN_DEVICE_INTERFACE_LAYER", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr setDeviceSettings([MarshalAs(UnmanagedType.LPStr)] string comPort, [MarshalAs(UnmanagedType.LPStr)] string settings, [MarshalAs(UnmanagedType.LPStr)] string threadID);

        /// <summary>
        /// Returns nothing. downloadPreviousSessionDLL waits for one of the paths that clear
        /// dllWaitingResponse, such as processPreviousSessionDownload.
        /// </summary>
        [DllImport(@"FN_DEVICE_INTERFACE_LAYER", CallingConvention = CallingConvention.Cdecl)]
        public static extern void downloadTrainingSession([MarshalAs(UnmanagedType.LPStr)] string comPort);

        [DllImport(@"FN_DEVICE_INTERFACE_LAYER", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr getTrainingFramesOnDevice([MarshalAs(UnmanagedType.LPStr)] string comPort);

        [DllImport(@"FN_DEVICE_INTERFACE_LAYER", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr clearPreviousTrainingSession([MarshalAs(UnmanagedType.LPStr)] string comPort, [MarshalAs(UnmanagedType.LPStr)] string threadID);

        #region UNITY CALLBACKS

        /// <summary>
        /// Hands both callback pointers to native code before any device call. isInitialized
        /// becomes true only after both are registered.
        /// </summary>
        private void Start()
        {
			// The static delegate fields are passed rather than new delegates, so the garbage
			// collector keeps them alive for the life of the process.
			SetDeviceStatusUpdateMethod(Marshal.GetFunctionPointerForDelegate(dllDeviceStatusCallBack));
			SetDeviceFailureMethod(Marshal.GetFunctionPointerForDelegate(dllDeviceFailureCallBack));
            isInitialized = true;
        }

        /// <summary>
        /// Clears the wait flags and then disconnects all devices natively.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
 
			// Clearing the flag releases any coroutine that is still polling for a native reply.
			dllWaitingResponse = false;
            threadRunning = false;
            disconnectDevices();
        }

        #endregion

        #region DLL CALLBACK FUNCTIONS

        public bool isInitialized = false;
        /// <summary>
        /// threadRunning marks a single-call coroutine in progress. ConnectDevices polls it for
        /// each port, and Update skips removal processing while it is true.
        /// </summary>
        public bool threadRunning = false;
        /// <summary>
        /// Static flags that code outside the instance can read. Update defers removals while
        /// IteratingDevices is true, and ResetConnectionThreads clears ConnectingDevices.
        /// </summary>
        public static bool ConnectingDevices = false;
        public static bool IteratingDevices = false;
        /// <summary>
        /// These three static fields act as a one-slot mailbox. Native callbacks or Java responses
        /// write it and coroutines read it, so only one single-call operation can use it at a time
        /// without the replies overwriting each other.
        /// </summary>
        public static bool dllWaitingResponse = false;
        public static bool dllSuccessResponse = false;
        public static string dllResponse = "";
        /// <summary>
        /// Number of per-device worker calls still outstanding. The coroutine's caller raises it
        /// when it starts each call, and the worker lowers it when a ThreadID-tagged reply arrives.
        /// HandleThreadTimeout forces it to zero.
        /// </summary>
        private int activeConnectionThreads = 0;
        public bool ConnectionTimedOut = false;
        /// <summary>
        /// Accumulated wait in seconds. CheckThreadsComplete adds 0.5 per call, while the
        /// ConnectDevices wait loops add real frame time.
        /// </summary>
        private float timeoutTimer = 0.0f;
        /// <summary>
        /// True while UploadTargets or ClearAfterDownload runs, which holds off removal processing
        /// in Update.
        /// </summary>
        public bool MultiThreadActive;

        /// <summary>
        /// These static references keep the delegates reachable after Start hands their pointers to
        /// native code.
        /// </summary>
        private static DLLDeviceStatusDelegate dllDeviceStatusCallBack = DLLDeviceStatusCallBack;
        private static DLLDeviceFailureDelegate dllDeviceFailureCallBack = DLLDeviceFailureCallBack;

        /// <summary>
        /// Ports reported as failed or disconnected. Native threads and ConnectionError write them,
        /// and Update drains them. A concurrent bag lets producers and the main thread share it.
        /// </summary>
        private static ConcurrentBag<string> removeKeys = new ConcurrentBag<string>();
        /// <summary>
        /// Queues a device id for removal at most once. Update later marks the device disconnected,
        /// backs it up and drops it from mDevices.
        /// </summary>
        public void ConnectionError(string deviceId)
        {
	        if (!removeKeys.Contains(deviceId))
	        {
		        removeKeys.Add(deviceId);
	        }
        }

        /// <summary>
        /// Runs on whichever thread the native layer uses. Clearing dllWaitingResponse ends the
        /// waiting coroutine's loop, and the coroutine then reads dllSuccessResponse and
        /// dllResponse.
        /// </summary>
        private static void DLLDeviceStatusCallBack(bool isSuccess, string str) /* REQUIRED- MAP CALLBACK */
        {
	        dllWaitingResponse = false;
	        dllSuccessResponse = isSuccess;
	        dllResponse = str;
        }
	    /// <summary>
	    /// Queues the failing port the same way ConnectionError does, and never adds the same port
	    /// twice.
	    /// </summary>
	    private static void DLLDeviceFailureCallBack(string comPort) 
	    {
			if (!removeKeys.Contains(comPort))
			{
				removeKeys.Add(comPort);
			}
	    }
		/// <summary>
		/// Resets the mailbox and threadRunning. ConnectDevices calls it after it abandons a
		/// stalled add, so that its wait loop ends.
		/// </summary>
		public void ClearComsResponse()
        {
            dllResponse = "";
            dllSuccessResponse = false;
            dllWaitingResponse = false;
            threadRunning = false;
        }

        #endregion

        #region JAVA CALLBACK FUNCTIONS

        /// <summary>
        /// Responses from the Java side are queued here from whatever thread delivers them. Update
        /// processes them one by one on the main thread.
        /// </summary>
        private ConcurrentBag<string> androidResponses = new ConcurrentBag<string>();
        public void JDeviceStatusCallBack(string response)
        {
            androidResponses.Add(response);
        }

        /// <summary>
        /// Handles one queued response. Thread-tagged replies update connectionThreads exactly as
        /// the native worker methods do, and other replies fill the single-call mailbox.
        /// </summary>
        private void ProcessJDeviceStatusCallbacks(string response)
        {
            // Every response ends any single-call wait, including a thread-tagged one.
            dllWaitingResponse = false;
            dllResponse = response;
            
            if (response.Contains("ThreadID")) //This is a thread callback format containing "ThreadID{+|-|+}DATA"
            {
                // Example: "ThreadID2{+|-|+}{...}" splits into "ThreadID2" and the data. A tagged
                // reply must contain the delimiter, because element 1 is read.
                string[] threadParsedString = response.Split(new string[] { "{+|-|+}" }, StringSplitOptions.None);
                String key = threadParsedString[0];
                string threadData = threadParsedString[1];

                // Only keys that a coroutine registered are updated. Writing any value other than
                // NORESPONSE ends that coroutine's polling loop.
                if (connectionThreads.ContainsKey(threadParsedString[0]))
                {
                    connectionThreads[threadParsedString[0]] = threadData;
                    
                    // A reply containing ERROR marks the mapped device failed, and
                    // CheckDeviceFailure and UploadTargets act on that flag.
                    if (threadData.Contains("ERROR"))
                    {
                        if (threadIDToDeviceID.ContainsKey(threadParsedString[0]) && Devices.ContainsKey(threadIDToDeviceID[threadParsedString[0]]))
                        {
                            Devices[threadIDToDeviceID[threadParsedString[0]]].DeviceFailed = true;
                        }
                    }
                }
                else
                {
                    Debug.LogError("Connection Thread Doesnt Exist! " + key);
                }

                // Lowered for every tagged reply, even one whose key is unknown.
                Interlocked.Decrement(ref activeConnectionThreads);
            }
            else if (response.Contains("ERROR"))
            {
                // An untagged reply containing ERROR reports failure. Any other untagged reply
                // reports success and also becomes threadStrReturn, which connectAllDevicesDLL and
                // downloadTrainingFramesDLL wait to see non-empty.
                dllSuccessResponse = false;
            }
            else
            {
                dllSuccessResponse = true;
                threadStrReturn = response;
            }
        }

        #endregion

        #region C# FUNCTIONS

        /// <summary>
        /// Set while ConnectDevices runs. A second ConnectDevices call waits on it, and Update
        /// defers removals while it is true.
        /// </summary>
        public bool ScanningDevices = false;

        /// <summary>
        /// Filled by discoverPortNames from SerialPort.GetPortNames. It stays null until the first
        /// discovery.
        /// </summary>
        private string[] mComPorts = null;
        /// <summary>
        /// Port names of Bluetooth modem entries from the registry serial map, sorted by COM
        /// number. ConnectDevices treats indices 2k and 2k+1 as one paired device.
        /// </summary>
        private List<string> mBluetoothPorts = new List<string>();
        Dictionary<string, Device> mDevices = new Dictionary<string, Device>();
        /// <summary>
        /// Devices kept by serial number after a disconnection, so that RestoreDeviceData can
        /// reattach their session when they reconnect.
        /// </summary>
        Dictionary<string, Device> mLimboDevices = new Dictionary<string, Device>();
        
        public string[] ComPorts { get => mComPorts; }
        public List<string> BluetoothPortNames { get => mBluetoothPorts; }
        public Dictionary<string, Device> Devices { get => mDevices; }
        public Dictionary<string, Device> LimboDevices { get => mLimboDevices; }

        /// <summary>
        /// Copy of the saved targets from SaveLiveSessionSettings, given to devices that are
        /// recovered during ConnectDevices.
        /// </summary>
        List<Target> targets = new List<Target>();
        /// <summary>
        /// Result slot for single-call operations. connectAllDevicesThread,
        /// downloadTrainingFramesThread and untagged success responses write it, and an empty
        /// string means the result has not arrived yet.
        /// </summary>
        public string threadStrReturn = "";

        /// <summary>
        /// Raised on the main thread after Update applies removals, and near the end of
        /// ConnectDevices.
        /// </summary>
        public event Action OnDeviceStatusChanged;
        /// <summary>
        /// Maps "ThreadID&lt;n&gt;" to the latest reply data. "NORESPONSE" means the call is still
        /// pending, and removing a key releases the coroutine waiting on it.
        /// </summary>
        private ConcurrentDictionary<string, string> connectionThreads = new ConcurrentDictionary<string, string>(); 
        /// <summary>
        /// Maps the same thread keys to the COM port each call targets, so a failing reply can mark
        /// the right device. Its Count supplies the next thread index.
        /// </summary>
        private ConcurrentDictionary<string, string> threadIDToDeviceID = new ConcurrentDictionary<string, string>(); 


        /// <summary>
        /// Returns the device on that port, or null if the port is not registered.
        /// </summary>
        public Device getDevice(string comPort)
        {
            Device returnDevice = null;
            mDevices.TryGetValue(comPort, out returnDevice);

            if (returnDevice != null)
            {
                return returnDevice;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Resets per-device session data in place for every registered device. The Device objects
        /// themselves stay in mDevices.
        /// </summary>
        public void ClearSessionVariables()
        {
            foreach (KeyValuePair<string, Device> pair in Devices)
            {
                pair.Value.DeviceSession.Shooters.Clear();
                pair.Value.DeviceSession.LastSessionView = -1;
                pair.Value.TrainingFrames.Clear();
                pair.Value.DeviceSession.DeviceCommunicationMode = false;
                pair.Value.Target = new Target();
                pair.Value.AllTargets.Clear();
            }
        }

        /// <summary>
        /// Removes the port from mDevices only and leaves native state untouched. Returns false if
        /// the port was not registered.
        /// </summary>
        public bool removeDeviceFromUnity(string comPort)
        {
            return mDevices.Remove(comPort);
        }

        #region Thread Processing DORDANOR
        /// <summary>
        /// Builds device info from the replies of the parallel connect calls. Each reply is parsed
        /// as a JSON object keyed by port, and the first registered port found in it gets its
        /// DeviceInfo filled. Every device that no reply names is then removed.
        /// </summary>
        public void processThreadedDevices()
        {
            // Ports whose info was found. Any port not listed here is removed below.
            ArrayList IDsFound = new ArrayList();

            foreach (KeyValuePair<string, string> tempThread in connectionThreads)
            {
                ZALDATODataTypeJSON devicesJsonObj = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_OBJECT);

                try
                {
                    // A reply that fails to parse is logged and skipped, so it names no device.
                    devicesJsonObj.Parse(tempThread.Value);
                }
                catch (Exception e)
                {
                    Debug.Log(e.ToString());
                    continue;
                }

                if (devicesJsonObj == null || devicesJsonObj.mJSONNode == null)
                    continue;

                // The break means a reply that names two registered ports updates only the first
                // one met in mDevices order.
                foreach (KeyValuePair<string, Device> pair1 in mDevices)
                {
                    if (devicesJsonObj.ContainsKey(pair1.Key))
                    {
                        ZALDATODataTypeJSON deviceJsonObj = (ZALDATODataTypeJSON)devicesJsonObj.getValueById(pair1.Key, typeof(ZALDATODataTypeJSON));
                        // The node is serialized back to text so that JsonUtility can fill a
                        // DeviceSettings from it.
                        mDevices[pair1.Key].DeviceInfo = JsonUtility.FromJson<DeviceSettings>(deviceJsonObj.toString());
                        IDsFound.Add(pair1.Key);
                        break;
                    }
                }
            }

            // Removals are collected first and done after the enumeration, because changing a
            // Dictionary during foreach throws on the next step.
            ArrayList RemoveKeys = new ArrayList();

            foreach (KeyValuePair<string, Device> pair1 in mDevices)
            {
                if (!IDsFound.Contains(pair1.Key))
                {
                    RemoveKeys.Add(pair1.Key);
                }
            }

            foreach (string key in RemoveKeys)
            {
                mDevices.Remove(key);
            }
        }


        /// <summary>
        /// Same update as processThreadedDevices, but from a single reply holding all devices:
        /// listed ports get DeviceInfo and unlisted ones are removed. A null string changes
        /// nothing, and a parse failure returns before any removal. Example: the "{}" from a failed
        /// connectAllDevicesDLL removes every device.
        /// </summary>
        public void processDevices(string devicesString)
        {
            if (devicesString != null)
            {
                ZALDATODataTypeJSON devicesJsonObj = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_OBJECT);

                try
                {
                    devicesJsonObj.Parse(devicesString);
                    Debug.Log("Devices: " + devicesJsonObj.toString());
                }
                catch (Exception e)
                {
                    Debug.Log(e.Message);
                    return;
                }


                ArrayList RemoveKeys = new ArrayList();

                foreach (KeyValuePair<string, Device> pair in mDevices)
                {
                    if (devicesJsonObj.ContainsKey(pair.Key))
                    {
                        ZALDATODataTypeJSON deviceJsonObj = (ZALDATODataTypeJSON)devicesJsonObj.getValueById(pair.Key, typeof(ZALDATODataTypeJSON));

                        mDevices[pair.Key].DeviceInfo = JsonUtility.FromJson<DeviceSettings>(deviceJsonObj.toString());
                        continue;
                    }

                    RemoveKeys.Add(pair.Key);
                }

                foreach (string key in RemoveKeys)
                {
                    mDevices.Remove(key);
                }
            }
        }

        #region DEVICE LIVE SHOTGUN DATA

        /// <summary>
        /// Marks the mailbox as a success so downloadPreviousSessionDLL stops waiting. It then
        /// routes the raw data to the device named by its deviceId field.
        /// </summary>
        public void processPreviousSessionDownload(string trainingData) /* REQUIRED- MAP CALLBACK - NEW SHOTGUN DATA */
        {
            dllWaitingResponse = false;
            dllSuccessResponse = true;
            dllResponse = "";

	        Debug.Log("Previous Session Download: " + trainingData);
			//Convert JSON String into TrainingData Model. 
			ZALDATODataTypeJSON devicesJsonObj = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_OBJECT);

	        devicesJsonObj.Parse(trainingData);

			String deviceId = (string)devicesJsonObj.getValueById("deviceId", typeof(string));

			// An id that is not a registered port makes the indexer throw KeyNotFoundException. By
			// then the wait flags have already been cleared.
			Device device = mDevices[deviceId];
			device.handleDownloadTrainingFrames(trainingData);
        }

	    /// <summary>
	    /// Same routing as processPreviousSessionDownload, but it does not touch the mailbox flags.
	    /// </summary>
	    public void processTrainingData(string trainingData)
	    {
		    Debug.Log("Training Data: " + trainingData);
            //Convert JSON String into TrainingData Model. 
            ZALDATODataTypeJSON devicesJsonObj = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_OBJECT);

            devicesJsonObj.Parse(trainingData);

            String deviceId = (string)devicesJsonObj.getValueById("deviceId", typeof(string));

            Device device = mDevices[deviceId];
            device.handleDownloadTrainingFrames(trainingData);
		    
	    }
	    /// <summary>
	    /// Only logs the payload; it does not queue the device for removal.
	    /// </summary>
	    public void handleErrorFromDevice(string jsonData) /* REQUIRED- MAP CALLBACK */
	    {
		    Debug.Log("Received error/disconnect from device: " + jsonData);
	    }

        /// <summary>
        /// Parses live frame data and hands the parsed object, not the text, to the device named by
        /// deviceId. An unknown id throws from the indexer.
        /// </summary>
        public void processLiveTrainingData(string jsonData) /* REQUIRED- MAP CALLBACK - NEW SHOTGUN DATA */
		{
			//Convert JSON String into TrainingData Model. 
			ZALDATODataTypeJSON devicesJsonObj = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_OBJECT);

			devicesJsonObj.Parse(jsonData);

			String deviceId = (string) devicesJsonObj.getValueById("deviceId", typeof(string));

			Device device = mDevices[deviceId];
			device.setJSONTrainingFrames(devicesJsonObj);
		}

        #endregion

        #endregion

        /// <summary>
        /// Does nothing for an unknown port. The device is not removed from mDevices here.
        /// </summary>
        public void disconnectDevice(string comPort)
        {
            if (mDevices.ContainsKey(comPort))
            {
                mDevices[comPort].disconnectDevice();
            }
        }

        /// <summary>
        /// Rebuilds both port lists. Bluetooth ports come from the Windows registry serial map and
        /// all ports from SerialPort.GetPortNames, and the Bluetooth list is then sorted
        /// numerically.
        /// </summary>
        public void discoverPortNames()
        {
            try
            {
                mBluetoothPorts.Clear();
                // Value names under SERIALCOMM are device paths, and the values are port names
                // such as COM5.
                RegistryKey deviceList = Registry.LocalMachine.OpenSubKey("HARDWARE").OpenSubKey("DEVICEMAP").OpenSubKey("SERIALCOMM");

                if (deviceList != null)
                {
                    foreach (string deviceName in deviceList.GetValueNames())
                    {
                        // Entries whose device path contains the BthModem marker count as
                        // Bluetooth ports. The stored value is the port name, not the path.
                        if (deviceName.Contains("\\Device\\BthModem") && !mBluetoothPorts.Contains(deviceName))
                        {
                            mBluetoothPorts.Add(deviceList.GetValue(deviceName).ToString());
                        }
                    }
                }

                mComPorts = new string[1];
                mComPorts = SerialPort.GetPortNames();

                // Sorts by the number after "COM" so that pairs end up adjacent. For COM3 against
                // COM12, 3 < 12 gives -1, whereas a plain string sort would put COM12 first. A
                // name that is empty, lacks COM, splits into other than two parts or has a
                // non-numeric suffix compares equal to anything.
                mBluetoothPorts.Sort(delegate (string x, string y)
                {
                    if (string.IsNullOrEmpty(x) || string.IsNullOrEmpty(y))
                        return 0;

                    if (!x.Contains("COM") || !y.Contains("COM"))
                        return 0;
                    
                    // Splitting "COM12" on "COM" yields "" and "12", which is why the length check
                    // below expects 2.
                    string[] x_split = x.Split(new string[] { "COM" }, StringSplitOptions.None);
                    string[] y_split = y.Split(new string[] { "COM" }, StringSplitOptions.None);

                    if ((x_split.Length != 2) || (y_split.Length != 2))
                        return 0;

                    int x_result;
                    if (!int.TryParse(x_split[1], out x_result))
                        return 0;

                    int y_result;
                    if (!int.TryParse(y_split[1], out y_result))
                        return 0;
                    
                    if (x_result > y_result)
                        return 1;
                    else if (x_result == y_result)
                        return 0;
                    else
                        return -1;
                });

            }
            catch (Win32Exception ex)
            {
                // Errors of this type are only logged. mBluetoothPorts keeps whatever was filled
                // before the failure, and mComPorts keeps its previous value if the failure came
                // first.
                Debug.Log(ex);
            }
        }

        /// <summary>
        /// Disconnects every device on a background thread and waits for a status callback to clear
        /// dllWaitingResponse. It then empties mDevices whatever the reported result.
        /// </summary>
        public IEnumerator disconnectDevicesDLL() /* REQUIRED - DLL CALLABLE */
        {
            threadRunning = true;
            dllWaitingResponse = true;

            Thread thread = new Thread(disconnectThread);
            thread.IsBackground = true;
            thread.Start();

            while (dllWaitingResponse)
            {
                yield return new WaitForEndOfFrame();
            }

            mDevices.Clear();

            threadRunning = false;
        }

        /// <summary>
        /// Thread entry for disconnectDevicesDLL that blocks on the native call.
        /// </summary>
        public void disconnectThread() /* REQUIRED - DLL CALLABLE */
        {
            disconnectDevices();
        }

        /// <summary>
        /// Adds one port, skipping a port already in mDevices. The native add runs on a background
        /// thread while this coroutine polls once a frame. ConnectDevices watches threadRunning to
        /// learn when the add finished or stalled.
        /// </summary>
        public IEnumerator addDeviceDLL(string comPort, string pairedComPort = "") /* REQUIRED - DLL CALLABLE */
        {
            if (mDevices.ContainsKey(comPort))
            {
                yield break;
            }

            // The Device is created before the native call so it can be stored under the port
            // whatever the outcome.
            Device device = new global::Assets.Source.GameObjects.Device();
            device.ComPort = comPort;
            device.DeviceInterface.mComPort = comPort;
            
            threadRunning = true;
            dllWaitingResponse = true;
            
	        // The arguments reach the worker through this captured array; the delegate's own
	        // parameter is not read.
	        object[] values = new object[] {comPort, pairedComPort};
	        Thread thread = new Thread(delegate(object unused)
		        {
			        addDeviceThread(values);
		        });
	        thread.IsBackground = true;
	        thread.Start();

            while (dllWaitingResponse)
            {
                yield return new WaitForEndOfFrame();
            }

            // On failure ConnectionStatus is not set here, yet the device is still added.
            // processThreadedDevices later removes devices that no connect reply names.
            if (dllSuccessResponse)
            {
                if (mBluetoothPorts.Contains(comPort))
                {
                    device.ConnectionStatus = Device.Connection.Bluetooth;
                }
                else
                {
                    device.ConnectionStatus = Device.Connection.USB;
                }
            }

            mDevices.Add(comPort, device);

            threadRunning = false;
        }

        /// <summary>
        /// The bool from addDevice is discarded, so the coroutine learns the outcome from the
        /// status callback.
        /// </summary>
        public void addDeviceThread(object[] values) /* REQUIRED - DLL CALLABLE */
        {
            String comPort = (String)values[0];
            String pairedComPort = (String)values[1];

            addDevice(comPort, pairedComPort);
        }

        /// <summary>
        /// Calls the native remove directly on the calling thread.
        /// </summary>
        private void removeDeviceDLL(string comPort) /* REQUIRED - DLL CALLABLE */
        {
            removeDevice(comPort);
        }

        /// <summary>
        /// Thread-entry form of removeDeviceDLL that takes the port as an object.
        /// </summary>
        private void removeDeviceThread(object comPort) /* REQUIRED - DLL CALLABLE */
        {
            removeDevice((string)comPort);
        }

        /// <summary>
        /// Connects all devices in one native call. It waits for the status callback and, on
        /// success, for the worker to fill threadStrReturn, then feeds the JSON to processDevices.
        /// </summary>
        public IEnumerator connectAllDevicesDLL()
        {
            threadRunning = true;
            dllWaitingResponse = true;
            // Cleared first because an empty string is the not-yet-arrived marker polled below.
            threadStrReturn = "";

            Thread thread = new Thread(connectAllDevicesThread);
            thread.IsBackground = true;
            thread.Start();

            while (dllWaitingResponse)
            {
                yield return new WaitForEndOfFrame();
            }

            if (dllSuccessResponse)
            {
                while (threadStrReturn.Equals(""))
                {
                    yield return new WaitForEndOfFrame();
                }
            }
            else
            {
                // On failure the worker's text is not waited for, and an empty JSON object is used
                // in its place.
                threadStrReturn = "{}";
            }

            processDevices(threadStrReturn);

            threadRunning = false;
        }

        /// <summary>
        /// Starts one parallel connect for a port. The thread key is registered as NORESPONSE and
        /// mapped to the port before the thread starts, so even a fast reply finds its entry. The
        /// caller must raise activeConnectionThreads itself.
        /// </summary>
        public IEnumerator connectDeviceDLL(string comPort, int threadIndex) /* REQUIRED - DLL CALLABLE */
        {
            // threadIndex is the caller's threadIDToDeviceID.Count. StartCoroutine runs this body
            // up to its first yield at once, so the TryAdd below raises Count before the caller
            // picks the next index, which gives ThreadID0, ThreadID1 and so on.
            String threadKey = "ThreadID" + threadIndex.ToString();

            // TryAdd keeps an existing entry, so a repeated index would leave an older reply in
            // place.
            connectionThreads.TryAdd(threadKey, "NORESPONSE");
            threadIDToDeviceID.TryAdd(threadKey, comPort);

            bool isBluetooth = false;
            if (mBluetoothPorts.Contains(comPort))
            {
                isBluetooth = true;
            }

            // The native side receives the key with the delimiter already attached and returns it
            // at the front of its reply.
            object[] values = new object[] { comPort, threadKey + "{+|-|+}", isBluetooth};
            
	        Thread thread = new Thread( delegate(object unused)
	        {
				connectDeviceThread(values);
			});
	        thread.IsBackground = true;
	        thread.Start();

            bool noResponse = true;

            // Polled once per frame. The loop ends when a reply is written or when
            // HandleThreadTimeout removes the key, because the coroutine has no timeout of its
            // own.
            while (noResponse)
            {
                if (connectionThreads.ContainsKey(threadKey))
                {
                    if (connectionThreads[threadKey] != "NORESPONSE")
                    {
                        noResponse = false;
                    }
                }
                else
                {
                    noResponse = false;
                }

                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Background worker: makes the blocking native connect, copies and frees the returned
        /// text, then records the tagged reply. It mirrors ProcessJDeviceStatusCallbacks, so both
        /// delivery paths update the same tables.
        /// </summary>
        private void connectDeviceThread(object[] values) /* REQUIRED - DLL CALLABLE */
        {
            String comPort = (String)values[0];
            String threadID = (String)values[1];
            bool isBluetooth = (bool)values[2];

            IntPtr dataResponse = connectDevice(comPort, threadID, isBluetooth);
            // The text is copied before cleanFrameData frees the native buffer.
            string strResponse = Marshal.PtrToStringAnsi(dataResponse);
            cleanFrameData(dataResponse);

            // An untagged reply neither updates connectionThreads nor lowers
            // activeConnectionThreads, so only the timeout ends the caller's wait for it.
            if (strResponse.Contains("ThreadID"))
            {
                string[] threadParsedString = strResponse.Split(new string[] { "{+|-|+}" }, StringSplitOptions.None);
                String key = threadParsedString[0];
                string threadData = threadParsedString[1];

                if (connectionThreads.ContainsKey(threadParsedString[0]))
                {
                    Debug.Log(threadData);

                    connectionThreads[threadParsedString[0]] = threadData;

                    // An ERROR reply still ends the coroutine's wait, and the device is also
                    // marked failed for later checks.
                    if (threadData.Contains("ERROR"))
                    {
                        if (threadIDToDeviceID.ContainsKey(threadParsedString[0]) && Devices.ContainsKey(threadIDToDeviceID[threadParsedString[0]]))
                        {
                            Devices[threadIDToDeviceID[threadParsedString[0]]].DeviceFailed = true;
                        }
                    }
                }
                else
                {
                    Debug.LogError("Connection Thread Doesnt Exist! " + key);
                }

                // Lowered with Interlocked from this background thread, because the main thread
                // reads and raises the same counter.
                Interlocked.Decrement(ref activeConnectionThreads);
            }           
        }

        /// <summary>
        /// Copies the reply into threadStrReturn, and a non-empty value releases the second wait in
        /// connectAllDevicesDLL.
        /// </summary>
        private void connectAllDevicesThread()
        {
            threadStrReturn = Marshal.PtrToStringAnsi(connectDevices());
            Debug.Log(threadStrReturn);
        }

        /// <summary>
        /// Per-device target upload in the same pattern as connectDeviceDLL: register the key,
        /// start the worker, and poll until the entry changes or is removed.
        /// </summary>
        public IEnumerator sendTargetsToDeviceDLL(string comPort, string targets, int threadIndex) /* REQUIREDMAP - DLL CALLABLE */
        {
            String threadKey = "ThreadID" + threadIndex.ToString();

            connectionThreads.TryAdd(threadKey, "NORESPONSE");
            threadIDToDeviceID.TryAdd(threadKey, comPort);

            object[] values = new object[] { comPort, targets, threadKey + "{+|-|+}" };

	        Thread thread = new Thread(delegate(object unused)
	        {
				sendTargetsThread(values);
			});
	        thread.IsBackground = true;
	        thread.Start(values);

            bool noResponse = true;
            while (noResponse)
            {
                if (connectionThreads.ContainsKey(threadKey))
                {
                    if (connectionThreads[threadKey] != "NORESPONSE")
                    {
                        noResponse = false;
                    }
                }
                else
                {
                    noResponse = false;
                }

                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Worker for uploadTargetsOnDevice. Its reply handling matches connectDeviceThread: an
        /// ERROR reply marks the port's device failed, and every tagged reply lowers
        /// activeConnectionThreads.
        /// </summary>
        private void sendTargetsThread(object[] values) /* REQUIREDMAP - DLL CALLABLE */
        {
            String comPort = (String)values[0];
            String targets = (String)values[1];
            String threadID = (String)values[2];

            IntPtr dataResponse = uploadTargetsOnDevice(comPort, targets, threadID);
            string strResponse = Marshal.PtrToStringAnsi(dataResponse);
            cleanFrameData(dataResponse);

            if (strResponse.Contains("ThreadID"))
            {
                string[] threadParsedString = strResponse.Split(new string[] { "{+|-|+}" }, StringSplitOptions.None);
                String key = threadParsedString[0];
                string threadData = threadParsedString[1];

                if (connectionThreads.ContainsKey(threadParsedString[0]))
                {
                    Debug.Log(threadData);
                    connectionThreads[threadParsedString[0]] = threadData;

                    if (threadData.Contains("ERROR"))
                    {
                        if (threadIDToDeviceID.ContainsKey(threadParsedString[0]) && Devices.ContainsKey(threadIDToDeviceID[threadParsedString[0]]))
                        {
                            Devices[threadIDToDeviceID[threadParsedString[0]]].DeviceFailed = true;
                        }
                    }
                }
                else
                {
                    Debug.LogError("Connection Thread Doesnt Exist! " + key);
                }

                Interlocked.Decrement(ref activeConnectionThreads);
            }
        }


        /// <summary>
        /// Sends session settings JSON to one device, tracked under its own thread key like the
        /// other per-device calls.
        /// </summary>
        public IEnumerator sendSessionSettingsToDeviceDLL(string comPort, string settings, int threadIndex) /* REQUIREDMAP - DLL CALLABLE */
        {
            String threadKey = "ThreadID" + threadIndex.ToString();

            connectionThreads.TryAdd(threadKey, "NORESPONSE");
            threadIDToDeviceID.TryAdd(threadKey, comPort);

            object[] values = new object[] { comPort, settings, threadKey + "{+|-|+}" };

	        Thread thead = new Thread(delegate(object unused)
	        {
				sendSessionInfoThread(values);
			});
	        thead.IsBackground = true;
	        thead.Start();

            bool noResponse = true;

            while (noResponse)
            {
                if (connectionThreads.ContainsKey(threadKey))
                {
                    if (connectionThreads[threadKey] != "NORESPONSE")
                    {
                        noResponse = false;
                    }
                }
                else
                {
                    noResponse = false;
                }

                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Worker for setSessionSettings, with the same reply routing as connectDeviceThread.
        /// </summary>
        private void sendSessionInfoThread(object[] values) /* REQUIREDMAP - DLL CALLABLE */
        {
            String comPort = (String)values[0];
            String settings = (String)values[1];
            String threadID = (String)values[2];
            
            IntPtr dataResponse = setSessionSettings(comPort, settings, threadID);
            string strResponse = Marshal.PtrToStringAnsi(dataResponse);
            cleanFrameData(dataResponse);

            if (strResponse.Contains("ThreadID"))
            {
                string[] threadParsedString = strResponse.Split(new string[] { "{+|-|+}" }, StringSplitOptions.None);
                String key = threadParsedString[0];
                string threadData = threadParsedString[1];

                if (connectionThreads.ContainsKey(threadParsedString[0]))
                {
                    Debug.Log(threadData);
                    connectionThreads[threadParsedString[0]] = threadData;

                    if (threadData.Contains("ERROR"))
                    {
                        if (threadIDToDeviceID.ContainsKey(threadParsedString[0]) && Devices.ContainsKey(threadIDToDeviceID[threadParsedString[0]]))
                        {
                            Devices[threadIDToDeviceID[threadParsedString[0]]].DeviceFailed = true;
                        }
                    }
                }
                else
                {
                    Debug.LogError("Connection Thread Doesnt Exist! " + key);
                }

                Interlocked.Decrement(ref activeConnectionThreads);
            }
        }

        /// <summary>
        /// Sends device settings JSON to one device, tracked under its own thread key.
        /// </summary>
        public IEnumerator sendDeviceSettingsToDeviceDLL(string comPort, string settings, int threadIndex) /* REQUIREDMAP - DLL CALLABLE */
        {
            String threadKey = "ThreadID" + threadIndex.ToString();

            connectionThreads.TryAdd(threadKey, "NORESPONSE");
            threadIDToDeviceID.TryAdd(threadKey, comPort);

            object[] values = new object[] { comPort, settings, threadKey + "{+|-|+}" };

	        Thread thread = new Thread(delegate(object unused)
	        {
				sendDeviceInfoThread(values);
			});
	        thread.IsBackground = true;
	        thread.Start(values);

            bool noResponse = true;

            while (noResponse)
            {
                if (connectionThreads.ContainsKey(threadKey))
                {
                    if (connectionThreads[threadKey] != "NORESPONSE")
                    {
                        noResponse = false;
                    }
                }
                else
                {
                    noResponse = false;
                }

                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Worker for setDeviceSettings, with the same reply routing.
        /// </summary>
        private void sendDeviceInfoThread(object[] values) /* REQUIREDMAP - DLL CALLABLE */
        {
            String comPort = (String)values[0];
            String settings = (String)values[1];
            String threadID = (String)values[2];

            IntPtr dataResponse = setDeviceSettings(comPort, settings, threadID);
            string strResponse = Marshal.PtrToStringAnsi(dataResponse);
            cleanFrameData(dataResponse);

            if (strResponse.Contains("ThreadID"))
            {
                string[] threadParsedString = strResponse.Split(new string[] { "{+|-|+}" }, StringSplitOptions.None);
                String key = threadParsedString[0];
                string threadData = threadParsedString[1];

                if (connectionThreads.ContainsKey(threadParsedString[0]))
                {
                    Debug.Log(threadData);
                    connectionThreads[threadParsedString[0]] = threadData;

                    if (threadData.Contains("ERROR"))
                    {
                        if (threadIDToDeviceID.ContainsKey(threadParsedString[0]) && Devices.ContainsKey(threadIDToDeviceID[threadParsedString[0]]))
                        {
                            Devices[threadIDToDeviceID[threadParsedString[0]]].DeviceFailed = true;
                        }
                    }
                }
                else
                {
                    Debug.LogError("Connection Thread Doesnt Exist! " + key);
                }

                Interlocked.Decrement(ref activeConnectionThreads);
            }
        }

        /// <summary>
        /// Starts the native session download and waits until something clears dllWaitingResponse,
        /// such as processPreviousSessionDownload. The downloaded data is handled there, not here.
        /// </summary>
        public IEnumerator downloadPreviousSessionDLL(string comPort) /* REQUIREDMAP - DLL CALLABLE */
        {
            threadRunning = true;
            dllWaitingResponse = true;

            // Unlike the other workers, this thread is a foreground thread.
            Thread thread = new Thread(new ParameterizedThreadStart(downloadSessionThread));
            thread.Start(comPort);

            while (dllWaitingResponse)
            {
                yield return new WaitForEndOfFrame();
            }

            threadRunning = false;
        }

        private void downloadSessionThread(System.Object comPort)  /* REQUIREDMAP - DLL CALLABLE */
        {
            downloadTrainingSession((string)comPort);
        }


        /// <summary>
        /// Fetches stored frames. It waits for the status callback and then for the worker to fill
        /// threadStrReturn, where the text is left for the caller.
        /// </summary>
        public IEnumerator downloadTrainingFramesDLL(string comPort) /* REQUIRED - DLL CALLABLE */
        {
            threadRunning = true;
            dllWaitingResponse = true;
            threadStrReturn = "";

	        Thread thread = new Thread(downloadTrainingFramesThread);
            thread.Start(comPort);

            while (dllWaitingResponse)
            {
                yield return new WaitForEndOfFrame();
            }

            // Waits even when the status callback reported failure, because only a non-empty
            // threadStrReturn ends this loop.
            while (threadStrReturn.Equals(""))
            {
                yield return new WaitForEndOfFrame();
            }

            threadRunning = false;

			yield return null;
        }

        /// <summary>
        /// Copies and frees the native frame text. An empty reply would keep the coroutine above
        /// waiting.
        /// </summary>
        private void downloadTrainingFramesThread(object comPort) /* REQUIRED - DLL CALLABLE */
        {
            IntPtr dataResponse = getTrainingFramesOnDevice((string)comPort);
            threadStrReturn = Marshal.PtrToStringAnsi(dataResponse);
            cleanFrameData(dataResponse);

        }

        #region Thread Device Functions

        /// <summary>
        /// Clears the last session on one device under a thread key, in the same pattern as the
        /// other per-device calls. UploadTargets and ClearAfterDownload use it.
        /// </summary>
        public IEnumerator clearPreviousSessionDLL(string comPort, int threadIndex) /* REQUIREDMAP - DLL CALLABLE */
        {
            String threadKey = "ThreadID" + threadIndex.ToString();

            connectionThreads.TryAdd(threadKey, "NORESPONSE");
            threadIDToDeviceID.TryAdd(threadKey, comPort);

            object[] values = new object[] { comPort, threadKey + "{+|-|+}" };

	        Thread thread = new Thread(delegate(object unused)
	        {
				clearPreviousSessionThread(values);
			});
	        thread.IsBackground = true;
	        thread.Start(values);

            bool noResponse = true;

            while (noResponse)
            {
                if (connectionThreads.ContainsKey(threadKey))
                {
                    if (connectionThreads[threadKey] != "NORESPONSE")
                    {
                        noResponse = false;
                    }
                }
                else
                {
                    noResponse = false;
                }

                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Worker for clearPreviousTrainingSession, with the same reply routing.
        /// </summary>
        private void clearPreviousSessionThread(object[] values) /* REQUIREDMAP - DLL CALLABLE */
        {
            String comPort = (String)values[0];
            String threadID = (String)values[1];


            IntPtr dataResponse = clearPreviousTrainingSession(comPort, threadID);
            string strResponse = Marshal.PtrToStringAnsi(dataResponse);
            cleanFrameData(dataResponse);

            if (strResponse.Contains("ThreadID"))
            {
                string[] threadParsedString = strResponse.Split(new string[] { "{+|-|+}" }, StringSplitOptions.None);
                String key = threadParsedString[0];
                string threadData = threadParsedString[1];

                if (connectionThreads.ContainsKey(threadParsedString[0]))
                {
                    Debug.Log(threadData);
                    connectionThreads[threadParsedString[0]] = threadData;

                    if (threadData.Contains("ERROR"))
                    {
                        if (threadIDToDeviceID.ContainsKey(threadParsedString[0]) && Devices.ContainsKey(threadIDToDeviceID[threadParsedString[0]]))
                        {
                            Devices[threadIDToDeviceID[threadParsedString[0]]].DeviceFailed = true;
                        }
                    }
                }
                else
                {
                    Debug.LogError("Connection Thread Doesnt Exist! " + key);
                }

                Interlocked.Decrement(ref activeConnectionThreads);
            }
        }
        #endregion

        //Call this when a training session starts.
        public void BackupDeviceData()
        {
            // Stores every live device in limbo under its serial number, replacing an earlier
            // entry for the same serial. The Device reference itself is stored.
            foreach (KeyValuePair<string, Device> pair in mDevices)
            {
                if (!mLimboDevices.ContainsKey(pair.Value.DeviceInfo.SerialNumber))
                {
                    mLimboDevices.Add(pair.Value.DeviceInfo.SerialNumber, pair.Value);
                }
                else
                {
                    mLimboDevices[pair.Value.DeviceInfo.SerialNumber] = pair.Value;
                }
            }
        }
        
        /// <summary>
        /// Same upsert for one device under a given key. Update uses it when it removes a port.
        /// </summary>
        public void BackupDeviceData(string key, Device device)
        {
	        if (!mLimboDevices.ContainsKey(key))
	        {
		        mLimboDevices.Add(key, device);
	        }
	        else
	        {
		        mLimboDevices[key] = device;
	        }
        }

        //Call this when a Device has Reconnected.
        public void RestoreDeviceData()
        {
            // For each live device whose serial is in limbo, moves the saved DeviceSession onto
            // the new Device and points the session back at it. The limbo entry is dropped only
            // when the device's port is not queued for removal, so a device that has dropped again
            // keeps its backup.
            foreach (KeyValuePair<string, Device> pair1 in mDevices)
            {
                Device temp;
                if (mLimboDevices.ContainsKey(pair1.Value.DeviceInfo.SerialNumber) && mLimboDevices.TryGetValue(pair1.Value.DeviceInfo.SerialNumber, out temp))
                {
                    if (temp != null)
                    {
                        pair1.Value.DeviceSession = temp.DeviceSession;
                        pair1.Value.DeviceSession.Device = pair1.Value;

                        if (!CheckDisconnect(pair1.Value.ComPort))
                        {
                            mLimboDevices.Remove(pair1.Value.DeviceInfo.SerialNumber);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears all per-round tracking before a new batch of per-device calls. Thread keys
        /// restart from ThreadID0, the pending counter and timer go back to zero, and the timeout
        /// flag is cleared.
        /// </summary>
        public void ResetConnectionThreads() //Call this when starting  new threads.
        {
            ConnectionTimedOut = false;
            ConnectingDevices = false;
            connectionThreads.Clear();
            threadIDToDeviceID.Clear();
            activeConnectionThreads = 0;
            timeoutTimer = 0.0f;
        }

        /// <summary>
        /// Gives up on pending and failing calls. Their keys are removed from both maps, which ends
        /// their coroutines' polling loops. Replies already received without ERROR stay in
        /// connectionThreads.
        /// </summary>
        private void HandleThreadTimeout()
        {
            List<string> keysToRemove = new List<string>();

            foreach (KeyValuePair<string, string> keyValuePair in connectionThreads)
            {
                if ((keyValuePair.Value == "NORESPONSE") || (keyValuePair.Value.Contains("ERROR")))
                {
                    keysToRemove.Add(keyValuePair.Key); //Dont wait for these threads since they timed out or are erroring
                    Interlocked.Decrement(ref activeConnectionThreads);
                }
            }

            for (int i = 0; i < keysToRemove.Count; i++)
            {
                string garbage;
                threadIDToDeviceID.TryRemove(keysToRemove[i], out garbage);
                connectionThreads.TryRemove(keysToRemove[i], out garbage);
            }
            
            // Set to zero whatever the decrements above produced, so CheckThreadsComplete and the
            // ConnectDevices loops stop waiting.
            activeConnectionThreads = 0;
            // UploadTargets treats this flag as a failed round.
            ConnectionTimedOut = true;
        }

        /// <summary>
        /// Expects to be called once per 0.5-second wait. Each call adds 0.5 to timeoutTimer, so
        /// the 60th call reaches 30 and triggers HandleThreadTimeout whatever real time has passed.
        /// Returns true once no calls are pending.
        /// </summary>
        public bool CheckThreadsComplete() //Call only after starting connecting threads
        {
            timeoutTimer += 0.5f;

            if (timeoutTimer >= 30.0f)
            {
                HandleThreadTimeout();
            }

            if (activeConnectionThreads > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True if any registered device slot is null or marked failed by an ERROR reply.
        /// </summary>
        public bool CheckDeviceFailure()
        {
            foreach (KeyValuePair<string, Device> pair in mDevices)
            {
                if (pair.Value == null || pair.Value.DeviceFailed)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears the previous session in parallel on devices flagged ClearAfterDownload, and waits
        /// until all replies arrive or the 30-step timeout fires. The results are not checked.
        /// </summary>
        public IEnumerator ClearAfterDownload()
        {
            MultiThreadActive = true;

            ResetConnectionThreads();

            foreach (KeyValuePair<string, Device> pair in mDevices)
            {
                if (pair.Value.ClearAfterDownload)
                {
                    // The index is read before the coroutine registers its key, which gives
                    // consecutive thread ids.
                    StartCoroutine(clearPreviousSessionDLL(pair.Key, threadIDToDeviceID.Count));
                    Interlocked.Increment(ref activeConnectionThreads);
                }
            }

            while (!CheckThreadsComplete())
            {
                yield return Yielders.Seconds(0.5f);
            }

            MultiThreadActive = false;
        }

        #region New Threaded Connection

        /* This function makes 4 calls to each device. If any calls fail, the whole process needs to start over.
         *  This function serves as a non blocking call that loops through the threads until all the calls have completed successfully or there is  timeout.
         */

        public IEnumerator UploadTargets(UIPopupProgress progressDialog)
        {
            // Holds off removal processing in Update for the whole upload, and every exit path
            // below clears it again.
            MultiThreadActive = true;

            ResetConnectionThreads();

            foreach (KeyValuePair<string, Device> pair in mDevices)
            {
                // A device becomes ready only if all four rounds complete, so an aborted run
                // leaves every device not ready.
                pair.Value.ReadyForSession = false;
                pair.Value.DeviceFailed = false; //Clear any prior errors on the device. May cause instability.

                StartCoroutine(clearPreviousSessionDLL(pair.Key, threadIDToDeviceID.Count));
                Interlocked.Increment(ref activeConnectionThreads);
            }

            while (!CheckThreadsComplete())
            {
                yield return Yielders.Seconds(0.5f);
            }

            // A timeout, any failed device or any queued disconnect aborts the whole upload after
            // this round.
            if (ConnectionTimedOut || CheckDeviceFailure() || CheckDisconnect())
            {
                Debug.LogError("Timeout - Clear Previous Session");
                MultiThreadActive = false;
                yield break;
            }

            // Reset between rounds so the next round's thread keys start at ThreadID0 and old
            // replies cannot satisfy the new waits.
            ResetConnectionThreads();

            foreach (KeyValuePair<string, Device> pair in mDevices)
            {
                if ((pair.Value != null) && (!pair.Value.DeviceFailed))
                {
                    // Targets are serialized with Json.NET, while the session and device settings
                    // below use JsonUtility.
                    StartCoroutine(sendTargetsToDeviceDLL(pair.Key, JsonConvert.SerializeObject(pair.Value.AllTargets), threadIDToDeviceID.Count));
                    Interlocked.Increment(ref activeConnectionThreads);
                }
            }

            while (!CheckThreadsComplete())
            {
                yield return Yielders.Seconds(0.5f);
            }

            if (ConnectionTimedOut || CheckDeviceFailure() || CheckDisconnect())
            {
                Debug.LogError("Timeout - Send Targets");
                MultiThreadActive = false;
                yield break;
            }

            ResetConnectionThreads();

            foreach (KeyValuePair<string, Device> pair in mDevices)
            {
                if ((pair.Value != null) && (!pair.Value.DeviceFailed))
                {
                    StartCoroutine(sendSessionSettingsToDeviceDLL(pair.Key, JsonUtility.ToJson(pair.Value.DeviceSession), threadIDToDeviceID.Count));
                    Interlocked.Increment(ref activeConnectionThreads);
                }
            }

            while (!CheckThreadsComplete())
            {
                yield return Yielders.Seconds(0.5f);
            }

            if (ConnectionTimedOut || CheckDeviceFailure() || CheckDisconnect())
            {
                Debug.LogError("Timeout - Send Session Settings");
                MultiThreadActive = false;
                yield break;
            }

            ResetConnectionThreads();

            foreach (KeyValuePair<string, Device> pair in mDevices)
            {
                if ((pair.Value != null) && (!pair.Value.DeviceFailed))
                {
                    StartCoroutine(sendDeviceSettingsToDeviceDLL(pair.Key, JsonUtility.ToJson(pair.Value.DeviceInfo), threadIDToDeviceID.Count));
                    Interlocked.Increment(ref activeConnectionThreads);
                }
            }

            while (!CheckThreadsComplete())
            {
                yield return Yielders.Seconds(0.5f);
            }

            if (ConnectionTimedOut || CheckDeviceFailure() || CheckDisconnect())
            {
                Debug.LogError("Timeout - Send Device Settings");
                MultiThreadActive = false;
                yield break;
            }

            // Reached only when all four rounds passed the checks, so every device that has not
            // failed is marked ready.
            foreach (KeyValuePair<string, Device> pair in mDevices)
            {
                if (pair.Value != null)
                {
                    if (pair.Value.DeviceFailed)
                    {
                        pair.Value.ReadyForSession = false;
                    }
                    else
                    {
                        pair.Value.ReadyForSession = true;
                    }
                }
            }

            MultiThreadActive = false;
        }

        #endregion
        #endregion

        /// <summary>
        /// Full scan-and-connect pipeline shown in a progress dialog. It discovers ports, adds each
        /// device, connects them in parallel and fills their info from the replies. It then
        /// restores or clears limbo data and, during a connected session, resends saved session
        /// data. Unless no device could be added, it ends by notifying TrainingSessionManager and
        /// clearing ScanningDevices.
        /// </summary>
        public IEnumerator ConnectDevices(UIPopupProgress progressDialog)
        {
            // Only one scan runs at a time, so a later caller waits a frame at a time for the
            // current one.
            while (ScanningDevices)
            {
                yield return null;
            }

            ScanningDevices = true;

            progressDialog.taskDescription = string.Empty;
            progressDialog.taskProgress = string.Empty;

            progressDialog.taskDescription = ScriptLocalization.ScriptAccess.DISCOVERING_PORTS.TitleCase();                                                               

            yield return new WaitForSeconds(.25f);          //This is long enough for the event to fire.

            // During a connected session, devices are told to pause communication and given three
            // seconds before the ports are rescanned.
            if (TrainingSessionManager.Instance.InSession && TrainingSessionManager.Instance.SessionMode == TrainingSessionManager.TrainingSessionMode.Connected)
            {
                foreach (KeyValuePair<string, Device> singleDevice in mDevices)
                {
                    singleDevice.Value.PauseCommunication();
                }

                yield return new WaitForSeconds(3.0f);
            }

            DeviceManager.Instance.discoverPortNames();

            yield return new WaitForSeconds(1);

            // An empty port list, or one whose first name is empty, skips straight to closing the
            // dialog.
            if (ComPorts.Length != 0 && !string.IsNullOrEmpty(ComPorts[0]))
            {
                progressDialog.taskDescription = ScriptLocalization.ScriptAccess.DISCOVERING_DEVICES.TitleCase();

                // Declared outside the port loop, so time spent on earlier ports counts toward the
                // 7.5-second limit of later ones until a timeout resets it.
                float addDeviceTimeout = 0.0f;

                foreach (string comPort in ComPorts)
                {
                    // COM1 is never probed.
                    if ((comPort != "COM1") && (!string.IsNullOrEmpty(comPort)))
                    {
                        Coroutine currentCoroutine;

                        if (mBluetoothPorts.Contains(comPort))
                        {
                            string pairedComPort = "";
                            // Finds the partner of a Bluetooth port in the sorted list: an even
                            // index pairs with the next entry and an odd index with the previous
                            // one. Example: for COM4, COM5, COM7, COM8, COM7 at index 2 pairs with
                            // COM8, and COM8 at index 3 pairs with COM7. A last even entry with no
                            // successor gets an empty partner.
                            for (int i = 0; i < mBluetoothPorts.Count; i++)
                            {
                                if (mBluetoothPorts[i] == comPort)
                                {
                                    if ((i % 2) == 0) //even number
                                    {
                                        if (i + 1 < mBluetoothPorts.Count)
                                        {
                                            pairedComPort = mBluetoothPorts[i + 1];
                                        }
                                    }
                                    else
                                    {
                                        pairedComPort = mBluetoothPorts[i - 1];
                                    }
                                    break;
                                }
                            }
                            Debug.Log("ADD DEVICE: " + comPort + " PAIRED: " + pairedComPort);
                            currentCoroutine = StartCoroutine(addDeviceDLL(comPort, pairedComPort));  // This is a thread locked function - DONT change to REQUIERDMAP
                        }
                        else
                        {
                            Debug.Log("ADD DEVICE: " + comPort);
                            currentCoroutine = StartCoroutine(addDeviceDLL(comPort));
                        }

                        // Waits for addDeviceDLL to clear threadRunning. If the port is queued as
                        // failed or the accumulated time passes 7.5 seconds, the add is abandoned:
                        // the coroutine is stopped, the failure is shown for three seconds, and
                        // ClearComsResponse clears threadRunning to end this loop.
                        while (threadRunning)
                        {
                            addDeviceTimeout += Time.deltaTime;

                            if (CheckDisconnect(comPort) || (addDeviceTimeout > 7.5f))
                            {
                                progressDialog.taskDescription = ScriptLocalization.ScriptAccess.FAILED_TO_ADD_DEVICE_AT_PORT.TitleCase() + ": " + comPort;
                                // Stopping the coroutine does not stop its background thread,
                                // whose native call may still complete later.
                                StopCoroutine(currentCoroutine);
                                yield return new WaitForSeconds(3.0f);
                                
                                ClearComsResponse();
                                addDeviceTimeout = 0.0f;
                            }
                            else
                            {
                                yield return new WaitForEndOfFrame();
                            }
                        }
                    }
                }

                // When no device was added, the failure is shown and the coroutine ends without
                // calling DeviceConnectionComplete or raising OnDeviceStatusChanged.
                if (mDevices.Count == 0)
                {
                    progressDialog.taskDescription = ScriptLocalization.ScriptAccess.FAILED_TO_ADD_DEVICES.TitleCase();
                    yield return new WaitForSeconds(3.0f);
                    UIPopupManager.Instance.Close(progressDialog);
                    Debug.Log("System has no com ports...");
                    ScanningDevices = false;
                    yield break;
                }
                else
                {
                    yield return new WaitForSeconds(1.0f);
                    
                    progressDialog.taskDescription = ScriptLocalization.ScriptAccess.CONNECTING_DEVICES.TitleCase();
                    ResetConnectionThreads();

                    // Only the first port of each Bluetooth pair (the even index) is tried here;
                    // below, its partner is tried only if this one reports ERROR. These ports are
                    // connected whether or not addDevice registered them.
                    for (int i = 0; i < mBluetoothPorts.Count; i += 2)
                    {
                        Debug.Log("Start Connection To " + mBluetoothPorts[i]);
                        Debug.Log("Spawn Connection Thread: " + threadIDToDeviceID.Count.ToString());
                        StartCoroutine(connectDeviceDLL(mBluetoothPorts[i], threadIDToDeviceID.Count));
                        Interlocked.Increment(ref activeConnectionThreads);
                    }

                    // Each added non-Bluetooth device is connected individually.
                    foreach (KeyValuePair<string, Device> device in DeviceManager.Instance.Devices)
                    {
                        if (!mBluetoothPorts.Contains(device.Key))
                        {
                            Debug.Log("Start Connection To " + device.Key);
                            Debug.Log("Spawn Connection Thread: " + threadIDToDeviceID.Count.ToString());
                            StartCoroutine(connectDeviceDLL(device.Key, threadIDToDeviceID.Count));
                            Interlocked.Increment(ref activeConnectionThreads);
                        }
                    }

                    // Waits for every connect reply, counting real frame time. At 90 seconds
                    // HandleThreadTimeout drops the pending calls and zeroes the count.
                    while (activeConnectionThreads > 0) //wait while threads complete
                    {
                        timeoutTimer += Time.deltaTime;

                        if (timeoutTimer >= 90.0f)
                        {
                            HandleThreadTimeout();
                        }
                        yield return new WaitForEndOfFrame();
                    }

                    // Retries each failed first-of-pair port on its partner. The partner is
                    // skipped if the list has no entry after the failed port or if the partner
                    // already has a thread key. Example: ThreadID0 for COM4 returns ERROR, so COM5
                    // is started with the current map count as its index.
                    foreach (KeyValuePair<string, string> respone in connectionThreads) //loop through all connections and activate the other half of the paired device
                    {
                        if (respone.Value.Contains("ERROR"))
                        {
                            for (int i = 0; i < mBluetoothPorts.Count; i += 2)
                            {
                                // The key is still present here, because a timeout that removes it
                                // also removes its connectionThreads entry.
                                if (threadIDToDeviceID[respone.Key] == mBluetoothPorts[i])
                                {
                                    if (i+1 >= mBluetoothPorts.Count)
                                    {
                                        break;
                                    }

                                    bool alreadyconnected = false;
                                    foreach (KeyValuePair<string, string> pare in threadIDToDeviceID)
                                    {
                                        if (pare.Value == mBluetoothPorts[i + 1])
                                        {
                                            alreadyconnected = true;
                                            break;
                                        }
                                    }

                                    if (alreadyconnected)
                                    {
                                        break;
                                    }

                                    Debug.Log("Start Connection To " + mBluetoothPorts[i + 1]);
                                    Debug.Log("Spawn Connection Thread: " + threadIDToDeviceID.Count.ToString());
                                    StartCoroutine(connectDeviceDLL(mBluetoothPorts[i + 1], threadIDToDeviceID.Count));
                                    Interlocked.Increment(ref activeConnectionThreads);
                                    break;
                                }
                            }
                        }
                    }

                    // timeoutTimer is not reset before this second wait, so the 90 seconds cover
                    // both connection rounds.
                    while (activeConnectionThreads > 0) //wait while threads complete
                    {
                        timeoutTimer += Time.deltaTime;
                        
                        if (timeoutTimer >= 90.0f)
                        {
                            HandleThreadTimeout();
                        }

                        yield return new WaitForEndOfFrame();
                    }
                    
                    yield return new WaitForSeconds(.5f);
                                        
                    // Device info is taken from the connect replies, and devices that no reply
                    // names are removed here.
                    processThreadedDevices();
                    yield return new WaitForSeconds(1.0f);
                    
                    progressDialog.taskDescription = ScriptLocalization.ScriptAccess.REGISTERING_DEVICES.TitleCase();
                    
                    // Sets each device's connection type again from the Bluetooth list. Devices
                    // are keyed by ComPort, so the indexer finds the same object.
                    foreach (KeyValuePair<string, Device> pair1 in DeviceManager.Instance.Devices)
                    {
                        if (DeviceManager.Instance.BluetoothPortNames.Contains(pair1.Value.ComPort))
                        {
                            DeviceManager.Instance.Devices[pair1.Value.ComPort].ConnectionStatus = Device.Connection.Bluetooth;
                        }
                        else
                        {
                            DeviceManager.Instance.Devices[pair1.Value.ComPort].ConnectionStatus = Device.Connection.USB;
                        }
                    }

                    yield return new WaitForSeconds(.5f);

                    // In a connected session, backed-up sessions are reattached to reconnected
                    // devices; otherwise all limbo data is discarded.
                    if (TrainingSessionManager.Instance.InSession && TrainingSessionManager.Instance.SessionMode == TrainingSessionManager.TrainingSessionMode.Connected)
                    {
                        RestoreDeviceData();
                    }
                    else
                    {
                        mLimboDevices.Clear();
                    }

                    UIManager.Instance.ApplicationSettingsScreen.ApplySettingsToDevice();

                    yield return new WaitForSeconds(.5f);

                    // Recovery for a live session: devices not ready for the session get the
                    // targets, session settings and device settings saved by
                    // SaveLiveSessionSettings. This happens in three rounds of parallel calls,
                    // each followed by a thread reset.
                    if (TrainingSessionManager.Instance.InSession && TrainingSessionManager.Instance.SessionMode == TrainingSessionManager.TrainingSessionMode.Connected)
                    {
                        ResetConnectionThreads();
                        progressDialog.taskDescription = ScriptLocalization.ScriptAccess.VALIDATING.TitleCase();

                        foreach (KeyValuePair<string, Device> pair in mDevices)
                        {
                            if ((pair.Value == null) || (!pair.Value.ReadyForSession))
                            {
                                // Earlier failures are cleared so that this round's replies decide
                                // which devices continue.
                                pair.Value.DeviceFailed = false;
                                StartCoroutine(sendTargetsToDeviceDLL(pair.Key, currentTargets, threadIDToDeviceID.Count));
                                Interlocked.Increment(ref activeConnectionThreads);
                            }
                        }

                        // No timeout or failure check aborts these rounds. Devices that failed are
                        // simply skipped in the next round.
                        while (!CheckThreadsComplete())
                        {
                            yield return Yielders.Seconds(0.5f);
                        }
                        
                        ResetConnectionThreads();

                        foreach (KeyValuePair<string, Device> pair in mDevices)
                        {
                            if ((pair.Value != null) && (!pair.Value.DeviceFailed) && (!pair.Value.ReadyForSession))
                            {
                                StartCoroutine(sendSessionSettingsToDeviceDLL(pair.Key, currentSessionSettings, threadIDToDeviceID.Count));
                                Interlocked.Increment(ref activeConnectionThreads);
                            }
                        }

                        while (!CheckThreadsComplete())
                        {
                            yield return Yielders.Seconds(0.5f);
                        }

                        ResetConnectionThreads();

                        foreach (KeyValuePair<string, Device> pair in mDevices)
                        {
                            if ((pair.Value != null) && (!pair.Value.DeviceFailed) && (!pair.Value.ReadyForSession))
                            {
                                StartCoroutine(sendDeviceSettingsToDeviceDLL(pair.Key, currentDeviceSettings, threadIDToDeviceID.Count));
                                Interlocked.Increment(ref activeConnectionThreads);
                            }
                        }

                        while (!CheckThreadsComplete())
                        {
                            yield return Yielders.Seconds(0.5f);
                        }

                        ResetConnectionThreads();

                        // Devices that were already ready or that failed get their failure flag
                        // cleared. The rest receive the saved target list, take its first entry as
                        // the current target, become ready and wait half a second each. Yielding
                        // inside this loop relies on Update leaving mDevices alone while
                        // ScanningDevices is set.
                        foreach (KeyValuePair<string, Device> pair in mDevices)
                        {
                            if ((pair.Value == null) || (pair.Value.DeviceFailed) || (pair.Value.ReadyForSession))
                            {
                                if (pair.Value != null)
                                {
                                    pair.Value.DeviceFailed = false;
                                }
                            }
                            else
                            {
                                for (int j = 0; j < targets.Count; j++)
                                {
                                    pair.Value.AllTargets.Add(targets[j]);
                                }

                                pair.Value.Target = pair.Value.AllTargets[0] as Target;
                                pair.Value.ReadyForSession = true;

                                yield return new WaitForSeconds(.5f);
                            }
                        }

                        yield return new WaitForEndOfFrame();

                        progressDialog.taskDescription = ScriptLocalization.ScriptAccess.RECOVERING.TitleCase();
                    }

                    yield return new WaitForEndOfFrame();

                    // Closes the dialog and notifies listeners once the device table is final.
                    UIPopupManager.Instance.Close(progressDialog);

                    if (OnDeviceStatusChanged != null)
                    {
                        OnDeviceStatusChanged();
                    }
                }
            }
            else
            {
                UIPopupManager.Instance.Close(progressDialog);

                if (OnDeviceStatusChanged != null)
                {
                    OnDeviceStatusChanged();
                }

                Debug.Log("System has no com ports...");
            }

            // Clearing ScanningDevices lets another scan start and lets Update's removal handling
            // resume.
            TrainingSessionManager.Instance.DeviceConnectionComplete();
            ScanningDevices = false;
            yield break;
        }

        /// <summary>
        /// Snapshots from SaveLiveSessionSettings that ConnectDevices resends during recovery. They
        /// stay empty until something saves them.
        /// </summary>
        public string currentTargets = "";
        public string currentSessionSettings = "";
        public string currentDeviceSettings = "";

        /// <summary>
        /// Takes the first device in mDevices order that has a connection and stores its targets,
        /// session and device settings as the values resent to every recovering device. With no
        /// connected device, all three strings stay empty and the target list is empty.
        /// </summary>
        public void SaveLiveSessionSettings()
        {

            currentTargets = "";
            currentSessionSettings = "";
            currentDeviceSettings = "";
            targets.Clear();
            foreach (KeyValuePair<string, Device> pair in mDevices)
            {
                if (pair.Value.ConnectionStatus != Device.Connection.NoConnection)
                {

                    for (int i = 0; i < pair.Value.AllTargets.Count; i++)
                    {
                        // Kept as objects in targets, so recovered devices get these same Target
                        // instances in their AllTargets.
                        targets.Add(pair.Value.AllTargets[i] as Target);
                    }

                    currentTargets = JsonConvert.SerializeObject(pair.Value.AllTargets);
                    currentSessionSettings = JsonUtility.ToJson(pair.Value.DeviceSession);
                    currentDeviceSettings = JsonUtility.ToJson(pair.Value.DeviceInfo);
                    break;
                }
            }
        }

        #region UPDATE

        /// <summary>
        /// Main-thread pump. Java responses are processed every frame, but queued removals only
        /// when no scan, single call or multi-device job is running, so mDevices is not changed
        /// while a coroutine iterates it across frames.
        /// </summary>
        void Update()
        {
            while (androidResponses.Count != 0)
            {
                string androidResponse;
                if (androidResponses.TryTake(out androidResponse))
                {
                    ProcessJDeviceStatusCallbacks(androidResponse);
                }
            }

            if (threadRunning || IteratingDevices || ScanningDevices || MultiThreadActive)
            {
                return;
            }
            
            bool fireEvent = false;

            // Each queued port is marked disconnected, backed up to limbo by serial number and
            // dropped from mDevices; a port that is not registered is just discarded. The event
            // fires once, after the whole queue is drained.
            while (removeKeys.Count != 0)
            {
                fireEvent = true;
                string key;
                if (removeKeys.TryTake(out key))
                {
                    Device device = null;
                    mDevices.TryGetValue(key, out device);

                    if (device != null)
                    {
                        device.ConnectionStatus = Device.Connection.NoConnection;
                        BackupDeviceData(mDevices[key].DeviceInfo.SerialNumber, mDevices[key]);
                    }

                    removeDeviceFromUnity(key);
                }
            }

            if (fireEvent && OnDeviceStatusChanged != null)
            {
                OnDeviceStatusChanged();
            }
        }

        #endregion UPDATE
        
        /// <summary>
        /// With no port given, reports whether any removal is queued; otherwise reports whether
        /// that port is queued. Entries leave the queue when Update drains it, so the answer can
        /// change after the next idle frame.
        /// </summary>
        public bool CheckDisconnect(string comport = "")
        {
            if (string.IsNullOrEmpty(comport))
            {
                if (removeKeys.Count > 0)
                {
                    return true;
                }

                return false;
            }

            if (removeKeys.Contains(comport))
            {
                return true;
            }

            return false;
        }
    }
}
