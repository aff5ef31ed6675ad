/*
 * Wraps a native device library through P/Invoke, where each native call names its device by the
 * string in mComPort and the instance methods pass that field for the caller. mThreadPool acts as
 * a busy marker: sendTargetToDevice registers a "SEND_TARGET" entry, and handleSendTarget removes
 * it once the native upload returns. While any entry exists, uploads and downloads are refused,
 * and getDeviceInfoNative checks only for a "CONNECT" key. Training start and stop run on their
 * own threads without touching mThreadPool. TrainingFrame is a serializable record of the values
 * for one frame.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using Assets.DataType;

namespace Assets.Source.GameObjects.Hardware
{
    public class DeviceInterop
    {
        //This is device serial number or better known as the com port number.
        public string mComPort;

        private bool mDeviceConnected;

        private string mDeviceMode = "";

        /// <summary>
        /// Keys name pending operations. The dictionary is also the lock object shared by
        /// sendTargetToDevice and handleSendTarget, so both the check and add step and the remove
        /// step go through that one monitor.
        /// </summary>
        private Dictionary<string, Thread> mThreadPool = new Dictionary<string, Thread>();


        public bool DeviceConnected { get { return mDeviceConnected; } }


        public delegate void CallbackEventHandler(string value);
        public event CallbackEventHandler mDataCallback;

        //functions
        [DllImport("FN_DEVICE_INTERFACE_LAYER")]
        public static extern bool disconnectDevice([MarshalAs(UnmanagedType.LPStr)] string comPort);

        /// <summary>
        /// The bool returned by the native disconnect is discarded here.
        /// </summary>
        public void disconnectDeviceNative()
        {
            disconnectDevice(this.mComPort);
        }

        [DllImport("FN_DEVICE_INTERFACE_LAYER")]
        public static extern bool changeDeviceMode([MarshalAs(UnmanagedType.LPStr)] string comPort, [MarshalAs(UnmanagedType.LPStr)] string mode);

        [DllImport("FN_DEVICE_INTERFACE_LAYER")]
        public static extern System.IntPtr getDeviceInfo([MarshalAs(UnmanagedType.LPStr)] string comPort);

        /// <summary>
        /// Native code receives a pointer to the marshalled delegate, so the caller must keep
        /// errorCallback referenced for as long as the native side may invoke it.
        /// </summary>
        public void setupConnectionErrorHandlerNative(CallbackEventHandler errorCallback)
        {
            setupConnectionErrorHandler(mComPort, errorCallback);
        }

        /// <summary>
        /// Only a native result of exactly 1 counts as an error; 0, 2 or -1 all give false.
        /// </summary>
        public bool hasConnectionError()
        {
            bool hasError = false;

            if (connectionError(mComPort) == 1)
            {
                hasError = true;
            }

            return hasError;
        }

        public void changeDeviceModeNative(string mode)
        {
        }

        /// <summary>
        /// Returns null while a "CONNECT" entry exists; otherwise converts the native ANSI string,
        /// and a zero pointer also yields null.
        /// </summary>
        public string getDeviceInfoNative()
        {
            string deviceInfo = null;

            if (!this.mThreadPool.ContainsKey("CONNECT"))
            {
                deviceInfo = Marshal.PtrToStringAnsi(getDeviceInfo(this.mComPort));
            }

            return deviceInfo;
        }

        [DllImport("FN_DEVICE_INTERFACE_LAYER")]
        public static extern System.IntPtr getTargetOnDevice([MarshalAs(UnmanagedType.LPStr)] string comPort);

        [DllImport("FN_DEVICE_INTERFACE_LAYER")]
        public static extern void stopAllTraining();

        public void stopAllTrainingDevices()
        {
            stopAllTraining();
        }

        /// <summary>
        /// Returns null whenever any operation is registered, for example during an upload started
        /// by sendTargetToDevice, so null can mean busy rather than no target.
        /// </summary>
        public string downloadTargetFromDevice()
        {
            string target = null;
            if (this.mThreadPool.Count == 0)
            {
                System.IntPtr polledTargetJson = getTargetOnDevice(this.mComPort);
                target = Marshal.PtrToStringAnsi(polledTargetJson);
            }


            return target;
        }

        [DllImport("FN_DEVICE_INTERFACE_LAYER")]
        public static extern System.IntPtr getLiveFramesOnDevice([MarshalAs(UnmanagedType.LPStr)] string comPort);

        [DllImport("FN_DEVICE_INTERFACE_LAYER")]
        public static extern void cleanFrameData(System.IntPtr allocatedMemory);

        /// <summary>
        /// The text is copied into a managed string before cleanFrameData releases the native
        /// buffer; freeing it first would leave the pointer dangling. If the native pointer is
        /// zero, PtrToStringAnsi gives null, the StringBuilder treats that as empty, and the result
        /// is "".
        /// </summary>
        public string getLiveData()
        {
            string json;
            System.IntPtr liveData = getLiveFramesOnDevice(this.mComPort);
            json = Marshal.PtrToStringAnsi(liveData);

            StringBuilder stringBuilder = new StringBuilder(json);

            json = stringBuilder.ToString();

            cleanFrameData(liveData);

            return json;
        }

        [DllImport("FN_DEVICE_INTERFACE_LAYER")]
        public static extern void startTraining([MarshalAs(UnmanagedType.LPStr)] string comPort);

        /// <summary>
        /// Thread entry point; the object argument is the port string handed to Thread.Start.
        /// </summary>
        private void startTrainingThread(object comPort)
        {
            startTraining((string)comPort);
        }

        /// <summary>
        /// The native start call runs on a new thread so the caller does not block, and it is not
        /// registered in mThreadPool.
        /// </summary>
        public void startTraining()
        {
            Thread t = new Thread(new ParameterizedThreadStart(this.startTrainingThread));
            t.Start(this.mComPort);
        }

        [DllImport("FN_DEVICE_INTERFACE_LAYER")]
        public static extern void stopTraining([MarshalAs(UnmanagedType.LPStr)] string comPort);

        private void stopTrainingThread(object comPort)
        {
            stopTraining((string)comPort);
        }

        /// <summary>
        /// Mirrors startTraining, passing the port value at the moment Start is called.
        /// </summary>
        public void stopTraining()
        {
            Thread t = new Thread(new ParameterizedThreadStart(this.stopTrainingThread));
            t.Start(this.mComPort);
        }

        [DllImport("FN_DEVICE_INTERFACE_LAYER")]
        public static extern void uploadTargetOnDevice([MarshalAs(UnmanagedType.LPStr)] string comPort, [MarshalAs(UnmanagedType.LPStr)] string target, [MarshalAs(UnmanagedType.LPStr)] string type);

        /// <summary>
        /// Returns false without queuing anything when any entry is registered. A true result means
        /// the upload thread started, not that the upload succeeded.
        /// </summary>
        public bool sendTargetToDevice(string target, string targetType)
        {
            bool success = false;
            lock (this.mThreadPool)
            {
                if (this.mThreadPool.Count == 0)
                {
                    // ParameterizedThreadStart takes a single object, so target and type travel
                    // together in one array.
                    System.Object[] values = {
                        target,
                        targetType
                    };

                    // The lambda ignores its parameter and uses the captured array, so the
                    // argument later passed to Start has no effect.
                    Thread sendTargetThread = new Thread(new ParameterizedThreadStart(unused => this.handleSendTarget(values)));
                    // The entry is added before Start, and handleSendTarget removes it when the upload
                    // ends, on a different thread.
                    this.mThreadPool.Add("SEND_TARGET", sendTargetThread);
                    sendTargetThread.Start(values);
                    success = true;
                }
            }
            return success;
        }

        /// <summary>
        /// Reads mDeviceMode when the call runs, not when the thread was created.
        /// </summary>
        private void handleChangeModeThreadFunction()
        {
            changeDeviceMode(mComPort, mDeviceMode);
        }

        /// <summary>
        /// Blocks on the native upload, then removes the key under the lock so new sends and
        /// downloads are accepted. If the native call throws, the removal is skipped.
        /// </summary>
        private void handleSendTarget(System.Object[] values)
        {
            string target = (string)values[0];
            string targetType = (string)values[1];

            uploadTargetOnDevice(this.mComPort, target, targetType);

            lock (this.mThreadPool)
            {
                this.mThreadPool.Remove("SEND_TARGET");
            }
        }

        //set up handle for callback functions
        [DllImport("FN_DEVICE_INTERFACE_LAYER")]
        public static extern void setupConnectionErrorHandler([MarshalAs(UnmanagedType.LPStr)] string comPort, CallbackEventHandler function);

        [DllImport("FN_DEVICE_INTERFACE_LAYER")]
        public static extern int connectionError([MarshalAs(UnmanagedType.LPStr)] string comPort);
    }

    /// <summary>
    /// ShotNumber, both target numbers and FunctionMode default to -1; every other field defaults
    /// to zero.
    /// </summary>
    [System.Serializable]
    public class TrainingFrame
    {
        // the frames will behave differently depending on the devices in train mode
        public int ShotNumber = -1;
        // what shot number we have
        public int SilhouetteTargetNumber = -1;
        // the silhouettes target number
        public int RingTargetNumber = -1;
        //the ring targets number
        public double aimingTime;
        public int FunctionMode = -1;
        //the function mode must be in training for the frames to have any data
        public double PositionX;
        // X axis for tracking point
        public double PositionY;
        // Y axis for tracking point
        public int Tilt;
        // this is the gun Tilt as radants
        public int Rotation;
        // the gun rotation
        public double Distance;
        //distance between lens and reciver
        public int RotationInDegrees;
        // the rotation amplitude in degrees
        public int TiltInDegrees;
        // The tilt amplitude in degrees
        public int Time; // Time stamp for this frame in AA
                         //other stuff we would get from the devce 
        public int FSI;
        public int ResultX;
        public int ResultY;
        public int LowSignal;
        public int HighSignal;
        public int MeasureError;
        public int AngleError;
        public int FSIError;
    }
}
