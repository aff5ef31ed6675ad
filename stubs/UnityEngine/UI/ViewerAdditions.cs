// Stands in for Graphic.SetVerticesDirty, which the shot traces call: nothing is drawn, so no mesh is built.
namespace UnityEngine.UI
{
	public abstract partial class Graphic
	{
		/// <summary>Meshes are not built, as nothing is drawn.</summary>
		public virtual void SetVerticesDirty()
		{
		}
	}
}
