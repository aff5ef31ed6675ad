namespace DORDANOR.Utilities.Headers
{
    /// <summary>
    /// Values of the sensor's training frames.
    /// </summary>
    public static class DeviceData
    {
        /// <summary>
        /// TrainingFrame.FunctionMode; 2 is field mode, as ShotFile reads it too.
        /// </summary>
        public enum FunctionMode
        {
            F_FIELD_MODE = 2
        }
    }
}
