/*
 * ScriptableObject singleton asset, created from the FN/Expert menu, that exposes a read-only
 * IsPhone flag through its shared instance.
 */
using DORDANOR.Art.UI;
using DORDANOR.UI;
using DORDANOR.Utilities.Singletons;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;

namespace DORDANOR.FN.Managers
{
    [CreateAssetMenu(fileName = "ApplicationManager", menuName = "FN/Expert/Application Manager", order = 1)]
    public class ApplicationManager : ScriptableObjectSingleton<ApplicationManager>
    {
        // ------------------------------------------------------------ //

        private bool isPhone;

        // ------------------------------------------------------------ //

        public bool IsPhone
        {
            // Only code inside this class can change isPhone; every other caller reads it through
            // this getter.
            get { return isPhone; }
        }

        // ------------------------------------------------------------ //

        protected override void OnInitialize()
        {

        }
    }
}
