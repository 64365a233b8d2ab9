// Stand-in for the PlayFab client SDK (not PlayFab's service): it keeps each player's display name and data
// in memory, and answers at once; every custom ID signs in.
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace PlayFab
{
    public static class PlayFabSettings
    {
        public static PlayFabApiSettings staticSettings { get; } = new PlayFabApiSettings();
    }

    public class PlayFabApiSettings
    {
        public string TitleId;
    }

    public class PlayFabError
    {
        public string ErrorMessage;
        public string GenerateErrorReport() => ErrorMessage;
    }

    public class UserAccount
    {
        public string DisplayName;
        public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
    }

    public static class PlayFabClientAPI
    {
        static readonly Dictionary<string, UserAccount> accounts = new Dictionary<string, UserAccount>();

        // The signed-in player, null before login.
        public static UserAccount Player { get; private set; }

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // This stub ignores CreateAccount and makes an account for any new ID, while PlayFab
            // fails an unknown ID when CreateAccount is false; the callback also runs at once
            // rather than later.
            Player = accounts.TryGetValue(request.CustomId, out UserAccount account) ? account : accounts[request.CustomId] = new UserAccount();
            resultCallback(new LoginResult());
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            if (!SignedIn(errorCallback)) return;
            Player.DisplayName = request.DisplayName;
            resultCallback(new UpdateUserTitleDisplayNameResult { DisplayName = request.DisplayName });
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            if (!SignedIn(errorCallback)) return;
            foreach (var entry in request.Data) Player.Data[entry.Key] = entry.Value;
            resultCallback(new UpdateUserDataResult());
        }

        static bool SignedIn(Action<PlayFabError> errorCallback)
        {
            if (Player == null) errorCallback(new PlayFabError { ErrorMessage = "Must be logged in to call this method" });
            return Player != null;
        }
    }
}

namespace PlayFab.ClientModels
{
    public class LoginWithCustomIDRequest
    {
        public string CustomId;
        public bool CreateAccount;
    }

    public class LoginResult { }

    public class UpdateUserTitleDisplayNameRequest
    {
        public string DisplayName;
    }

    public class UpdateUserTitleDisplayNameResult
    {
        public string DisplayName;
    }

    public class UpdateUserDataRequest
    {
        public Dictionary<string, string> Data;
    }

    public class UpdateUserDataResult { }
}
