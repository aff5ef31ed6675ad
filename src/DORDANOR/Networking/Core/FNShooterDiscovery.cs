/*
 * Finds the shooter's server on the local network through UDP discovery. Listening starts at
 * Start, but only while the device is reachable over LAN. LateUpdate watches reachability: leaving
 * LAN stops the client, and returning to LAN starts listening again. The first broadcast heard
 * points the network manager at the sender and starts the client. Listening stops when the client
 * connects. When the client stops, listening restarts one frame later.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;

namespace DORDANOR.Networking.Core {
  public class FNShooterDiscovery : NetworkDiscovery {

    FNNetworkManager networkManager;
    NetworkClient networkClient;
    /// <summary>
    /// Ensures only the first broadcast starts a client; it is cleared again when the client stops.
    /// </summary>
    bool isConnected;
    /// <summary>
    /// Last seen reachability, so LateUpdate acts only on a change into or out of LAN, not on every
    /// frame.
    /// </summary>
    NetworkReachability reachabilityState;

    void Awake() {
      networkManager = FNNetworkManager.Instance;
      AddNetworkListeners();
    }

    void Start() {
      reachabilityState = Application.internetReachability;
      TryStartAsClient();
    }

    void OnDestroy() {
      isConnected = false;
      StopAllCoroutines();
      RemoveNetworkListeners();
    }

    void LateUpdate() {
      // Saves the new state before acting, so the next frame sees no change and does not stop the
      // client again.
      if (Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork && reachabilityState == NetworkReachability.ReachableViaLocalAreaNetwork) {
        reachabilityState = Application.internetReachability;
        networkManager.StopClient();
      }
      else if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork && reachabilityState != NetworkReachability.ReachableViaLocalAreaNetwork) {
        reachabilityState = Application.internetReachability;
        TryStartAsClient();
      }
    }

    void OnStopClient() {
      if (running) {
        StopBroadcast();
      }
      isConnected = false;
      // Restarts listening one frame later instead of inside the stop callback.
      StartCoroutine(DelayStartOnStop());
    }

    void OnClientConnect(NetworkConnection conn) {
      if (running) {
        StopBroadcast();
      }
    }

    void OnClientDisconnect(NetworkConnection conn) {
    }

    public override void OnReceivedBroadcast(string fromAddress, string data) {
      if (isConnected) {
        return;
      }
      // The broadcaster's address becomes the manager's target before StartClient uses it.
      networkManager.networkAddress = fromAddress;
      networkManager.StartClient();
      isConnected = true;
    }

    bool TryStartAsClient() {
      if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork) {
        // Resets the server and tears down and reinitialises the transport before discovery is
        // initialised again, so each restart begins on a fresh transport.
        NetworkServer.Reset();
        NetworkTransport.Shutdown();
        NetworkTransport.Init();
        Initialize();
        StartAsClient();
        return true;
      }
      return false;
    }

    IEnumerator DelayStartOnStop() {
      // Waits for the end of the current frame before retrying.
      yield return new WaitForEndOfFrame();
      TryStartAsClient();
    }

    public void AddNetworkListeners() {
      networkManager.HandleStopClient += OnStopClient;
      networkManager.HandleClientConnect += OnClientConnect;
      networkManager.HandleClientDisconnect += OnClientDisconnect;
    }

    public void RemoveNetworkListeners() {
      networkManager.HandleStopClient -= OnStopClient;
      networkManager.HandleClientConnect -= OnClientConnect;
      networkManager.HandleClientDisconnect -= OnClientDisconnect;
    }
  }
}
