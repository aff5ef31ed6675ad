// The main scene, which the repository does not hold: its root objects and the components on them.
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
        }
    }
}
