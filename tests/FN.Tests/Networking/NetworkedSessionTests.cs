/*
 * A test viewer in this process watches sessions that other copies of the test assembly share, and
 * those copies run as child processes in the roles shooter or viewer. The static constructor picks
 * the network ports once, before any test or child process exists. Each Station wraps one child
 * process and collects its console lines under a lock. The tests poll those lines inside RunUntil
 * while the engine runs frames. Disposing a Station kills its process, which the tests use as a
 * peer leaving.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Assets.Source.GameObjects;
using DORDANOR.Art.UI;
using DORDANOR.FN.UI;
using UnityEngine.UI;
using Xunit;

namespace FN.Tests.Networking
{
    /// <summary>
    /// A viewer in this process, a shooter (FN.Tests.exe shooter) and at times another viewer in
    /// others, all from the player's start, on ports of their own: the first viewer hosts after its
    /// five seconds of listening, the shooter finds it by its broadcast and shares its connected session.
    /// </summary>
    public class NetworkedSessionTests : StartedPlayerTest
    {
        static NetworkedSessionTests()
        {
            // Set before any Station starts, so every child process inherits the same two ports
            // from this process's environment and all peers meet on them.
            Environment.SetEnvironmentVariable("FN_NETWORK_PORT", FreePort(SocketType.Stream, ProtocolType.Tcp));
            Environment.SetEnvironmentVariable("FN_DISCOVERY_PORT", FreePort(SocketType.Dgram, ProtocolType.Udp));
        }

        private static string FreePort(SocketType socketType, ProtocolType protocol)
        {
            using (Socket socket = new Socket(AddressFamily.InterNetwork, socketType, protocol))
            {
                // Binding to port 0 lets the operating system choose an unused loopback port;
                // reading it back from LocalEndPoint gives that number, and the socket is closed
                // when the using block ends.
                socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                return ((IPEndPoint)socket.LocalEndPoint).Port.ToString();
            }
        }

        private static TrainingSessionManager Manager => TrainingSessionManager.Instance;

        /// <summary>Watches the network from the main menu until the shooter's session holds a shot.</summary>
        private static Session WatchUntilAShotArrives()
        {
            NetworkPeer.WatchNetworkedSession();
            // Count is checked first, so Sessions[0] is never indexed while the list is empty.
            RunUntil(() => Manager.Sessions.Count > 0 && Manager.Sessions[0].Shooters[0].Shots.Count > 0, 90f);
            return Manager.Sessions[0];
        }

        [Fact]
        public void TheShootersSessionReachesTheViewerWithItsLiveShotsStaysWatchedWhenTheHostLeavesAndIsMarkedDisconnectedWhenTheShooterLeaves()
        {
            Session session;
            using (Station shooter = new Station("shooter"))
            {
                // Another viewer hosts; this one joins second, so it takes the host's place when it leaves.
                using (Station host = new Station("viewer"))
                {
                    // The shooter prints "viewers N" from its OnViewerCountChange handler; waiting
                    // for 1 makes sure the hosting viewer is connected before this viewer starts
                    // watching.
                    RunUntil(() => shooter.Said("viewers 1"), 90f);
                    session = WatchUntilAShotArrives();
                    List<Shot> shots = session.Shooters[0].Shots;
                    // A snapshot of what has already arrived, so the next wait can only pass on a
                    // shot that comes in live.
                    int received = shots.Count;

                    RunUntil(() => shots.Count > received, 30f);

                    Assert.True(session.IsNetworkConnected);
                    // Each shot held here must have been printed by the shooter as "shot <id>",
                    // and the shooter must now count this viewer as its second.
                    RunUntil(() => shots.All(shot => shooter.Said("shot " + shot.id)) && shooter.Said("viewers 2"), 5f);
                }
                // LastSaid is needed because "viewers 1" was already printed at the start, so Said
                // would pass at once; only the latest count shows that the host's leave was seen.
                RunUntil(() => Manager.Sessions.Any(held => held.IsNetworkConnected) && shooter.LastSaid("viewers ") == "viewers 1", 30f);
                // Single also asserts that the handover left exactly one session here, and that
                // session is the one checked after the shooter leaves.
                session = Manager.Sessions.Single();
            }
            // Runs after the shooter's process is killed, so the held session must turn
            // disconnected within ten seconds.
            RunUntil(() => !session.IsNetworkConnected, 10f);
        }

        [Fact]
        public void ACommentMadeOnTheViewerReachesTheShooter()
        {
            using (Station shooter = new Station("shooter"))
            {
                Session session = WatchUntilAShotArrives();
                // Single requires exactly one open session viewer; without includeInactive, only
                // active viewers count.
                SessionViewerUI viewer = UI.GetComponentsInChildren<SessionViewerUI>().Single();
                Widget<Toggle>(viewer, "activeShotToggle").isOn = true;
                Widget<Toggle>(viewer.GetComponentInChildren<ActiveShotDataPanelUI>(), "commentsToggle").isOn = true;
                ShotCommentsUI comments = Widget<ShotCommentsUI>(viewer, "shotComments");
                RunUntil(() => comments.isActiveAndEnabled, 5f);

                Widget<Button>(comments, "newCommentButton").onClick.Invoke();
                PopupNewShotFeedback popup = OpenPopup<PopupNewShotFeedback>();
                popup.author = "Coach";
                Widget<InputField>(popup, "additionalFeedbackInput").text = "Breathe out";
                popup.window.rightButton.onClick.Invoke();

                // Single finds the one shot that now has comments and throws if the new comment is
                // missing or landed on several shots.
                Shot shot = session.Shooters[0].Shots.Single(held => held.Comments.Any());
                RunUntil(() => shooter.Said("comment " + shot.id + " Breathe out"), 20f);
            }
        }

        /// <summary>The other station: its output lines are kept; disposing it ends the process, as a quitting station ends.</summary>
        private sealed class Station : IDisposable
        {
            private readonly Process process = new Process();
            private readonly List<string> lines = new List<string>();

            public Station(string role)
            {
                // Starts the test assembly itself with the role as its argument, so
                // NetworkPeer.Main runs; the path is quoted so that spaces in it survive argument
                // parsing.
                process.StartInfo = new ProcessStartInfo("mono", "\"" + typeof(NetworkPeer).Assembly.Location + "\" " + role)
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                };
                // The handler runs off the test thread, hence the lock; at end of stream Data
                // arrives as null, which LastSaid skips.
                process.OutputDataReceived += (sender, line) => { lock (lines) lines.Add(line.Data); };
                process.Start();
                process.BeginOutputReadLine();
            }

            public bool Said(string line)
            {
                lock (lines) return lines.Contains(line);
            }

            public string LastSaid(string start)
            {
                lock (lines) return lines.LastOrDefault(line => line != null && line.StartsWith(start));
            }

            public void Dispose()
            {
                // Kill is called only while the process still runs, and WaitForExit makes sure it
                // is gone before the next test starts its own stations.
                if (!process.HasExited)
                    process.Kill();
                process.WaitForExit();
                process.Dispose();
            }
        }
    }
}
