/*
 * Gathers named string keys in groups: general user settings, shot data, target data, session,
 * device state, device save info and device properties. Each value spells the field name in
 * PascalCase, such as SHOT_ID holding "ShotId". The fields are public static but not readonly or
 * const, so any code in the assembly can reassign one and every later reader sees the new key. The
 * class is internal, with no instance members.
 */
using DORDANOR.Utilities;
using DORDANOR.Utilities.Singletons;
using UnityEngine;

namespace Assets.Source.GameObjects
{
    /// <summary>
    /// Access is limited to this assembly because no access modifier is given.
    /// </summary>
    class GlobalValues
    {
        // General settings
        public static string SHOOTER_NAME = "ShooterName";
        /// <summary>
        /// Keys are compared as exact text, so these values must keep their casing.
        /// </summary>
        public static string TEAM_NAME = "TeamName";
        public static string SERIAL_NUMBER = "SerialNumber";

        public static string SHOT_FILE_NAME = "ShotFileName";

        /// <summary>
        /// FIRST_TIME_USER below breaks the naming pattern: its value is "IsFirstTimeUser".
        /// </summary>
        public static string SHOOTER_ID = "ShooterId";
        public static string FIRST_TIME_USER = "IsFirstTimeUser";

        // Shot data:
        public static string SHOT_ID = "ShotId";
        public static string TIMESTAMP = "Timestamp";
        public static string SAMPLE_COUNT = "SampleCount";
        public static string AIMING_TIME = "AimingTime";
        public static string SHOT_NUMBER = "ShotNumber";
        public static string SERIES_NUMBER = "SeriesNumber";

        /// <summary>
        /// Target keys: id, name, type, distance, width and height.
        /// </summary>
        public static string TARGET_ID = "TargetId";
        public static string TARGET_NAME = "TargetName";
        public static string TARGET_TYPE = "TargetType";
        public static string TARGET_DISTANCE = "TargetDistance";
        public static string TARGET_WIDTH = "TargetWidth";
        public static string TARGET_HEIGHT = "TargetHeight";

        // Session
        public static string SESSION_NAME = "SessionName";
        public static string SESSION_START_DATE = "SessionStartDate";
        public static string SESSION_SAVE_DATE = "SessionSaveDate";
        public static string SESSION_RELATIVE_PATH = "SessionRelativePath";

        // Device
        public static string DEVICE_SHOOTER = "DeviceShooter";
        /// <summary>
        /// DEVICE_IS_BLUETOOTH's value spells "BlueTooth" with a capital T, unlike the "Bluetooth"
        /// in the key after it; lookups must use each exact spelling.
        /// </summary>
        public static string DEVICE_RECEIVED_SAMPLE_COUNTER = "DeviceReceivedSampleCounter";
        public static string DEVICE_FIRST_SAMPLE_TIME = "DeviceFirstSampleTime";
        public static string DEVICE_AIMING_TIME = "DeviceAimingTime";
        public static string DEVICE_COM_PORT = "DeviceComPort";
        public static string DEVICE_SERIAL_NUMBER = "DeviceSerialNumber";
        public static string DEVICE_IS_BLUETOOTH = "DeviceIsBlueTooth";
        public static string DEVICE_BLUETOOTH_CONNECTION_OK = "DeviceBluetoothConnectionOk";
        public static string DEVICE_IS_INITIALIZING = "DeviceIsInitializing";
        public static string DEVICE_INIT_FOUND = "DeviceInitFound";
        public static string DEVICE_READY = "DeviceReady";
        public static string DEVICE_TYPE = "DeviceType";

        // Device save info
        public static string DEVICE_SAVE_FILENAME = "DeviceSaveFileName";
        /// <summary>
        /// Group of device save keys: save file name, last save file name and save shot number.
        /// </summary>
        public static string DEVICE_LAST_SAVE_FILENAME = "DeviceLastSaveFileName";
        public static string DEVICE_SAVE_SHOT_NUMBER = "DeviceSaveShotNumber";

        // Device properties
        public static string DEVICE_LAST_FRAMES_UPDATED = "DeviceLastFramesUpdated";
        /// <summary>
        /// Device property keys, each value the PascalCase form of its field name.
        /// </summary>
        public static string DEVICE_FRAME_BUFFER_SIZE = "DeviceFrameBufferSize";
        public static string DEVICE_FAILURE_SAMPLES_UNTIL_RESET = "DeviceFailureSamplesUntilReset";
        public static string DEVICE_FAILURE_SAMPLES_NOW = "DeviceFailureSamplesNow";
        public static string DEVICE_IGNORE_SAMPLES_AFTER_TRIGGER = "DeviceIgnoreSamplesAfterTrigger";
        public static string DEVICE_IGNORE_SAMPLES_NOW = "DeviceIgnoreSamplesNow";
        public static string DEVICE_MEASURING_MODE = "DeviceMeasuringMode";
        public static string DEVICE_ZEROING_MODE = "DeviceZeroingMode";
        public static string DEVICE_IGNORE_NEXT_SAMPLES = "DeviceIgnoreNextSamples";
        public static string DEVICE_STORE_NEXT_SAMPLES = "DeviceStoreNextSamples";
        public static string DEVICE_PARAMETER_CHECK = "DeviceParameterCheck";

        public static string DEVICE_ID = "DeviceId";

        /// <summary>
        /// A separate id key from DEVICE_ID above, with its own distinct value.
        /// </summary>
        public static string SERIAL_HANDLER_DEVICE_ID = "SerialHandlerDeviceId";
    }
}
