// Stand-in for Photon PUN 2 (Photon.Pun, Photon.Realtime) and its cloud, which no registry serves: a plain
// in-memory room server for the machines of this process. Rooms by name; the master is the oldest player and
// passes to the next when it leaves; RPCs go by method name to the [PunRPC] methods of the view with the same
// ViewID in each target's scene. What reaches another machine, and every callback, is queued and arrives in
// order at that machine's next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Realtime
{
    public class Player
    {
        public int ActorNumber { get; internal set; }
        public string NickName { get; internal set; }
        public string UserId { get; internal set; }
    }

    public class RoomOptions
    {
    }

    public class TypedLobby
    {
    }
}

namespace Photon.Pun
{
    public enum RpcTarget
    {
        All, Others, MasterClient, AllViaServer
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviour
    {
        public virtual void OnConnectedToMaster()
        {
        }

        public virtual void OnJoinedRoom()
        {
        }

        public virtual void OnLeftRoom()
        {
        }

        public virtual void OnPlayerEnteredRoom(Player newPlayer)
        {
        }

        public virtual void OnPlayerLeftRoom(Player otherPlayer)
        {
        }

        public virtual void OnMasterClientSwitched(Player newMasterClient)
        {
        }
    }

    public class PhotonView : MonoBehaviour
    {
        public int ViewID;

        /// <summary>
        /// All: the sender at once, the others queued; Others; MasterClient: at once when the sender is the
        /// master; AllViaServer: queued to all, the sender too.
        /// </summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters) =>
            PhotonNetwork.Send(ViewID, methodName, target, parameters);
    }

    public static class PhotonNetwork
    {
        private class Client
        {
            public Machine Machine;
            public readonly Player Player = new Player {UserId = Guid.NewGuid().ToString()};
            public bool Connected;
            public List<Client> Room;
        }

        private static readonly Dictionary<string, List<Client>> Rooms = new Dictionary<string, List<Client>>();
        private static readonly Dictionary<Machine, Client> Clients = new Dictionary<Machine, Client>();
        private static int _actors;

        internal static void Reset()
        {
            Rooms.Clear();
            Clients.Clear();
            _actors = 0;
        }

        private static Client Local
        {
            get
            {
                if (!Clients.TryGetValue(Machine.Current, out var client))
                    Clients[Machine.Current] = client = new Client {Machine = Machine.Current};
                return client;
            }
        }

        public static string NickName
        {
            get => Local.Player.NickName;
            set => Local.Player.NickName = value;
        }

        public static Player LocalPlayer => Local.Player;

        public static bool IsConnected => Local.Connected;

        public static bool InRoom => Local.Room != null;

        public static bool IsMasterClient => InRoom && Local.Room[0] == Local;

        /// <summary>The room's players, oldest first.</summary>
        public static Player[] PlayerList => InRoom ? Local.Room.Select(c => c.Player).ToArray() : new Player[0];

        public static bool ConnectUsingSettings()
        {
            Local.Connected = true;
            Post(Local, c => c.OnConnectedToMaster());
            return true;
        }

        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
        {
            var client = Local;
            if (!client.Connected || client.Room != null)
                return false;
            if (!Rooms.TryGetValue(roomName, out var room))
                Rooms[roomName] = room = new List<Client>();
            foreach (var other in room)
                Post(other, c => c.OnPlayerEnteredRoom(client.Player));
            room.Add(client);
            client.Room = room;
            client.Player.ActorNumber = ++_actors;
            Post(client, c => c.OnJoinedRoom());
            return true;
        }

        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (!InRoom)
                return false;
            Leave(Local);
            Post(Local, c => c.OnLeftRoom());
            return true;
        }

        public static void Disconnect()
        {
            if (InRoom)
                Leave(Local);
            Local.Connected = false;
        }

        /// <summary>The others are told; when the master leaves, the next oldest player becomes master.</summary>
        private static void Leave(Client client)
        {
            var room = client.Room;
            var wasMaster = room[0] == client;
            room.Remove(client);
            client.Room = null;
            foreach (var other in room)
            {
                var master = room[0].Player;
                Post(other, c => c.OnPlayerLeftRoom(client.Player));
                if (wasMaster)
                    Post(other, c => c.OnMasterClientSwitched(master));
            }
        }

        /// <summary>Queues a callback to every active MonoBehaviourPunCallbacks of the client's scene.</summary>
        private static void Post(Client client, Action<MonoBehaviourPunCallbacks> callback)
        {
            client.Machine.Inbox.Enqueue(() =>
            {
                foreach (var target in client.Machine.All<MonoBehaviourPunCallbacks>())
                    if (target && target.gameObject.activeInHierarchy)
                        client.Machine.Do(() => callback(target));
            });
        }

        internal static void Send(int viewId, string method, RpcTarget target, object[] parameters)
        {
            var sender = Local;
            if (sender.Room == null)
            {
                Debug.Log("RPC " + method + " can't be sent: not in a room");
                return;
            }
            Action atOnce = null;
            foreach (var client in sender.Room.ToArray())
            {
                var self = client == sender;
                if (self && target == RpcTarget.Others || target == RpcTarget.MasterClient && client != sender.Room[0])
                    continue;
                // Each machine gets its own copy of the arrays, as from the network.
                var args = parameters.Select(p => p is Array a ? a.Clone() : p).ToArray();
                Action call = () => Invoke(client.Machine, viewId, method, args);
                if (self && target != RpcTarget.AllViaServer)
                    atOnce = call;
                else
                    client.Machine.Inbox.Enqueue(call);
            }
            // After the others are queued, so that what the sender's call sends reaches them later.
            atOnce?.Invoke();
        }

        /// <summary>A method whose one parameter is object[] receives all the arguments.</summary>
        private static void Invoke(Machine machine, int viewId, string method, object[] args)
        {
            var view = machine.All<PhotonView>().FirstOrDefault(v => v && v.ViewID == viewId);
            if (!view)
                return;
            foreach (var behaviour in view.gameObject.Components.OfType<MonoBehaviour>().ToArray())
                for (var type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
                    foreach (var m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                                      BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != method || !m.IsDefined(typeof(PunRPC)))
                            continue;
                        var all = m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(object[]);
                        machine.Do(() => m.Invoke(behaviour, all ? new object[] {args} : args));
                    }
        }
    }
}
