// Stands in for the members of Unity's core objects that the UI scripts call and the core stand-in does not carry.
namespace UnityEngine
{
	public sealed partial class GameObject
	{
		/// <summary>A GameObject is its own gameObject.</summary>
		public GameObject gameObject => this;
	}
}
