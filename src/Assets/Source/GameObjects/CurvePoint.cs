/*
 * Stores one serializable curve sample: a 2D point with failure count, timestamp and sample type,
 * plus X/Y accessors and a copy constructor.
 */
using UnityEngine;

namespace Assets.Source.GameObjects
{
    [System.Serializable]
    public class CurvePoint
    {
        public int failures;
        public float timeStamp;

        /// <summary>
        /// -1 when no sample type has been assigned.
        /// </summary>
        public int sampleType = -1;

        public Vector2 point = Vector2.zero;
        #region Properties
        public float X { get { return point.x; } }

        public float Y { get { return point.y;} }
        

        #endregion Properties

        public CurvePoint(Vector2 point)
        {
            this.point = point;
        }

        /// <summary>
        /// Copies all four fields; Vector2 is a struct, so the point is copied by value.
        /// </summary>
        public CurvePoint(CurvePoint cp)
        {
            this.point = cp.point;
            this.failures = cp.failures;
            this.timeStamp = cp.timeStamp;
            this.sampleType = cp.sampleType;
        }
    }
}
