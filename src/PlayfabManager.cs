/*
 * Logs into PlayFab with a custom ID, creating the account if needed, and after a successful login
 * sets that ID as the player's display name. Errors from either call are only logged.
 */
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;

public class PlayfabManager : MonoBehaviour
{
    private string playerName;

    private void Start()
    {
        if (string.IsNullOrEmpty(PlayFabSettings.staticSettings.TitleId))
        {
            PlayFabSettings.staticSettings.TitleId = "YOUR_TITLE_ID";  
        }
    }

    public void LoginPlayer(string customId)
    {
        // Stored because the success callback receives only the login result, not the ID that was
        // sent.
        playerName = customId;

        // CreateAccount true lets a first-time ID register instead of failing.
        PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest
        {
            CustomId = customId,
            CreateAccount = true
        },
        OnLoginSuccess,
        OnLoginFailure);
    }

    private void OnLoginSuccess(LoginResult result)
    {
        Debug.Log("Player logged in successfully with PlayFab.");

        // The display name update needs the logged-in session, so it runs only from the success
        // callback.
        SetPlayerDisplayName(playerName);
    }

    private void OnLoginFailure(PlayFabError error)
    {
        Debug.LogError("PlayFab login failed: " + error.GenerateErrorReport());
    }

    public void SetPlayerDisplayName(string displayName)
    {
        PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest
        {
            DisplayName = displayName
        },
        OnDisplayNameUpdate,
        OnError);
    }

    private void OnDisplayNameUpdate(UpdateUserTitleDisplayNameResult result)
    {
        Debug.Log("The player's display name has been set to: " + result.DisplayName);
    }

    private void OnError(PlayFabError error)
    {
        Debug.LogError("Got an error: " + error.GenerateErrorReport());
    }
}
