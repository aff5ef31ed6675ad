// Stand-in for I2 Localization's LocalizeTargetDesc and LocalizeTargetDesc_Type: a registered kind of localize target.
using UnityEngine;

namespace I2.Loc
{
    public abstract class LocalizeTargetDesc
    {
        public string Name;
        public int Priority;

        /// <summary>
        /// A target bound to the component's widget, or null when the component has none.
        /// </summary>
        internal abstract LocalizeTarget CreateTarget(Localize cmp);
    }

    /// <summary>
    /// Handles components that sit beside a T, through a new G.
    /// </summary>
    public class LocalizeTargetDesc_Type<T, G> : LocalizeTargetDesc where T : Component where G : LocalizeTarget<T>, new()
    {
        internal override LocalizeTarget CreateTarget(Localize cmp)
        {
            T widget = cmp.GetComponent<T>();
            return widget == null ? null : new G { mTarget = widget };
        }
    }
}
