// The start: does the Unity player's part, loading the main scene and running frames until the program quits.
using UnityEngine;

namespace FNPlayer
{
    public static class Program
    {
        public static void Main()
        {
            MainScene.Load();
            EngineLoop.Start();
            EngineLoop.Run();
        }
    }
}
