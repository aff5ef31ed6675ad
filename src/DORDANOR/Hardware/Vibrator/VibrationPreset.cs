/*
 * Stores a vibration duration and amplitude as an editor-created asset, and Vibrate passes both to
 * the shared Vibrator obtained through its Instance property.
 */
using UnityEngine;
using DORDANOR.Utilities.Singletons;

namespace DORDANOR.Hardware.Vibrator {
  [System.Serializable]
  [CreateAssetMenu(fileName = "Vibrator", menuName = "Hardware/Vibration/Vibration Preset", order = 2)]
  public class VibrationPreset : ScriptableObject {
    [SerializeField]
    private long duration = 100L;

    /// <summary>
    /// Limits the amplitude to 1–255 in the Inspector only; code that sets the field directly is
    /// not held to that range.
    /// </summary>
    [Range(1, 255)]
    [SerializeField]
    private int amplitude;

    public void Vibrate() {
      Vibrator vibrator = Vibrator.Instance;
      vibrator.Vibrate(duration, amplitude);
    }
  }
}
