/*
 * Runs as the single network manager: it registers itself as both NetworkManager.singleton and
 * Instance, creates the server, shooter-client and viewer-client objects from inspector prefabs,
 * and tears them down again. Most UNET server and client callbacks log, run the base behavior,
 * then re-raise a matching C# event, which is how FNServer and other listeners learn of starts,
 * stops and connections. Listeners reach these events through Instance, so this Awake has to run
 * before any of them read it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using DORDANOR.Networking.Core;

namespace DORDANOR.Networking.Core
{
    public class FNNetworkManager : NetworkManager
    {
        /// <summary>
        /// Set in Awake; it stays null until then, so anything reading it earlier gets null.
        /// </summary>
        private static FNNetworkManager instance;
        public static FNNetworkManager Instance { get { return instance; } }

        #region Events
        #region SERVER
        /// <summary>
        /// Each event below is raised from the matching override after its base call; a null check
        /// skips raising when nothing is subscribed.
        /// </summary>
        public event Action HandleStartServer;
        public event Action HandleStopServer;
        public event Action<NetworkConnection> HandleServerConnect;
        public event Action<NetworkConnection> HandleServerDisconnect;
        public event Action<NetworkConnection, int> HandleServerError;
        public event Action<NetworkConnection> HandleServerReady;
        #endregion
        #region CLIENT
        public event Action<NetworkClient> HandleStartClient;
        public event Action HandleStopClient;
        public event Action<NetworkConnection> HandleClientConnect;
        public event Action<NetworkConnection> HandleClientDisconnect;
        public event Action<NetworkConnection, int> HandleClientError;
        public event Action<NetworkConnection> HandleClientNotReady;
        #endregion
        #endregion

        #region Client/Server GameObjects
        /// <summary>
        /// Prefabs assigned in the inspector; the lowercase fields further down hold the live
        /// copies made from them.
        /// </summary>
        [SerializeField]
        private GameObject VIEWER_CLIENT;
        [SerializeField]
        private GameObject SHOOTER_CLIENT;
        [SerializeField]
        private GameObject SERVER;
        #endregion



        #region Custom Events
        /// <summary>
        /// Raised only through ViewerChange; this class keeps no viewer count of its own.
        /// </summary>
        public event Action<int> OnViewerCountChange;
        #endregion

        /// <summary>
        /// Live instances; Unity's overloaded null comparison treats a destroyed object as null, so
        /// the Start and Create methods can make a new copy once one has been destroyed.
        /// </summary>
        private GameObject server;
        private GameObject viewerClient;
        private GameObject shooterClient;

        private void Awake()
        {
            // Applies the inspector log level before any of the LogFilter checks below read it.
            LogFilter.currentLogLevel = (int)logLevel;

            if (dontDestroyOnLoad)
            {
                // With dontDestroyOnLoad, a later duplicate destroys itself and leaves the first
                // manager in place, so Instance never switches to an object about to be destroyed.
                if (instance != null)
                {
                    if (LogFilter.logWarn) { Debug.LogWarning("Multiple NetworkManagers detected in the scene. Only one NetworkManager can exist at a time. The duplicate NetworkManager will not be used."); }
                    Destroy(gameObject);
                    return;
                }
                if (LogFilter.logDebug) { Debug.Log("NetworkManager created singleton (DontDestroyOnLoad)"); }
                NetworkManager.singleton = this;
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                // Without dontDestroyOnLoad the most recently awakened manager takes over both
                // references.
                if (LogFilter.logDebug) { Debug.Log("NetworkManager created singleton (ForScene)"); }
                instance = this;
                NetworkManager.singleton = this;
            }
        }

        void Update()
        {

        }

        /// <summary>
        /// Makes at most one shooter client object; repeated calls while one exists do nothing.
        /// </summary>
        public void StartShooterClient()
        {
            if (shooterClient == null)
            {
                shooterClient = Instantiate(SHOOTER_CLIENT);
            }
        }

        public void StartViewerClient()
        {
            if (viewerClient == null)
            {
                viewerClient = Instantiate(VIEWER_CLIENT);
            }
        }

        public void CreateServer()
        {
            if (server == null)
            {
                // Parents the server under this manager so it shares the manager's lifetime,
                // including surviving scene loads when dontDestroyOnLoad is set; the client
                // objects are created at the root instead.
                server = Instantiate(SERVER, gameObject.transform);
            }
        }

        /// <summary>
        /// Stops each running role before destroying its object, and clears the reference so a
        /// later Start or Create call builds a fresh one; roles not running are skipped.
        /// </summary>
        public void ShutdownAll()
        {
            if (shooterClient)
            {
                StopClient();
                Destroy(shooterClient);
                shooterClient = null;
            }

            if (viewerClient)
            {
                StopClient();
                Destroy(viewerClient);
                viewerClient = null;
            }

            if (server)
            {
                StopServer();
                Destroy(server);
                server = null;
            }
        }

        #region ADD, OnStartServer, OnStopServer, REMOVE
        //SERVER SIDE
        public override void OnStartServer()
        {
            Debug.Log("On Start Server");
            base.OnStartServer();

            if (HandleStartServer != null)
            {
                HandleStartServer();
            }
        }

        /// <summary>
        /// Raises HandleStopServer before destroying the server object, so listeners on it can
        /// still clear their state first.
        /// </summary>
        public override void OnStopServer()
        {
            Debug.Log("On Stop Server");
            base.OnStopServer();

            if (HandleStopServer != null)
            {
                HandleStopServer();
            }

            if (server)
            {
                Destroy(server);
                server = null;
            }
        }

        public override void OnServerConnect(NetworkConnection conn)
        {
            Debug.Log("On Server Connect");
            base.OnServerConnect(conn);

            if (HandleServerConnect != null)
            {
                HandleServerConnect(conn);
            }
        }

        /// <summary>
        /// Unlike the other overrides this one does not call the base method; it only logs and
        /// raises the event.
        /// </summary>
        public override void OnServerDisconnect(NetworkConnection conn)
        {
            Debug.Log("On Server Disconect");

            if (HandleServerDisconnect != null)
            {
                HandleServerDisconnect(conn);
            }
        }

        public override void OnServerError(NetworkConnection conn, int errorCode)
        {
            Debug.Log("On Server Error");
            base.OnServerError(conn, errorCode);

            if (HandleServerError != null)
            {
                HandleServerError(conn, errorCode);
            }
        }

        public override void OnServerReady(NetworkConnection conn)
        {
            Debug.Log("On Server Ready");
            base.OnServerReady(conn);

            if (HandleServerReady != null)
            {
                HandleServerReady(conn);
            }
        }
        #endregion




        #region ADD, OnStartClient, OnStopClient, REMOVE
        //CLIENT SIDE
        public override void OnStartClient(NetworkClient client)
        {
            Debug.Log("On Start Client");
            base.OnStartClient(client);

            if (HandleStartClient != null)
            {
                HandleStartClient(client);
            }
        }

        public override void OnStopClient()
        {
            Debug.Log("On Stop Client");
            base.OnStopClient();

            if (HandleStopClient != null)
            {
                HandleStopClient();
            }
        }

        public override void OnClientConnect(NetworkConnection conn)
        {
            Debug.Log("On Client Connect");
            base.OnClientConnect(conn);

            if (HandleClientConnect != null)
            {
                HandleClientConnect(conn);
            }
        }

        /// <summary>
        /// Listeners hear of the disconnect before StopClient shuts the client down; there is no
        /// base call or log here.
        /// </summary>
        public override void OnClientDisconnect(NetworkConnection conn)
        {
            if (HandleClientDisconnect != null)
            {
                HandleClientDisconnect(conn);
            }

            StopClient();
        }

        public override void OnClientError(NetworkConnection conn, int errorCode)
        {
            Debug.Log("On Client Error");
            base.OnClientError(conn, errorCode);

            if (HandleClientError != null)
            {
                HandleClientError(conn, errorCode);
            }
        }

        public override void OnClientNotReady(NetworkConnection conn)
        {
            Debug.Log("On Client Not Ready");
            base.OnClientNotReady(conn);

            if (HandleClientNotReady != null)
            {
                HandleClientNotReady(conn);
            }
        }
        #endregion



        #region Custom Functions
        /// <summary>
        /// Forwards a viewer count supplied by the caller to OnViewerCountChange listeners.
        /// </summary>
        public void ViewerChange(int count)
        {
            if (OnViewerCountChange != null)
            {
                OnViewerCountChange(count);
            }
        }
        #endregion
    }
}
