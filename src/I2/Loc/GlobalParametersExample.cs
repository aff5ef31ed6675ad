/*
 * Supplies fixed values for the global parameters WINNER and NUM PLAYERS, and returns null for any
 * other parameter name.
 */
using UnityEngine;

namespace I2.Loc
{
    public class GlobalParametersExample : RegisterGlobalParameters
    {
        public override string GetParameterValue(string ParamName)
        {
            if (ParamName == "WINNER") return "Alex";
            if (ParamName == "NUM PLAYERS") return 5.ToString();
            return null;
        }
    }
}
