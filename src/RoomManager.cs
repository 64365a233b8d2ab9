/*
 * Shows the room name, the player's name and the thumbnail that InitializeRoom is given, and
 * stores both names. When the start button is pressed on the master client, it sends StartQuiz to
 * every client through the PhotonView. StartQuiz switches to the quiz panel and starts the quiz
 * with the stored names, so InitializeRoom must run first.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Photon.Pun;

public class RoomManager : MonoBehaviourPunCallbacks
{
    [SerializeField] private TMP_Text roomNameText;
    [SerializeField] private TMP_Text playerNameText;
    [SerializeField] private Image playerThumbnail;
    [SerializeField] private Button startButton;
    [SerializeField] private PanelManager panelManager;
    [SerializeField] private MCQManager mcqManager;

    private string playerName;
    private string roomName;

    private void Start()
    {
        startButton.onClick.AddListener(OnStartButtonClicked);
    }

    public void InitializeRoom(string playerName, Sprite thumbnail, string roomName)
    {
        this.playerName = playerName;
        this.roomName = roomName;

        roomNameText.text = roomName;
        playerNameText.text = playerName;
        playerThumbnail.sprite = thumbnail;
    }

    private void OnStartButtonClicked()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            photonView.RPC("StartQuiz", RpcTarget.All);
        }
    }

    [PunRPC]
    private void StartQuiz()
    {
        panelManager.ActivateMCQPanel();
        mcqManager.StartMCQ(roomName, playerName);
    }
}
