// Stand-in for Photon PUN 2 (not Photon's service): one client in one process, which creates the room it joins
// and so is its master. Callbacks come on the next frame, to the callback components of the scene loaded by then.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object> { }
}

namespace ExitGames.Client.Photon.StructWrapping
{
    // Only named by MCQManager's using directive.
    internal static class StructWrapper { }
}

namespace Photon.Realtime
{
    public class Player
    {
        public string NickName;
        public Hashtable CustomProperties { get; } = new Hashtable();

        // Merges the properties and reports every call to every client, the sender included.
        public void SetCustomProperties(Hashtable propertiesToSet)
        {
            foreach (var property in propertiesToSet) CustomProperties[property.Key] = property.Value;
            PhotonNetwork.Report(callbacks => callbacks.OnPlayerPropertiesUpdate(this, propertiesToSet));
        }
    }

    public class RoomOptions
    {
        public int MaxPlayers;
        public bool IsVisible = true;
    }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();
    }

    public class Room
    {
        internal readonly List<Player> players = new List<Player>();

        public string Name { get; internal set; }
        public int MaxPlayers { get; internal set; }
        public bool IsVisible { get; internal set; }

        // For tests only: another client joins this room; it is gone with the room when this client leaves.
        public Player AddPlayer(string nickName)
        {
            Player player = new Player { NickName = nickName };
            players.Add(player);
            return player;
        }

        // For tests only: another client leaves this room.
        public void RemovePlayer(Player player)
        {
            players.Remove(player);
            PhotonNetwork.Report(callbacks => callbacks.OnPlayerLeftRoom(player));
        }
    }
}

namespace Photon.Pun
{
    public enum RpcTarget { All }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public class PhotonView : MonoBehaviour
    {
        // With one client, All means the [PunRPC] methods of this object, called here and now.
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (Component component in gameObject.components.ToList())
            {
                MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method?.GetCustomAttribute<PunRPC>() != null) method.Invoke(component, parameters);
            }
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
    }

    public static class PhotonNetwork
    {
        public static Player LocalPlayer { get; } = new Player();
        public static string NickName { get => LocalPlayer.NickName; set => LocalPlayer.NickName = value; }
        public static Room CurrentRoom { get; private set; }
        public static bool InLobby { get; private set; }
        public static Player[] PlayerList => CurrentRoom?.players.ToArray() ?? new Player[0];
        public static bool IsMasterClient => CurrentRoom?.players[0] == LocalPlayer;

        public static bool ConnectUsingSettings()
        {
            Report(callbacks => callbacks.OnConnectedToMaster());
            return true;
        }

        public static void JoinLobby() => InLobby = true;

        public static void LeaveLobby() => InLobby = false;

        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers)
        {
            if (CurrentRoom != null) return false;
            CurrentRoom = new Room { Name = roomName, MaxPlayers = roomOptions.MaxPlayers, IsVisible = roomOptions.IsVisible };
            CurrentRoom.players.Add(LocalPlayer);
            InLobby = false;
            Report(callbacks => callbacks.OnJoinedRoom());
            return true;
        }

        // Leaving a room goes back to the master server, so OnConnectedToMaster comes again.
        public static bool LeaveRoom()
        {
            if (CurrentRoom == null) return false;
            CurrentRoom = null;
            Report(callbacks => callbacks.OnConnectedToMaster());
            return true;
        }

        internal static void Report(Action<MonoBehaviourPunCallbacks> callback) =>
            Engine.NextFrame(() => Engine.Components().OfType<MonoBehaviourPunCallbacks>().ToList().ForEach(callback));
    }
}
