/*
 * Base component for popup contents. It holds the window reference, the window size and settings,
 * and the pool settings, and offers empty virtual hooks for initialize, open, close and reset that
 * subclasses such as UIPopupAlert override.
 */
using DORDANOR.Utilities.ObjectPooling;
using UnityEngine;

namespace DORDANOR.Art.UI
{
    [AddComponentMenu("DORDANOR/UI/Popup Content")]
    public class UIPopupContent : MonoBehaviour
    {
        [HideInInspector] public UIPopupWindow window;

        [Header("Popup Window")]
        public UIPopupWindow.Size windowSize;
        public UIPopupWindow.Settings windowSettings;

        [Header("Popup Content")]
        public ObjectPool.Settings contentPoolSettings;

        /// <summary>
        /// The popup has been initialized and instanced.
        /// </summary>
        public virtual void Initialize()
        { }

        public virtual void OnOpen()
        {
        }

        public virtual void OnClose()
        {
        }

        public virtual void OnReset()
        {

        }
    }
}
