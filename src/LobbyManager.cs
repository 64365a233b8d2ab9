/*
 * Fills a dropdown with test names read from a JSON resource. A public or private button click
 * then becomes a Photon room join, where the chosen test name is the room name, so everyone
 * picking the same test meets in one room. Once Photon reports the join, the nickname, a random
 * avatar sprite and the room name go to RoomManager and the room panel is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Photon.Pun;
using Photon.Realtime;

public class LobbyManager : MonoBehaviourPunCallbacks
{
    [SerializeField] private TMP_Dropdown mcqDropdown;
    [SerializeField] private Button publicButton;
    [SerializeField] private Button privateButton;
    [SerializeField] private PanelManager panelManager;
    [SerializeField] private RoomManager roomManager;
    [SerializeField] private GameObject tabButton;

    private void Start()
    {
        publicButton.onClick.AddListener(() => OnStartButtonClicked(true));
        privateButton.onClick.AddListener(() => OnStartButtonClicked(false));

        LoadMCQList();
    }

    private void LoadMCQList()
    {
        // Expects a JSON object with a tests string array, matching MCQList, at a path relative to
        // a Resources folder.
        TextAsset mcqListJson = Resources.Load<TextAsset>("json/MCQList");

        if (mcqListJson != null)
        {
            MCQList mcqList = JsonUtility.FromJson<MCQList>(mcqListJson.text);
            // Clearing first keeps a repeated load from duplicating entries; when the file is
            // missing the dropdown keeps whatever options it already had.
            mcqDropdown.ClearOptions();
            foreach (string test in mcqList.tests)
            {
                mcqDropdown.options.Add(new TMP_Dropdown.OptionData(test));
            }
        }
        else
        {
            Debug.LogError("Failed to load MCQ list from Resources");
        }
    }

    private void OnStartButtonClicked(bool isPublic)
    {
        string selectedMCQ = mcqDropdown.options[mcqDropdown.value].text;

        // Creating a room with options
        RoomOptions roomOptions = new RoomOptions
        {
            MaxPlayers = 4,
            IsVisible = isPublic
        };

        // A room with IsVisible false is left out of lobby room lists but can still be joined by
        // its exact name; hiding the tab button affects only this client's UI.
        if (!isPublic)
        {
            tabButton.SetActive(false);
        }
        // JoinOrCreateRoom with the specified room options
        PhotonNetwork.JoinOrCreateRoom(selectedMCQ, roomOptions, TypedLobby.Default, null);
    }

    public override void OnJoinedRoom()
    {
        string playerName = PhotonNetwork.NickName;
        Sprite thumbnail = GetPlayerThumbnail();

        roomManager.InitializeRoom(playerName, thumbnail, PhotonNetwork.CurrentRoom.Name);
        panelManager.ActivateRoomPanel();
    }

    private Sprite GetPlayerThumbnail()
    {
        // Integer Random.Range excludes the upper bound, so gender comes from two values and index
        // runs 1 to 6, giving names such as "Girl 4".
        string gender = Random.Range(0, 2) == 0 ? "Boy" : "Girl";
        int index = Random.Range(1, 7); 
        return Resources.Load<Sprite>($"{gender} {index}");
    }

    /// <summary>
    /// The field name must match the JSON key for JsonUtility to fill it.
    /// </summary>
    [System.Serializable]
    private class MCQList
    {
        public string[] tests;
    }
}
