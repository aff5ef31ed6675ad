/*
 * A Target whose constructor runs the base constructor, then sets Type to RING_TARGET.
 */
using Assets.DataType;
using Assets.Source.Managers.DeviceManager;
using DORDANOR.Utilities.Singletons;
using UnityEngine;
using Assets.Source.Managers;

namespace Assets.Source.GameObjects
{
    public class RingTarget : Target
    {
        public RingTarget() : base()
        {
            Type = TargetTypes.RING_TARGET;
        }
    }
}
