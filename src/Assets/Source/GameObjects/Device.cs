/*
 * Models one connected device: its native interface, settings, session, current target, all
 * received targets and training frames. getDeviceInfo and downloadTargetFromDevice start
 * coroutines on the shared CoroutineManager that poll the interface once per frame until it
 * returns JSON, then replace the settings or target. handleDownloadTrainingFrames takes a full
 * download payload and rebuilds the frame list, appends targets (decoding silhouette grids by
 * hand), replaces the settings and clears the Downloading flag. Start and Pause only reach the
 * interface when a connection is set and DeviceManager knows this port and doesn't report it
 * disconnected. ConnectionStatus raises OnConnectionStatusChanged only through its setter and only
 * on a real change.
 */
using System;
using UnityEngine;
using DORDANOR.Utilities.Headers;
using System.Collections.Generic;
using System.Linq;
using DORDANOR.Utilities.Coroutines;
using System.Collections;
using DORDANOR.Utilities.Singletons;
using Assets.Source.Managers;
using Assets.Source.Managers.DeviceManager;
using Assets.DataType;
using ArrayList = System.Collections.ArrayList;
using Assets.Source.GameObjects.Hardware;

namespace Assets.Source.GameObjects
{
    public class Device
    {
        /// <summary>
        /// Every call to the device hardware goes through this object.
        /// </summary>
        private DeviceInterop mInterface = new DeviceInterop();

        private DeviceSettings mInfo = new DeviceSettings();
        private Session mDeviceSession = new Session();

        /// <summary>
        /// Stays null until assigned; getDeviceInfo and downloadTargetFromDevice do nothing while
        /// it is null, and Start/Pause use it as the key into DeviceManager.Devices.
        /// </summary>
        private string mComPort = null;
        /// <summary>
        /// Cleared at the very end of handleDownloadTrainingFrames, once frames, targets and
        /// settings are stored.
        /// </summary>
        private bool mDownloading = false;
        private bool mClearAfterDownload = false;
        private bool mSendingTarget = false;
        private bool mSendingDeviceInfo = false;
        private bool mSendingSessionInfo = false;
        private bool mDeviceFailed = false;
        private bool mReadyForSession = false;
        private bool isOnTarget = false;
        private int rotDeg;
        private int tiltDeg;

        #region Properties


        public bool DeviceFailed
        {
            get
            {
                return mDeviceFailed;
            }
            set
            {
                mDeviceFailed = value;
            }
        }

        public bool ReadyForSession
        {
            get
            {
                return mReadyForSession;
            }
            set
            {
                mReadyForSession = value;
            }
        }

        public bool IsOnTarget { get => isOnTarget; set => isOnTarget = value; }
        public int RotDeg { get => rotDeg; set => rotDeg = value; }
        public int TiltDeg { get => tiltDeg; set => tiltDeg = value; }

        /// <summary>
        /// True while any one of the three sending flags is set.
        /// </summary>
        public bool IsSendingInfo
        {
            get { return (mSendingTarget || mSendingSessionInfo || mSendingDeviceInfo); }
        }

        public string ComPort
        {
            get
            {
                return mComPort;
            }
            set
            {
                mComPort = value;
            }
        }

        public bool Downloading
        {
            get
            {
                return mDownloading;
            }
            set
            {
                mDownloading = value;
            }
        }

        public bool ClearAfterDownload
        {
            get
            {
                return mClearAfterDownload;
            }
            set
            {
                mClearAfterDownload = value;
            }
        }

        public DeviceSettings DeviceInfo
        {
            get { return mInfo; }
            set { mInfo = value; }
        }

        public Session DeviceSession
        {
            get { return mDeviceSession; }
            set { mDeviceSession = value; }
        }

        public ArrayList TrainingFrames
        {
            get { return mTrainingFrames; }
        }

        public Target Target
        {
            get { return mTarget; }
            set { mTarget = value; }
        }

        private Target mTarget = new Target();
        /// <summary>
        /// Grows with each download because handleDownloadTrainingFrames appends without clearing;
        /// only StopCommunication empties it.
        /// </summary>
        private ArrayList mAllTargets = new ArrayList();

        public ArrayList AllTargets
        {
            get { return mAllTargets; }
        }

        /// <summary>
        /// Rebuilt from scratch on each handleDownloadTrainingFrames call, whereas addTrainingFrame
        /// appends to it.
        /// </summary>
        private ArrayList mTrainingFrames = new ArrayList();
        /// <summary>
        /// setJSONTrainingFrames appends nodes under its "TrainingFrames" key.
        /// </summary>
        private ZALDATODataTypeJSON mJSONTrainingFrames = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_ARRAY);

        /// <summary>
        /// UsbCDC has the same value as USB, so the two cannot be told apart by comparison.
        /// </summary>
        public enum Connection { USB, Bluetooth, NoConnection, UsbCDC = USB };
        private Connection connectionStatus = Connection.NoConnection;

        public event System.Action<Device, Connection> OnConnectionStatusChanged;

        public Connection ConnectionStatus
        {
            get
            {
                return connectionStatus;
            }
            // Firing only when the value differs avoids repeated notifications for the same state;
            // disconnectDevice writes the field directly and so raises no event.
            set
            {
                if(value != connectionStatus)
                {
                    connectionStatus = value;

                    if(OnConnectionStatusChanged != null)
                    {
                        OnConnectionStatusChanged(this, connectionStatus);
                    }
                }
            }
        }

        public DeviceInterop DeviceInterface
        {
            get { return mInterface; }
        }

        #endregion

        /// <summary>
        /// Returns at once; DeviceInfo is replaced later, when the coroutine receives a non-null
        /// reply.
        /// </summary>
        public void getDeviceInfo()
        {
            if (mComPort != null)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(GetDeviceSettingsCoroutine());
            }
        }

        public void downloadTargetFromDevice()
        {
            if (mComPort != null)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(DownloadTargetCoroutine());
            }
        }

        public void addTrainingFrame(TrainingFrame tf)
        {
            mTrainingFrames.Add(tf);
        }

        public void setJSONTrainingFrames(ZALDATODataTypeJSON data)
        {
            mJSONTrainingFrames.mJSONNode["TrainingFrames"].Add(data.mJSONNode);
            Debug.Log("setJSONTraining Frames: " + mJSONTrainingFrames.mJSONNode["TrainingFrames"].Count);
        }

        /// <summary>
        /// Returns a new list, and Cast throws if any stored element is not a TrainingFrame.
        /// </summary>
        public List<TrainingFrame> getLiveTrainingDataTF()
        {
            return mTrainingFrames.Cast<TrainingFrame>().ToList();
        }

        public string getLiveTrainingData()
        {
            return mInterface.getLiveData();
        }

        /// <summary>
        /// Does nothing with no connection, and also skips the interface when DeviceManager doesn't
        /// hold this ComPort or CheckDisconnect reports it gone.
        /// </summary>
        public void StartCommunication()
        {
            if(connectionStatus == Connection.NoConnection)
            {
                return;
            }

            if(MonoBehaviourSingleton<DeviceManager>.Instance.Devices.ContainsKey(ComPort) && !MonoBehaviourSingleton<DeviceManager>.Instance.CheckDisconnect(ComPort))
            {
                mInterface.startTraining();          
            }
        }

        public void PauseCommunication()
        {
            // Reset before the connection check so the flag clears even with no connection.
            isOnTarget = false;

            if(connectionStatus == Connection.NoConnection)
            {
                return;
            }

            if(MonoBehaviourSingleton<DeviceManager>.Instance.Devices.ContainsKey(ComPort) && !MonoBehaviourSingleton<DeviceManager>.Instance.CheckDisconnect(ComPort))
            {
                mInterface.stopTraining();
            }
        }

        /// <summary>
        /// Unlike Pause, skips the DeviceManager checks, and it resets the current target and
        /// empties AllTargets, so the next download starts indexing targets from 0.
        /// </summary>
        public void StopCommunication()
        {
            if (connectionStatus == Connection.NoConnection)
            {
                return;
            }

            mInterface.stopTraining();
            mTarget = new Target();
            mAllTargets.Clear();
        }

        public void disconnectDevice()
        {
            connectionStatus = Connection.NoConnection;
            mInterface.disconnectDeviceNative();            
        }

        private void OnDestroy()
        {
            disconnectDevice();
        }

        /// <summary>
        /// The first native call runs as soon as the coroutine starts; after that it retries once
        /// per frame until the result is non-null, then replaces mInfo with a new deserialized
        /// object.
        /// </summary>
        private IEnumerator GetDeviceSettingsCoroutine()
        {
            var nativeReturn = mInterface.getDeviceInfoNative();

            while (nativeReturn == null)
            {
                nativeReturn = mInterface.getDeviceInfoNative();
                yield return new WaitForEndOfFrame();
            }

            mInfo = JsonUtility.FromJson<DeviceSettings>(nativeReturn);
            yield return null;
        }

        /// <summary>
        /// Same polling pattern as the settings coroutine, but the result replaces mTarget.
        /// </summary>
        private IEnumerator DownloadTargetCoroutine()
        {
            var nativeReturn = mInterface.downloadTargetFromDevice();

            while(nativeReturn == null)
            {
                nativeReturn = mInterface.downloadTargetFromDevice();
                yield return new WaitForEndOfFrame();
            }

            mTarget = JsonUtility.FromJson<Target>(nativeReturn);
            yield return null;
        }

        public void handleDownloadTrainingFrames(string data)
        {
            mTrainingFrames.Clear();

            Debug.Log("datacallback: " + data);

            // Strips NUL characters from the payload so the JSON parser sees only the text.
            data = data.Replace("\0", "");

            ZALDATODataTypeJSON input = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_OBJECT);
            input.Parse(data);

            ZALDATODataTypeJSON trainingFramesArray = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_ARRAY);
            trainingFramesArray.mJSONNode = input.mJSONNode["TrainingFrames"];

            for (int i = 0; i < trainingFramesArray.mJSONNode.Count; i++)
            {
                ZALDATODataTypeJSON frameJson = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_ARRAY);
                frameJson.mJSONNode = trainingFramesArray.mJSONNode[i];

                var frame = JsonUtility.FromJson<TrainingFrame>(frameJson.toString());
                // Frames with ShotNumber -1 leave the field-mode flag alone; every other frame
                // overwrites it, so the last such frame in the list decides IsInFieldMode.
                if(frame.ShotNumber != -1)
                {
                    if(frame.FunctionMode == (int)DeviceData.FunctionMode.F_FIELD_MODE)
                    {
                        mDeviceSession.IsInFieldMode = true;
                    } else
                    {
                        mDeviceSession.IsInFieldMode = false;
                    }
                }

                mTrainingFrames.Add(frame);
            }

            ZALDATODataTypeJSON targetsArray = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_ARRAY);
            targetsArray.mJSONNode = input.mJSONNode["Targets"];
            // Targets from this payload start at this index; e.g. with 2 targets already held and
            // 3 received, they occupy indices 2 to 4 and mTarget becomes index 2.
            int firstNewTarget = mAllTargets.Count;
            for (int i = 0; i < targetsArray.mJSONNode.Count; i++)
            {
                ZALDATODataTypeJSON targetJson = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_OBJECT);
                targetJson.mJSONNode = targetsArray.mJSONNode[i];

                Debug.Log(targetJson.toString());

                var target = JsonUtility.FromJson<Target>(targetJson.toString());
                // Unity's JsonUtility does not fill multidimensional arrays, so the silhouette
                // grid is read row by row from the JSON node.
                if (target.TargetType == "SILHOUETTE")
                {
                    target.Type = Target.TargetTypes.SILHOUETTE_TARGET;
                    // Fixed 64 by 64: cells the payload omits stay 0, and a row or column past 64
                    // would throw.
                    target.SilhouetteTarget = new int[64, 64];
                    ZALDATODataTypeJSON silhouetteRows = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_ARRAY);
                    silhouetteRows.mJSONNode = targetJson.mJSONNode["SilhouetteTarget"];
                    for (int y = 0; y < silhouetteRows.mJSONNode.Count; y++)
                    {
                        ZALDATODataTypeJSON rowJson = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_ARRAY);
                        rowJson.mJSONNode = silhouetteRows.mJSONNode[y];

                        for (int x = 0; x < rowJson.mJSONNode.Count; x++)
                        {
                            target.SilhouetteTarget[y, x] = rowJson.mJSONNode[x].AsInt;
                        }
                    }
                }
                mAllTargets.Add(target);
            }

            if(mAllTargets.Count > firstNewTarget)
            {
                mTarget = (Target)mAllTargets[firstNewTarget];
            }

            // Settings come from the same payload and replace mInfo.
            ZALDATODataTypeJSON deviceSettings = (ZALDATODataTypeJSON)input.getValueById("DeviceSettings", typeof(ZALDATODataTypeJSON));
            mInfo = JsonUtility.FromJson<DeviceSettings>(deviceSettings.toString());
            mDownloading = false;
        }

        /// <summary>
        /// Only logs the received text.
        /// </summary>
        private void handleIncomingSessionData(string data)
        {
            Debug.Log("Training Data: " + data);   
        }

        /// <summary>
        /// Only logs the error text.
        /// </summary>
        private void handleConnectionError(string data)
        {
            Debug.Log("Connection error: " + data);
        }




    }
}
