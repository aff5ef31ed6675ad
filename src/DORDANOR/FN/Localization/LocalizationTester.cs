/*
 * Debug helper that switches the I2 Localization language when a key is released: F1 for English,
 * F2 for Spanish, F3 for French. The else-if chain applies at most one change per frame, and F1
 * wins if several keys are released together.
 */
using I2.Loc;
using UnityEngine;

namespace DORDANOR.FN.Localization
{
    public class LocalizationTester : MonoBehaviour
    {
        private void Update()
        {
            if (Input.GetKeyUp(KeyCode.F1))
            {
                LocalizationManager.CurrentLanguage = "English";
                Debug.Log("Localization Tester : Language Changed To English.");
            }
            else if (Input.GetKeyUp(KeyCode.F2))
            {
                LocalizationManager.CurrentLanguage = "Spanish";
                Debug.Log("Localization Tester : Language Changed To Spanish.");
            }
            else if (Input.GetKeyUp(KeyCode.F3))
            {
                LocalizationManager.CurrentLanguage = "French";
                Debug.Log("Localization Tester : Language Changed To French.");
            }
        }
    }
}
