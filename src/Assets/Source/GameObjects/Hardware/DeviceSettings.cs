using System;

namespace Assets.Source.GameObjects.Hardware
{
    /// <summary>
    /// Device settings as read from the device; the strings start empty until the device fills
    /// them.
    /// </summary>
    [System.Serializable]
    public class DeviceSettings
    {
        //these settings will be pulled from the device
        public string SerialNumber = "";
        //This is the devices serial number
        public string DeviceID = "";
        //This is the sights object ID that is set to the device, it will be blank until set by TRS
        public string Program = "";
        // the current program firmware
        public string Date = "";
        //the current date on the device
        public string Time = "";
        public bool AngleCheck;
        // the device angle check
        public bool ArrowButtonsEnabled;
        public bool BackgroundReflectionCheck;
        // device background reflection
        public bool CountRingScore;
        // if we want to score target from beams
        public bool EvaluateSilhouette;
        // if we should evaluate silhouette
        public bool GraphicDisplay;
        // if the LED display should show its numbers or just show the dot
        public bool HitSoundBuzzer;
        // if it hits to play sound or not
        public bool LocalSumming;
        public string Mounting;
        // mounting vertical or horizontal
        public bool RangeEvaluation;
        public bool RegisterAllTriggers;
        // if we should register all the triggers pressed
        public bool SleepWakeUp;
        // if we should wake or sleep the device
        public bool StoreTracking;
        // keep tracking points
        public bool SupplyPowerMonitoring;
        // if we should supply power to monitor
        public bool TargetReceiverHitIndicationBeam;
        // show a beam if we hit our receiver
        public bool TXPowerReduction;
        // how much power is on the lens transmitter
        public bool UseZeroing;
        // should we use zeroeing or not
        public bool LockArrows;
        //if arrow buttons are enabled via Q2(Hardware)
    }
}
