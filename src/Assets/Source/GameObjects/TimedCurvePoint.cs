namespace Assets.Source.GameObjects
{
    /// <summary>
    /// A live sample with the time, in seconds, at which it arrived; it keeps the sample itself, not
    /// a copy.
    /// </summary>
    public class TimedCurvePoint
    {
        private CurvePoint crvPoint;
        private float timeStamp;

        public TimedCurvePoint(CurvePoint p, float timeStamp)
        {
            this.crvPoint = p;
            this.timeStamp = timeStamp;
        }

        public CurvePoint CRVPoint { get { return crvPoint; } }

        public float TimeStamp { get { return timeStamp; } }
    }
}
