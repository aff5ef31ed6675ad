// Stands in for the rendering members the session viewer and PrintManager call (Graphic.SetVerticesDirty): nothing is drawn.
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
