// Part of the Unity stand-in: the frame loop that Unity's player runs, and its scene loading. Several
// machines run in one process, each with its own scene, behaviours, coroutines, input, preferences and Photon
// client; the frames make one machine current at a time, and what it creates belongs to it. Time is
// simulated: every frame advances it by a fixed step, so runs are fast and repeatable.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Machine
    {
        public const float DeltaTime = 0.02f;
        private static int _ticks;

        /// <summary>The scenes in build order, each built by the host.</summary>
        public static readonly List<KeyValuePair<string, Action>> Scenes = new List<KeyValuePair<string, Action>>();

        public readonly string Name;
        public readonly Action<string> Log;
        public Vector3 MousePosition;
        public readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        internal readonly Dictionary<string, int> Prefs = new Dictionary<string, int>();
        internal System.Random Random = new System.Random();
        internal readonly Queue<Action> Inbox = new Queue<Action>();
        /// <summary>The player's input, which the host hands in: run in the next frame, before Update, as Unity's event system does.</summary>
        public readonly Queue<Action> Events = new Queue<Action>();
        internal readonly List<GameObject> Objects = new List<GameObject>();
        internal readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal readonly List<Object> Destroying = new List<Object>();
        private readonly HashSet<MonoBehaviour> _started = new HashSet<MonoBehaviour>();
        private List<Component> _loading;
        private int _frame;
        internal int NextScene = -1;

        public Machine(string name, Action<string> log)
        {
            Name = name;
            Log = log;
        }

        public static Machine Current { get; set; }

        public static float Time => _ticks * DeltaTime;

        public bool Closed { get; internal set; }

        public int Scene { get; private set; } = -1;

        public string SceneName => Scenes[Scene].Key;

        public static void Tick() => _ticks++;

        /// <summary>Forgets an earlier run: its clock and the room server's rooms and clients.</summary>
        public static void Reset()
        {
            _ticks = 0;
            Current = null;
            Photon.Pun.PhotonNetwork.Reset();
        }

        internal static void Print(string text)
        {
            if (Current == null)
                Console.WriteLine(text);
            else
                Current.Log(text);
        }

        /// <summary>The scene's objects with no parent, in the order they were made.</summary>
        public IEnumerable<GameObject> Roots => Objects.Where(o => o.transform.parent is null);

        /// <summary>The components of the scene's objects, those of inactive objects too.</summary>
        public IEnumerable<T> All<T>() => Objects.SelectMany(o => o.Components).OfType<T>().ToList();

        /// <summary>Runs the action as this machine; an exception is logged and the rest goes on, as in Unity.</summary>
        public void Do(Action action)
        {
            var previous = Current;
            Current = this;
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException t ? t.InnerException : e);
            }
            finally
            {
                Current = previous;
            }
        }

        public void Open(int scene) => Do(() => Load(scene));

        /// <summary>
        /// Start once before the first Update, the messages that came in, the input, Update, the coroutines, then
        /// the end of the frame.
        /// </summary>
        public void RunFrame() => Do(() =>
        {
            _frame++;
            foreach (var behaviour in Behaviours.ToArray())
                if (Active(behaviour) && _started.Add(behaviour))
                    Send(behaviour, "Start");
            for (var n = Inbox.Count; n > 0; n--)
                Do(Inbox.Dequeue());
            while (Events.Count != 0)
                Do(Events.Dequeue());
            foreach (var behaviour in Behaviours.ToArray())
                if (Active(behaviour) && _started.Contains(behaviour))
                    Send(behaviour, "Update");
            foreach (var coroutine in Coroutines.ToArray())
                if (Ready(coroutine))
                    Step(coroutine);
            EndOfFrame();
        });

        private static bool Active(Behaviour b) => !b.Destroyed && b.enabled && b.gameObject.activeInHierarchy;

        private bool Ready(Coroutine c)
        {
            if (c.Done || c.Owner.Destroyed || _frame <= c.Frame)
                return false;
            switch (c.Wait)
            {
                case WaitForSeconds _:
                    return Time >= c.Until;
                case Coroutine inner:
                    return inner.Done || inner.Owner.Destroyed;
                default:
                    return true;
            }
        }

        internal void Step(Coroutine c)
        {
            c.Frame = _frame;
            try
            {
                if (!c.Routine.MoveNext())
                {
                    c.Done = true;
                    return;
                }
                c.Wait = c.Routine.Current;
                if (c.Wait is WaitForSeconds wait)
                    c.Until = Time + wait.Seconds - 1e-4f;
            }
            catch (Exception e)
            {
                c.Done = true;
                Debug.LogException(e);
            }
        }

        /// <summary>Awake runs at once, or once the scene that is loading is complete.</summary>
        internal void Awaken(Component component)
        {
            if (_loading != null)
                _loading.Add(component);
            else
                Send(component, "Awake");
        }

        /// <summary>A message is found by name whatever its access.</summary>
        private void Send(Component component, string message)
        {
            for (var type = component.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                                     BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    Do(() => method.Invoke(component, null));
                    return;
                }
            }
        }

        private void EndOfFrame()
        {
            foreach (var obj in Destroying.ToArray())
            {
                if (obj is Component component && !(obj is Transform))
                    component.gameObject.Components.Remove(component);
                Kill(obj);
            }
            Destroying.Clear();
            Coroutines.RemoveAll(c => c.Done || c.Owner.Destroyed);
            KeysDown.Clear();
            if (NextScene < 0)
                return;
            var scene = NextScene;
            NextScene = -1;
            Load(scene);
        }

        private void Kill(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                foreach (var child in gameObject.transform.Children.ToArray())
                    Kill(child.gameObject);
                gameObject.transform.SetParent(null);
                foreach (var component in gameObject.Components)
                    Kill(component);
                Objects.Remove(gameObject);
            }
            else if (obj is MonoBehaviour behaviour)
                Behaviours.Remove(behaviour);
            obj.Destroyed = true;
        }

        /// <summary>Destroys the scene's objects and has the host build the scene with that index.</summary>
        private void Load(int scene)
        {
            foreach (var obj in Objects.ToArray())
                Kill(obj);
            Coroutines.Clear();
            _started.Clear();
            Scene = scene;
            _loading = new List<Component>();
            Scenes[scene].Value();
            var loaded = _loading;
            _loading = null;
            foreach (var component in loaded)
                Awaken(component);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The scene is loaded at the end of the frame.</summary>
        public static void LoadScene(int sceneBuildIndex) => Machine.Current.NextScene = sceneBuildIndex;

        public static void LoadScene(string sceneName)
        {
            var index = Machine.Scenes.FindIndex(s => s.Key == sceneName);
            if (index < 0)
                Debug.Log("Scene '" + sceneName + "' couldn't be loaded: it is not in the build");
            else
                LoadScene(index);
        }
    }
}
