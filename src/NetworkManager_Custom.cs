using UnityEngine;
using UnityEngine.Networking;

public class NetworkManager_Custom : NetworkManager {

    public GameObject menuPanel;

    public void Host () {
        SetPort();
        NetworkManager.singleton.StartHost();
        print("Started Host");
    }

    public void JoinGame () {

        print("Joining Game..");
        SetIPAddress();
        SetPort();
        NetworkManager.singleton.StartClient();

        // Connect hides menuPanel, and Disconnect falls back to Host.
        foreach (NetworkClient client in NetworkClient.allClients) {
            client.RegisterHandler(MsgType.Disconnect, OnDisconnected);
            client.RegisterHandler(MsgType.Connect, OnConnected);
        }
        
    }

    private void OnDisconnected(NetworkMessage netMsg) {
        Host();
    }

    private void OnConnected(NetworkMessage netMsg) {
        menuPanel.SetActive(false);
    }

    void SetIPAddress() {
        NetworkManager.singleton.networkAddress = "127.0.0.1";
    }

    void SetPort() {
        NetworkManager.singleton.networkPort = 7777;
    }
}
