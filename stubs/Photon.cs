// A stand-in of Photon PUN 2 and its cloud, in this process, not Photon itself: only the members that
// RemoteAdapterPUN and the example call. Rooms live in memory; what reaches a client waits in its queue
// until Service() delivers it to the client's callback targets.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object> { }

    public class EventData
    {
        public byte Code;
        public object CustomData;
        public int Sender;
    }

    public struct SendOptions { public static readonly SendOptions SendReliable; }
}

namespace Photon.Realtime
{
    public class AuthenticationValues
    {
        public string UserId;
        public AuthenticationValues(string userId) { UserId = userId; }
    }

    public class Player
    {
        public int ActorNumber;
        public string UserId, NickName;
        public Hashtable CustomProperties = new Hashtable();
    }

    public class RoomOptions
    {
        public int MaxPlayers;
        public bool IsVisible = true;
    }

    public enum ReceiverGroup { Others, All }

    public class RaiseEventOptions { public ReceiverGroup Receivers; }

    public interface IMatchmakingCallbacks
    {
        void OnJoinedRoom();
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
    }

    public interface IOnEventCallback { void OnEvent(EventData photonEvent); }

    public class Room
    {
        internal static readonly Dictionary<string, Room> all = new Dictionary<string, Room>();
        internal readonly List<LoadBalancingClient> clients = new List<LoadBalancingClient>();
        internal int lastActor;
        public string Name;
        public int MaxPlayers;
        public bool IsVisible;
        public int MasterClientId;
        public Dictionary<int, Player> Players = new Dictionary<int, Player>();
    }

    public class LoadBalancingClient
    {
        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<object> targets = new List<object>();
        public Player LocalPlayer = new Player();
        public Room CurrentRoom;
        public string UserId { get => LocalPlayer.UserId; set => LocalPlayer.UserId = value; }
        public string NickName { get => LocalPlayer.NickName; set => LocalPlayer.NickName = value; }

        public void AddCallbackTarget(object target) => targets.Add(target);

        void Post<T>(Action<T> call) => queue.Enqueue(() => { foreach (var t in targets.OfType<T>().ToList()) call(t); });

        public void Service()
        {
            while (queue.Count > 0) queue.Dequeue()();
        }

        public bool OpCreateRoom(string roomName, RoomOptions options)
        {
            // A taken name gives false here with no callback, whereas Photon reports a failed
            // create through OnCreateRoomFailed.
            if (Room.all.ContainsKey(roomName)) return false;
            Room.all[roomName] = new Room { Name = roomName, MaxPlayers = options.MaxPlayers, IsVisible = options.IsVisible };
            return OpJoinRoom(roomName);
        }

        // Joining a missing or full room fails.
        public bool OpJoinRoom(string roomName)
        {
            // A failed join is only logged here; Photon instead calls OnJoinRoomFailed on the
            // matchmaking callback targets.
            if (!Room.all.TryGetValue(roomName, out var r) || r.Players.Count >= r.MaxPlayers)
            {
                Debug.Log("JoinRoom failed: no room " + roomName + " with a free seat");
                return false;
            }
            LocalPlayer.ActorNumber = ++r.lastActor;
            if (r.Players.Count == 0) r.MasterClientId = LocalPlayer.ActorNumber;
            foreach (var c in r.clients) c.Post<IInRoomCallbacks>(t => t.OnPlayerEnteredRoom(LocalPlayer));
            r.Players[LocalPlayer.ActorNumber] = LocalPlayer;
            r.clients.Add(this);
            CurrentRoom = r;
            Post<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
            return true;
        }

        public bool OpLeaveRoom()
        {
            var r = CurrentRoom;
            if (r == null) return false;
            CurrentRoom = null;
            r.clients.Remove(this);
            r.Players.Remove(LocalPlayer.ActorNumber);
            if (r.Players.Count == 0) Room.all.Remove(r.Name);
            else if (r.MasterClientId == LocalPlayer.ActorNumber) r.MasterClientId = r.Players.Keys.Min();
            foreach (var c in r.clients) c.Post<IInRoomCallbacks>(t => t.OnPlayerLeftRoom(LocalPlayer));
            Post<IMatchmakingCallbacks>(t => t.OnLeftRoom());
            return true;
        }

        public bool OpRaiseEvent(byte eventCode, object customEventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (CurrentRoom == null) return false;
            var e = new EventData { Code = eventCode, CustomData = customEventContent, Sender = LocalPlayer.ActorNumber };
            foreach (var c in CurrentRoom.clients)
                if (c != this || raiseEventOptions.Receivers == ReceiverGroup.All) c.Post<IOnEventCallback>(t => t.OnEvent(e));
            return true;
        }

        // Nothing reaches a disconnected client.
        public void Disconnect()
        {
            OpLeaveRoom();
            queue.Clear();
        }
    }
}

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static readonly LoadBalancingClient NetworkingClient = new LoadBalancingClient();
        public static bool IsMessageQueueRunning = true;
        public static AuthenticationValues AuthValues;
        static PhotonHandler handler;

        public static string NickName { get => NetworkingClient.NickName; set => NetworkingClient.NickName = value; }
        public static Room CurrentRoom => NetworkingClient.CurrentRoom;

        /// <summary>
        /// No connection is made: this only copies the user id and creates the handler, and rooms
        /// can be joined without calling it, whereas PUN needs a master-server connection before
        /// joining.
        /// </summary>
        public static bool ConnectUsingSettings()
        {
            NetworkingClient.UserId = AuthValues.UserId;
            if (handler == null)
            {
                var go = new GameObject("PhotonMono");
                UnityEngine.Object.DontDestroyOnLoad(go);
                handler = go.AddComponent<PhotonHandler>();
            }
            return true;
        }

        public static bool SetPlayerCustomProperties(Hashtable customProperties)
        {
            foreach (var p in customProperties) NetworkingClient.LocalPlayer.CustomProperties[p.Key] = p.Value;
            return true;
        }

        public static bool JoinRoom(string roomName) => NetworkingClient.OpJoinRoom(roomName);
        public static bool LeaveRoom() => NetworkingClient.OpLeaveRoom();
        public static void Disconnect() => NetworkingClient.Disconnect();
        public static void AddCallbackTarget(object target) => NetworkingClient.AddCallbackTarget(target);

        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions) =>
            NetworkingClient.OpRaiseEvent(eventCode, eventContent, raiseEventOptions, sendOptions);
    }

    // Delivers this game's queue once a frame, only while IsMessageQueueRunning is true.
    public class PhotonHandler : MonoBehaviour
    {
        void Update()
        {
            if (PhotonNetwork.IsMessageQueueRunning) PhotonNetwork.NetworkingClient.Service();
        }
    }
}
