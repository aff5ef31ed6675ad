// The main scene, which the repository does not hold: its root objects and the components on them.
using DORDANOR.Art.UI;
using DORDANOR.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace FNPlayer
{
    public static class MainScene
    {
        /// <summary>
        /// Creates the scene's roots with SceneBuilder.CreateRoot. CoroutineManager is not among
        /// them: its singleton creates it when first asked for.
        /// </summary>
        public static void Load()
        {
            SceneBuilder.CreateRoot("EventSystem", typeof(EventSystem));
            SceneBuilder.CreateRoot("Popups", typeof(UIPopupManager));
            SceneBuilder.CreateRoot("Notifications", typeof(UINotificationManager));
            SceneBuilder.CreateRoot("Tooltips", typeof(UITooltipManager));
        }
    }
}
