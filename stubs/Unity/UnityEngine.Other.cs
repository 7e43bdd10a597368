// Stand-in for the smaller engine namespaces the files use: UnityEngine.SceneManagement (one scene),
// UnityEngine.Audio (mixers keep their parameters), UnityEngine.Serialization (FormerlySerializedAs),
// UnityEngine.Rendering, UnityEngine.Diagnostics (ForceCrash logs and quits), Unity.Notifications.Android
// (records the channels and notifications) and Unity.Collections.LowLevel.Unsafe.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal string _name;
        internal int _handle;

        public string name => _name ?? "Main";
        /// <summary>
        /// buildIndex is always 0, and isLoaded and IsValid are always true here. In Unity,
        /// buildIndex is the scene's place in the build settings, and a default Scene value is not
        /// valid.
        /// </summary>
        public int buildIndex => 0;
        public bool isLoaded => true;
        public bool IsValid() => true;
        public int handle => _handle;
        public string path => "Assets/Scenes/" + name + ".unity";
        /// <summary>
        /// The roots returned include objects kept with DontDestroyOnLoad. Unity moves those
        /// objects into a scene of their own.
        /// </summary>
        public GameObject[] GetRootGameObjects() => Runtime.RootGameObjects().ToArray();
        public int rootCount => Runtime.RootGameObjects().Count();
    }

    /// <summary>One scene at a time; loading one destroys the objects not kept with DontDestroyOnLoad.</summary>
    public static class SceneManager
    {
        private static Scene _active = new Scene { _name = "Main", _handle = 1 };

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        /// <summary>Builds a scene by name (the start registers its builders).</summary>
        public static Dictionary<string, Action> SceneBuilders { get; } = new Dictionary<string, Action>();

        /// <summary>
        /// There is always one scene, and GetSceneAt ignores its index. In Unity, these count and
        /// index the scenes that are loaded.
        /// </summary>
        public static int sceneCount => 1;
        public static int sceneCountInBuildSettings => Math.Max(1, SceneBuilders.Count);

        public static Scene GetActiveScene() => _active;

        public static Scene GetSceneAt(int index) => _active;

        /// <summary>
        /// The argument is ignored and the active scene stays as it is. Unity makes the given
        /// loaded scene active.
        /// </summary>
        public static bool SetActiveScene(Scene scene) => true;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        /// <summary>
        /// An index with no registered builder reloads the active scene by name. Unity logs an
        /// error for an index outside the build settings.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) => LoadScene(SceneBuilders.Keys.ElementAtOrDefault(sceneBuildIndex) ?? _active.name);

        /// <summary>
        /// The load is done inside the call, whereas Unity finishes a LoadScene in the next frame.
        /// A name with no registered builder still unloads the scene in Single mode and becomes the
        /// active name here. Unity logs an error and loads nothing in that case.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Scene old = _active;
            if (mode == LoadSceneMode.Single)
            {
                Runtime.UnloadScene();
                sceneUnloaded?.Invoke(old);
                _active = new Scene { _name = sceneName, _handle = old._handle + 1 };
            }
            if (SceneBuilders.TryGetValue(sceneName, out Action build))
            {
                build();
            }
            Time.LevelLoaded();
            sceneLoaded?.Invoke(_active, mode);
            if (mode == LoadSceneMode.Single)
            {
                activeSceneChanged?.Invoke(old, _active);
            }
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            Runtime.Context.Post(_ =>
            {
                LoadScene(sceneName, mode);
                op.Complete();
            }, null);
            return op;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) =>
            LoadSceneAsync(SceneBuilders.Keys.ElementAtOrDefault(sceneBuildIndex) ?? _active.name);

        /// <summary>
        /// Nothing is unloaded, and the operation is already complete when it is returned. Unity
        /// unloads the named scene over later frames.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }

    /// <summary>Keeps its exposed parameters.</summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _values = new Dictionary<string, float>();

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>
        /// Any name is stored and true is returned. Unity returns false and changes nothing for a
        /// name that is not an exposed parameter.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            _values[name] = value;
            return true;
        }

        /// <summary>
        /// Gives false for a name that was never set, where Unity reads the current value of an
        /// exposed parameter from the mixer.
        /// </summary>
        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);

        public bool ClearFloat(string name) => _values.Remove(name);

        /// <summary>
        /// Always empty here; Unity returns the groups whose paths match.
        /// </summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => new AudioMixerGroup[0];
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
            this.oldName = oldName;
        }

        public string oldName { get; }
    }
}

namespace UnityEngine.Rendering
{
    public enum CompareFunction
    {
        Disabled = 0,
        Never = 1,
        Less = 2,
        Equal = 3,
        LessEqual = 4,
        Greater = 5,
        NotEqual = 6,
        GreaterEqual = 7,
        Always = 8
    }
}

namespace UnityEngine.Diagnostics
{
    public enum ForcedCrashCategory
    {
        AccessViolation = 0,
        FatalError = 1,
        Abort = 2,
        PureVirtualFunction = 3,
        MonoAbort = 4
    }

    public static class Utils
    {
        /// <summary>The app crashes: logged, and the process ends after this frame with the abort code, without the quit messages.</summary>
        public static void ForceCrash(ForcedCrashCategory crashCategory)
        {
            Debug.LogError("ForceCrash: " + crashCategory);
            Application.Crash(134);
        }

        public static void NativeAssert(string message) => Debug.LogAssertion(message);

        public static void NativeError(string message) => Debug.LogError(message);

        public static void NativeWarning(string message) => Debug.LogWarning(message);
    }
}

namespace Unity.Notifications.Android
{
    public enum Importance
    {
        None = 0,
        Low = 2,
        Default = 3,
        High = 4
    }

    public enum NotificationStatus
    {
        Unavailable = -1,
        Unknown = 0,
        Scheduled = 1,
        Delivered = 2
    }

    public enum LockScreenVisibility
    {
        Secret = -1,
        Private = -1000,
        Public = 1
    }

    public struct AndroidNotificationChannel
    {
        public AndroidNotificationChannel(string id, string name, string description, Importance importance)
        {
            Id = id;
            Name = name;
            Description = description;
            Importance = importance;
            CanShowBadge = true;
            EnableLights = false;
            EnableVibration = true;
            LockScreenVisibility = LockScreenVisibility.Public;
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Importance Importance { get; set; }
        public bool CanShowBadge { get; set; }
        public bool EnableLights { get; set; }
        public bool EnableVibration { get; set; }
        public LockScreenVisibility LockScreenVisibility { get; set; }
        public bool Enabled => Importance != Importance.None;
    }

    public struct AndroidNotification
    {
        public AndroidNotification(string title, string text, DateTime fireTime)
        {
            Title = title;
            Text = text;
            FireTime = fireTime;
            Number = -1;
            SmallIcon = null;
            LargeIcon = null;
            RepeatInterval = null;
            IntentData = null;
        }

        public string Title { get; set; }
        public string Text { get; set; }
        public DateTime FireTime { get; set; }
        public int Number { get; set; }
        public string SmallIcon { get; set; }
        public string LargeIcon { get; set; }
        public TimeSpan? RepeatInterval { get; set; }
        public string IntentData { get; set; }
    }

    /// <summary>Records the channels and the notifications sent (the device's notification shade).</summary>
    public static class AndroidNotificationCenter
    {
        private static readonly List<AndroidNotificationChannel> Channels = new List<AndroidNotificationChannel>();
        private static int _nextId;

        /// <summary>The notifications scheduled and not cancelled, by id.</summary>
        public static Dictionary<int, (AndroidNotification notification, string channel)> Scheduled { get; } =
            new Dictionary<int, (AndroidNotification, string)>();

        public static bool Initialize() => true;

        public static void RegisterNotificationChannel(AndroidNotificationChannel channel)
        {
            Channels.RemoveAll(c => c.Id == channel.Id);
            Channels.Add(channel);
        }

        public static AndroidNotificationChannel[] GetNotificationChannels() => Channels.ToArray();

        public static AndroidNotificationChannel GetNotificationChannel(string channelId) => Channels.FirstOrDefault(c => c.Id == channelId);

        public static void DeleteNotificationChannel(string channelId) => Channels.RemoveAll(c => c.Id == channelId);

        public static int SendNotification(AndroidNotification notification, string channelId)
        {
            int id = ++_nextId;
            Scheduled[id] = (notification, channelId);
            return id;
        }

        public static void SendNotificationWithExplicitID(AndroidNotification notification, string channelId, int id) =>
            Scheduled[id] = (notification, channelId);

        /// <summary>
        /// Never reports Delivered: an entry stays Scheduled past its fire time until it is
        /// cancelled. The Android package can report Delivered once a notification has been shown.
        /// </summary>
        public static NotificationStatus CheckScheduledNotificationStatus(int id) =>
            Scheduled.ContainsKey(id) ? NotificationStatus.Scheduled : NotificationStatus.Unknown;

        public static void CancelNotification(int id) => Scheduled.Remove(id);

        public static void CancelScheduledNotification(int id) => Scheduled.Remove(id);

        /// <summary>
        /// Also removes a notification that has not fired yet. The package's
        /// CancelDisplayedNotification removes only notifications already shown.
        /// </summary>
        public static void CancelDisplayedNotification(int id) => Scheduled.Remove(id);

        public static void CancelAllNotifications() => Scheduled.Clear();

        public static void CancelAllScheduledNotifications() => Scheduled.Clear();

        public static void CancelAllDisplayedNotifications()
        {
            foreach (int id in Scheduled.Where(p => p.Value.notification.FireTime <= DateTime.Now).Select(p => p.Key).ToList())
            {
                Scheduled.Remove(id);
            }
        }
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static class UnsafeUtility
    {
        public static int SizeOf<T>() where T : struct => System.Runtime.InteropServices.Marshal.SizeOf<T>();
    }
}
