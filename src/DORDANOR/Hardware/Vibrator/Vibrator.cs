/*
 * A singleton asset that offers Vibrate overloads taking milliseconds, with or without an
 * amplitude, plus Stop; VibrationPreset reaches it through Instance.
 */
using DORDANOR.Utilities.Singletons;
using UnityEngine;

namespace DORDANOR.Hardware.Vibrator {
  [CreateAssetMenu(fileName = "Vibrator", menuName = "Hardware/Vibration/Vibrator", order = 1)]
  public class Vibrator : ScriptableObjectSingleton<Vibrator> {

    protected override void OnInitialize() {
    }

    public void Vibrate(long milliseconds) {
    }

    public void Vibrate(long milliseconds, int amplitude) {
    }

    public void Stop() {
    }
  }
}
