/*
 * Declares an empty manager class with a constructor that does nothing and holds no state.
 */
using UnityEngine;

namespace Assets.Source.Managers.Target
{
    class TargetManager
    {
        public TargetManager()
        {

        }
    }
}
