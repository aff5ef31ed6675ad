using System;
using System.Linq;
using System.Threading;
using Assets.Source.GameObjects;
using DORDANOR.Art.UI;
using DORDANOR.FN.UI;
using DORDANOR.Networking.Core;
using DORDANOR.UI;
using UnityEngine;
using UnityEngine.UI;

namespace FN.Tests.Networking
{
    /// <summary>
    /// A station of the network tests and tries: the player's start, then the clicks that make it a
    /// viewer or a shooter. Run as a process (FN.Tests.exe viewer|shooter), it writes what reaches
    /// its sessions and viewer count as lines, and ends when its input closes.
    /// </summary>
    public static class NetworkPeer
    {
        public static void Main(string[] args)
        {
            new Thread(() => { Console.In.ReadToEnd(); Environment.Exit(0); }) { IsBackground = true }.Start();
            FNPlayer.MainScene.Load();
            EngineLoop.Start();
            Report();
            if (args[0] == "viewer")
                WatchNetworkedSession();
            else
                ShareConnectedSession();
            EngineLoop.Run();
        }

        private static UIManager UI => UIManager.Instance;
        private static MainMenuScreenUI MainMenu => UI.GetComponentInChildren<MainMenuScreenUI>(true);

        /// <summary>The main menu's "watch a networked session".</summary>
        public static void WatchNetworkedSession()
        {
            RunUntil(() => MainMenu.IsOpen, 30f);
            Widget<Button>(MainMenu, "networkedSessionButton").onClick.Invoke();
        }

        /// <summary>A connected session on the simulated sensor, visible on the network, streaming.</summary>
        public static void ShareConnectedSession()
        {
            RunUntil(() => MainMenu.IsOpen && Widget<Button>(MainMenu, "newSessionButton").interactable && UIPopupManager.Instance.activePopups.Count == 0, 60f);
            Widget<Button>(MainMenu, "newSessionButton").onClick.Invoke();
            NewSessionScreenUI newSession = UI.GetComponentInChildren<NewSessionScreenUI>(true);
            RunUntil(() => newSession.IsOpen, 10f);
            Widget<UIDropdown>(newSession, "connectionModeDropdown").SelectItemByUUID("Connected");
            Widget<Toggle>(newSession, "networkVisibilityToggle").isOn = true;
            Widget<Button>(newSession, "startTrainingButton").onClick.Invoke();
            TrainingSessionScreenUI training = UI.GetComponentInChildren<TrainingSessionScreenUI>(true);
            RunUntil(() => training.IsOpen && TrainingSessionManager.Instance.Sessions.Count > 0, 60f);
            Widget<Button>(training, "startAllCommunicationButtons").onClick.Invoke();
        }

        /// <summary>Lines telling what reaches the sessions and the viewer count.</summary>
        private static void Report()
        {
            FNNetworkManager.Instance.OnViewerCountChange += count => Console.WriteLine("viewers " + count);
            TrainingSessionManager.Instance.OnSessionAdded += session =>
            {
                Console.WriteLine("session " + session.GUID + " " + session.Name + " shots " + session.Shooters[0].Shots.Count);
                session.OnShotAdded += shot => Console.WriteLine("shot " + shot.id);
                session.OnShotCommentAdded += (shot, comment, fromNetwork) => Console.WriteLine("comment " + shot.id + " " + comment.Message);
                session.OnNetworkConnectionStatusChanged += (changed, connected) => Console.WriteLine("connected " + connected);
            };
        }

        private static void RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            if (!EngineLoop.RunUntil(condition, timeoutSeconds))
                throw new TimeoutException();
        }

        /// <summary>A widget the scene wiring named after its field.</summary>
        private static T Widget<T>(Component owner, string field) where T : Component
        {
            return owner.GetComponentsInChildren<T>(true).First(widget => widget.name == field);
        }
    }
}
