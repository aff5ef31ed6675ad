/*
 * Lets a viewer either find a host on the local network or become the host itself. After a
 * LAN-only start it listens for broadcasts. If none is consumed within LISTENING_TIMEOUT seconds,
 * or the server has given it migration priority, it stops listening, and on the following frame it
 * creates a server, starts hosting and broadcasts. When the client stops, it restarts one frame
 * later as host if it holds priority, otherwise as a listener. LateUpdate also stops the server
 * and client on leaving LAN, clears priority, and restarts listening on return.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;

namespace DORDANOR.Networking.Core {
  public class FNViewerDiscovery : NetworkDiscovery {

    FNNetworkManager networkManager;
    NetworkClient networkClient;
    bool isConnected;
    /// <summary>
    /// Set when listening ended without finding a host; the next LateUpdate with discovery no
    /// longer running then tries to host.
    /// </summary>
    bool listeningFailed;
    /// <summary>
    /// Written by FNViewerClient from the server's migration message; while true, listening ends at
    /// once, and a stopped client restarts as host.
    /// </summary>
    bool assignedHostMigrationPriority;
    /// <summary>
    /// Seconds spent listening, summed from Time.deltaTime and reset whenever listening restarts or
    /// a connection changes.
    /// </summary>
    float listeningTimer;
    float LISTENING_TIMEOUT = 5f;
    NetworkReachability reachabilityState;

    public bool AssignedHostMigrationPriority {
      get { return assignedHostMigrationPriority; }
      set { assignedHostMigrationPriority = value; }
    }

    void Awake() {
      networkManager = FNNetworkManager.Instance;
      AddNetworkListeners();
    }

    void Start() {
      reachabilityState = Application.internetReachability;
      TryStartAsClient();
    }

    void LateUpdate() {
      if (Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork && reachabilityState == NetworkReachability.ReachableViaLocalAreaNetwork) {
        reachabilityState = Application.internetReachability;
        if (isServer) {
          networkManager.StopServer();
        }
        networkManager.StopClient();
        // Clears priority so that returning to LAN starts by listening rather than hosting.
        assignedHostMigrationPriority = false;
      }
      else if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork && reachabilityState != NetworkReachability.ReachableViaLocalAreaNetwork) {
        reachabilityState = Application.internetReachability;
        TryStartAsClient();
      }

      // Listen-then-host cycle for a non-server. At about 60 frames per second, roughly 300 frames
      // add up to 5 seconds; the broadcast then stops and listeningFailed is set, and on the next
      // frame running is false, so TryStartAsServer runs.
      if (!isServer) {
        if (running) {
          if (!listeningFailed) {
            listeningTimer += Time.deltaTime;
            if (listeningTimer >= LISTENING_TIMEOUT || assignedHostMigrationPriority) {
              StopBroadcast();
              listeningTimer = 0f;
              listeningFailed = true;
            }
          }
        }
        else {
          if (listeningFailed) {
            TryStartAsServer();
          }
        }
      }
    }

    void OnDestroy() {
      StopAllCoroutines();
      isConnected = false;
      RemoveNetworkListeners();
    }

    bool TryStartAsClient() {
      // Resets the timeout state so each new listen gets the full LISTENING_TIMEOUT.
      listeningFailed = false;
      listeningTimer = 0f;
      if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork) {
        NetworkServer.Reset();
        NetworkTransport.Shutdown();
        NetworkTransport.Init();
        Initialize();
        StartAsClient();
        return true;
      }
      return false;
    }

    bool TryStartAsServer() {
      if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork) {
        NetworkServer.Reset();
        NetworkTransport.Shutdown();
        NetworkTransport.Init();
        // The server is created and hosting started before discovery is initialised as a
        // broadcaster; clearing listeningFailed stops LateUpdate from calling this again.
        networkManager.CreateServer();
        networkManager.StartHost();
        listeningFailed = false;
        Initialize();
        StartAsServer();
        return true;
      }
      return false;
    }

    IEnumerator DelayStartOnStop() {
      yield return new WaitForEndOfFrame();
      // Priority decides the role after a stop: hosting if assigned, otherwise listening.
      if (assignedHostMigrationPriority) {
        TryStartAsServer();
      }
      else {
        TryStartAsClient();
      }
    }

    void OnStopClient() {
      listeningTimer = 0f;
      listeningFailed = false;
      if (running) {
        StopBroadcast();
      }
      isConnected = false;
      StartCoroutine(DelayStartOnStop());
    }

    void OnClientConnect(NetworkConnection conn) {
      listeningTimer = 0f;
      listeningFailed = false;
      isConnected = true;
      // A host's own client connecting keeps the broadcast running so other viewers can still find
      // it.
      if (isServer) {
        return;
      }
      if (running) {
        StopBroadcast();
      }
    }

    void OnClientDisconnect(NetworkConnection conn) {
      isConnected = false;
      listeningFailed = false;
      listeningTimer = 0f;
    }

    public void OnStartServer() {
    }

    /// <summary>
    /// Stops advertising once the server is gone.
    /// </summary>
    public void OnStopServer() {
      if (running) {
        StopBroadcast();
      }
    }

    public override void OnReceivedBroadcast(string fromAddress, string data) {
      Debug.Log("RECEIVED BROADCAST");

      // Only the first broadcast is consumed; later ones are ignored until a stop or disconnect
      // clears isConnected.
      if (isConnected) {
        return;
      }
      Debug.Log("CONSUMED BROADCAST");
      networkManager.networkAddress = fromAddress;
      networkManager.StartClient();
      isConnected = true;
    }

    public void AddNetworkListeners() {
      networkManager.HandleStopClient += OnStopClient;
      networkManager.HandleClientConnect += OnClientConnect;
      networkManager.HandleClientDisconnect += OnClientDisconnect;
      networkManager.HandleStartServer += OnStartServer;
      networkManager.HandleStopServer += OnStopServer;
    }

    public void RemoveNetworkListeners() {
      networkManager.HandleStopClient -= OnStopClient;
      networkManager.HandleClientConnect -= OnClientConnect;
      networkManager.HandleClientDisconnect -= OnClientDisconnect;
      networkManager.HandleStartServer -= OnStartServer;
      networkManager.HandleStopServer -= OnStopServer;
    }
  }
}
