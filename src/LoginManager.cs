/*
 * Checks a typed code against a list loaded from a JSON resource. A listed code is used both as
 * the Photon nickname and as the PlayFab custom ID. The Photon connect and the PlayFab login start
 * together and finish independently, and the lobby panel appears only once Photon reaches the
 * master server. The warning text reports an empty box, an unlisted code or a later room join
 * failure.
 */
using UnityEngine;
using TMPro;
using Photon.Pun;
using PlayFab;

public class LoginManager : MonoBehaviourPunCallbacks
{
    [SerializeField] private TMP_InputField inputField;
    [SerializeField] private TextMeshProUGUI warningText;
    [SerializeField] private PanelManager panelManager;

    /// <summary>
    /// Filled once in Start; stays null when the JSON resource is missing.
    /// </summary>
    private string[] validLoginCodes;

    private void Start()
    {
        LoadLoginCodes();
    }

    private void LoadLoginCodes()
    {
        TextAsset jsonFile = Resources.Load<TextAsset>("json/studentIDs");
        if (jsonFile != null)
        {
            LoginCodeList loginCodeList = JsonUtility.FromJson<LoginCodeList>(jsonFile.text);
            validLoginCodes = loginCodeList.validIDs;

            Debug.Log("Loaded Login Codes: " + (validLoginCodes != null ? validLoginCodes.Length : 0));
        }
        else
        {
            Debug.LogError("Failed to load the login codes file.");
        }
    }

    public void OnLoginButtonClicked()
    {
        string enteredCode = inputField.text;

        // The empty check runs before the list lookup, so an empty box gets its own message.
        if (string.IsNullOrEmpty(enteredCode))
        {
            ShowWarning("Input box is empty");
            return;
        }

        if (!IsValidCode(enteredCode))
        {
            ShowWarning("Invalid Code");
            return;
        }

        ConnectToPhoton(enteredCode);
    }

    /// <summary>
    /// Linear, exact and case-sensitive comparison, so "abc" does not match "ABC".
    /// </summary>
    private bool IsValidCode(string code)
    {
        foreach (string validCode in validLoginCodes)
        {
            if (validCode == code)
            {
                return true;
            }
        }
        return false;
    }

    private void ShowWarning(string message)
    {
        warningText.text = message;
    }

    private void ConnectToPhoton(string playerName)
    {
        // Setting the nickname here lets later room code read it back through
        // PhotonNetwork.NickName.
        PhotonNetwork.NickName = playerName;  
        PhotonNetwork.ConnectUsingSettings(); 

        // Looked up at call time, so the PlayFab login happens only if a PlayfabManager exists in
        // the loaded scene; the Photon connection proceeds either way.
        PlayfabManager playfabManager = FindObjectOfType<PlayfabManager>();

        if (playfabManager != null)
        {
            playfabManager.LoginPlayer(playerName);        
        }
        else
        {
            Debug.LogError("PlayfabManager not found in the scene.");
        }
    }

    public override void OnConnectedToMaster()
    {
        Debug.Log("Successfully connected to Photon Master Server");
        // Joining the lobby is asynchronous; the panel switch does not wait for it.
        PhotonNetwork.JoinLobby();  
        panelManager.ActivateLobbyPanel();  
    }
    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        Debug.LogError("Failed to join room: " + message);
        ShowWarning("Room join failed: " + message);
    }

    [System.Serializable]
    private class LoginCodeList
    {
        public string[] validIDs;
    }
}
