// Keeps the namespace UnityEngine.UI until the UI stand-in fills it (delete then).
namespace UnityEngine.UI { internal class Placeholder { } }
