// Stand-in for I2 Localization's RegisterGlobalParameters: a component that supplies parameter values.
using UnityEngine;

namespace I2.Loc
{
    public abstract class RegisterGlobalParameters : MonoBehaviour, ILocalizationParamsManager
    {
        public abstract string GetParameterValue(string ParamName);
    }
}
