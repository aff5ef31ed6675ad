namespace UnityEngine { public class Placeholder { } }
namespace UnityEngine.UI { public class Placeholder { } }
