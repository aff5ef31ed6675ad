/*
 * Target whose constructor sets Type so scoring takes the silhouette path.
 */
using UnityEngine;

namespace Assets.Source.GameObjects
{
    public class SilhoueteTarget : Target
    {

        public SilhoueteTarget() : base()
        {
            Type = TargetTypes.SILHOUETTE_TARGET;
        }

    }
}
