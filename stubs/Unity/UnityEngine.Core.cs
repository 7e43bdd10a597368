// Stand-in for the Unity engine's core services: Debug and logging, Application, PlayerPrefs (a file
// under persistentDataPath), Resources (files in Resources/ beside the program), Time (a clock the
// player advances), Screen, SystemInfo, Input and the location service, TouchScreenKeyboard, GUIUtility.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's core static services so the program can run outside the engine. Log calls
    /// go from Debug through a Logger filter to ConsoleLogHandler, which writes to Debug.Output and
    /// raises Application's log events. PlayerPrefs keeps a lazily loaded dictionary and rewrites
    /// it as JSON. Resources and JsonUtility read files and build assets, using Cloner's rule for
    /// serialized fields. Time, Input and the location service change only when the player calls
    /// their setters or Advance.
    /// </summary>
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        void Log(LogType logType, object message);
        void Log(object message);
        void Log(string tag, object message);
        void LogWarning(string tag, object message);
        void LogError(string tag, object message);
        void LogException(Exception exception);
    }

    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler)
        {
            this.logHandler = logHandler;
        }

        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;

        /// <summary>
        /// With filterLogType set to Exception, every type passes here, whereas Unity's logger then
        /// lets only exceptions through.
        /// </summary>
        private bool Allowed(LogType t) => logEnabled && (t == LogType.Exception || (int)t <= (int)filterLogType);

        public void Log(LogType logType, object message)
        {
            if (Allowed(logType))
            {
                logHandler.LogFormat(logType, null, "{0}", message);
            }
        }

        public void Log(object message) => Log(LogType.Log, message);
        public void Log(string tag, object message) => Log(LogType.Log, tag + ": " + message);
        public void LogWarning(string tag, object message) => Log(LogType.Warning, tag + ": " + message);
        public void LogError(string tag, object message) => Log(LogType.Error, tag + ": " + message);
        public void LogException(Exception exception) => LogException(exception, null);

        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            if (Allowed(logType))
            {
                logHandler.LogFormat(logType, context, format, args);
            }
        }

        public void LogException(Exception exception, Object context)
        {
            if (logEnabled)
            {
                logHandler.LogException(exception, context);
            }
        }
    }

    internal sealed class ConsoleLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            string message = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
            Debug.Write(logType, message, Application.HasLogListeners ? Environment.StackTrace : "");
        }

        public void LogException(Exception exception, Object context)
        {
            Debug.Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }
    }

    public static class Debug
    {
        private static readonly object Lock = new object();

        public static ILogger unityLogger { get; } = new Logger(new ConsoleLogHandler());

        /// <summary>
        /// Always true here, whereas in Unity it is true only in the editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild => true;

        /// <summary>Where the engine's log lines go (standard error unless changed).</summary>
        public static TextWriter Output { get; set; } = Console.Error;

        internal static void Write(LogType type, string message, string stackTrace)
        {
            lock (Lock)
            {
                string prefix = type == LogType.Log ? "" : type + ": ";
                Output.WriteLine(prefix + message);
                if (type == LogType.Exception)
                {
                    Output.WriteLine(stackTrace);
                }
            }
            Application.RaiseLog(message, stackTrace, type);
        }

        public static void Log(object message) => unityLogger.Log(LogType.Log, message);
        /// <summary>
        /// These overloads drop the context argument, whereas Unity passes it on to the logger.
        /// </summary>
        public static void Log(object message, Object context) => unityLogger.Log(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Log, null, format, args);
        public static void LogFormat(Object context, string format, params object[] args) => unityLogger.LogFormat(LogType.Log, context, format, args);
        public static void LogWarning(object message) => unityLogger.Log(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => unityLogger.Log(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Warning, null, format, args);
        public static void LogError(object message) => unityLogger.Log(LogType.Error, message);
        public static void LogError(object message, Object context) => unityLogger.Log(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Error, null, format, args);
        public static void LogException(Exception exception) => unityLogger.LogException(exception, null);
        public static void LogException(Exception exception, Object context) => unityLogger.LogException(exception, context);
        public static void LogAssertion(object message) => unityLogger.Log(LogType.Assert, message);

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                unityLogger.Log(LogType.Assert, "Assertion failed");
            }
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition)
            {
                unityLogger.Log(LogType.Assert, message);
            }
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f)
        {
        }

        public static void Break()
        {
        }
    }

    public static class Application
    {
        private static string _persistentDataPath;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public delegate void LowMemoryCallback();

        public static event LogCallback logMessageReceived;

        public static event LogCallback logMessageReceivedThreaded;

        public static event Action<string> deepLinkActivated;

        public static event Action<bool> focusChanged;

        public static event Action quitting;

        public static event Func<bool> wantsToQuit;

        public static event LowMemoryCallback lowMemory;

        public static bool isPlaying => true;

        public static bool isEditor => false;

        /// <summary>
        /// Fixed values that describe a mobile player outside the editor, whatever the host,
        /// whereas Unity reports the real platform.
        /// </summary>
        public static bool isMobilePlatform => true;

        public static bool isFocused { get; private set; } = true;

        public static string version { get; set; } = "1.0.0";

        public static string identifier { get; set; } = "com.solitaire.game";

        public static string productName { get; set; } = "Solitaire";

        public static string companyName { get; set; } = "IxbeLor";

        public static string unityVersion => "2022.3.0f1";

        public static string absoluteURL { get; internal set; } = "";

        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; }

        public static string dataPath => AppContext.BaseDirectory;

        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static string temporaryCachePath => Path.Combine(Path.GetTempPath(), "Solitaire");

        /// <summary>
        /// The app's data folder: the environment variable UNITY_PERSISTENT_DATA_PATH, else Solitaire under the
        /// user's local application data. Tests may set it.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                if (_persistentDataPath == null)
                {
                    string env = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                    _persistentDataPath = !string.IsNullOrEmpty(env)
                        ? env
                        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Solitaire");
                    Directory.CreateDirectory(_persistentDataPath);
                }
                return _persistentDataPath;
            }
        }

        public static void SetPersistentDataPath(string path)
        {
            _persistentDataPath = path;
            if (path != null)
            {
                Directory.CreateDirectory(path);
            }
            PlayerPrefs.Reload();
        }

        /// <summary>What Application.OpenURL printed (the player and tests read it).</summary>
        public static List<string> OpenedUrls { get; } = new List<string>();

        /// <summary>
        /// Nothing is opened, unlike Unity, which hands the URL to the operating system; here the
        /// URL is only recorded and printed.
        /// </summary>
        public static void OpenURL(string url)
        {
            OpenedUrls.Add(url);
            Console.WriteLine("[OpenURL] " + url);
        }

        /// <summary>Set when Application.Quit was called; the player stops.</summary>
        public static bool QuitRequested { get; private set; }

        public static int ExitCode { get; private set; }

        public static void Quit() => Quit(0);

        public static void Quit(int exitCode)
        {
            QuitRequested = true;
            ExitCode = exitCode;
        }

        /// <summary>Set by a forced crash (Diagnostics.Utils.ForceCrash): the process ends without the quit messages.</summary>
        public static bool Crashed { get; private set; }

        internal static void Crash(int exitCode)
        {
            Crashed = true;
            Quit(exitCode);
        }

        internal static void ResetQuit()
        {
            Crashed = false;
            QuitRequested = false;
        }

        [ThreadStatic]
        private static bool _inLogCallback;

        internal static bool HasLogListeners => logMessageReceived != null || logMessageReceivedThreaded != null;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (_inLogCallback)
            {
                return;
            }
            _inLogCallback = true;
            try
            {
                Invoke(logMessageReceivedThreaded, condition, stackTrace, type);
                if (System.Threading.Thread.CurrentThread == Runtime.MainThread)
                {
                    Invoke(logMessageReceived, condition, stackTrace, type);
                }
                else if (logMessageReceived != null)
                {
                    Runtime.Context.Post(_ => Invoke(logMessageReceived, condition, stackTrace, type), null);
                }
            }
            finally
            {
                _inLogCallback = false;
            }
        }

        /// <summary>A handler's exception is reported on standard error, as the engine does, and does not reach the logger.</summary>
        private static void Invoke(LogCallback handlers, string condition, string stackTrace, LogType type)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (LogCallback handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(condition, stackTrace, type);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Exception in a log callback: " + e);
                }
            }
        }

        /// <summary>The system opens the app with a link.</summary>
        public static void RaiseDeepLink(string url)
        {
            absoluteURL = url;
            deepLinkActivated?.Invoke(url);
        }

        public static void RaiseFocus(bool focus)
        {
            isFocused = focus;
            focusChanged?.Invoke(focus);
        }

        /// <summary>Returns false when a wantsToQuit handler refuses.</summary>
        public static bool RaiseQuitting()
        {
            if (wantsToQuit != null && wantsToQuit.GetInvocationList().Cast<Func<bool>>().Any(f => !f()))
            {
                return false;
            }
            quitting?.Invoke();
            return true;
        }

        /// <summary>
        /// Always true, whereas Unity returns false for a scene that is not in the build.
        /// </summary>
        public static bool CanStreamedLevelBeLoaded(string levelName) => true;
    }

    public static class Time
    {
        private static readonly System.Diagnostics.Stopwatch Clock = System.Diagnostics.Stopwatch.StartNew();
        private static float _levelLoadTime;

        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Unity smooths this value over recent frames and steps fixedTime by fixedDeltaTime; here
        /// both simply follow deltaTime and time.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => time;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static double timeAsDouble => time;
        public static float timeSinceLevelLoad => time - _levelLoadTime;

        /// <summary>Real seconds since the start, on the clock the player advances (so a test's "wait" counts).</summary>
        public static float realtimeSinceStartup { get; private set; }

        public static double realtimeSinceStartupAsDouble => realtimeSinceStartup;

        /// <summary>
        /// Unlike Unity, time moves only when the player calls this, one frame per call; for
        /// example, with timeScale 0.5, Advance(0.02f) gives deltaTime 0.01 and adds 0.02 to
        /// unscaledTime.
        /// </summary>
        internal static void Advance(float seconds)
        {
            unscaledDeltaTime = seconds;
            deltaTime = seconds * timeScale;
            unscaledTime += seconds;
            realtimeSinceStartup += seconds;
            time += deltaTime;
            frameCount++;
        }

        internal static void LevelLoaded() => _levelLoadTime = time;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi => 440f;
        /// <summary>
        /// Fixed values: the safe area is always the whole screen and dpi is always 440, whatever
        /// the device, whereas Unity reports the device's own values.
        /// </summary>
        public static Rect safeArea => new Rect(0f, 0f, width, height);
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; }
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Every value here is fixed, whereas Unity reports the real device; only
        /// deviceUniqueIdentifier can be changed, by setting it.
        /// </summary>
        public static string deviceModel => "Stand-in device";
        public static string deviceName => "stand-in";
        public static string operatingSystem => "Android OS 13 / API-33 (stand-in)";
        public static string deviceUniqueIdentifier { get; set; } = "00000000-stand-in-device";
        public static int systemMemorySize => 4096;
        public static string graphicsDeviceName => "stand-in";
        public static bool supportsVibration => true;
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    // ---- PlayerPrefs ----

    /// <summary>A key/value store saved as JSON to PlayerPrefs.json under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> _values;
        private static readonly object Lock = new object();

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        try
                        {
                            JObject json = JObject.Parse(File.ReadAllText(FilePath));
                            foreach (JProperty p in json.Properties())
                            {
                                _values[p.Name] = p.Value.Type == JTokenType.Integer ? (object)p.Value.Value<int>()
                                    : p.Value.Type == JTokenType.Float ? p.Value.Value<float>()
                                    : p.Value.Value<string>();
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogWarning("PlayerPrefs could not be read: " + e.Message);
                        }
                    }
                }
                return _values;
            }
        }

        internal static void Reload()
        {
            lock (Lock)
            {
                _values = null;
            }
        }

        private static void Set(string key, object value)
        {
            lock (Lock)
            {
                Values[key] = value;
                // Every change is written to disk at once, whereas Unity writes PlayerPrefs when
                // Save is called or the application quits.
                Save();
            }
        }

        private static T Get<T>(string key, T defaultValue)
        {
            lock (Lock)
            {
                return Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
            }
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key) => Get(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static float GetFloat(string key) => Get(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public static string GetString(string key) => Get(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);

        public static bool HasKey(string key)
        {
            lock (Lock)
            {
                return Values.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (Lock)
            {
                Values.Remove(key);
                Save();
            }
        }

        public static void DeleteAll()
        {
            lock (Lock)
            {
                Values.Clear();
                Save();
            }
        }

        public static void Save()
        {
            lock (Lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
            }
        }
    }

    // ---- Resources ----

    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            this.text = text;
            _bytes = System.Text.Encoding.UTF8.GetBytes(text);
        }

        internal TextAsset(string text, byte[] bytes)
        {
            this.text = text;
            _bytes = bytes;
        }

        public string text { get; }

        public byte[] bytes => _bytes;

        public long dataSize => _bytes.Length;

        public override string ToString() => text;
    }

    /// <summary>
    /// Loads from the Resources folder beside the program (AppContext.BaseDirectory/Resources, or the folder
    /// set in <see cref="Root"/>): TextAsset from any file, ScriptableObject from JSON of its serialized fields,
    /// Sprite/Texture2D as blank images named after the file.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<(string, Type), Object> Cache = new Dictionary<(string, Type), Object>();

        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (Cache.TryGetValue((path, systemTypeInstance), out Object cached) && cached)
            {
                return cached;
            }
            string file = FindFile(path);
            if (file == null)
            {
                return null;
            }
            Object asset = LoadFile(file, systemTypeInstance);
            if (asset != null)
            {
                asset.name = Path.GetFileNameWithoutExtension(file);
                Cache[(path, systemTypeInstance)] = asset;
            }
            return asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir))
            {
                return new T[0];
            }
            return Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta"))
                .Select(f => Load<T>(Path.Combine(path, Path.GetFileNameWithoutExtension(f)).Replace('\\', '/')))
                .Where(a => a != null).ToArray();
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The load happens at once and the request is already complete when returned, unlike
            // Unity, which loads over later frames.
            ResourceRequest request = new ResourceRequest { _asset = Load(path, type) };
            request.Complete();
            return request;
        }

        /// <summary>
        /// Empty: the asset stays in the cache, while Unity releases it from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
        }

        /// <summary>Forgets the loaded assets, so the next Load reads the files again (tests that change them).</summary>
        public static void ClearCache() => Cache.Clear();

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }

        private static string FindFile(string path)
        {
            // A name matches with or without its extension, whereas Unity's Resources.Load expects
            // the path without one.
            string full = Path.Combine(Root, path);
            string dir = Path.GetDirectoryName(full);
            if (dir == null || !Directory.Exists(dir))
            {
                return null;
            }
            string name = Path.GetFileName(full);
            return Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta"))
                .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name || Path.GetFileName(f) == name);
        }

        private static Object LoadFile(string file, Type type)
        {
            if (type == typeof(TextAsset) || type == typeof(Object) && !file.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                byte[] bytes = File.ReadAllBytes(file);
                return new TextAsset(File.ReadAllText(file), bytes);
            }
            if (type == typeof(Sprite))
            {
                return Sprite.Create(new Texture2D(2, 2), new Rect(0f, 0f, 2f, 2f), new Vector2(0.5f, 0.5f));
            }
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                return new Texture2D(2, 2);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object))
            {
                string json = File.ReadAllText(file);
                Type concrete = type;
                if (concrete == typeof(Object) || concrete.IsAbstract)
                {
                    return new TextAsset(json);
                }
                ScriptableObject so = (ScriptableObject)Activator.CreateInstance(concrete, true);
                JsonUtility.FromJsonOverwrite(json, so);
                Runtime.ScriptableObjectCreated(so);
                return so;
            }
            Debug.LogWarning("Resources.Load: cannot load " + file + " as " + type.Name);
            return null;
        }
    }

    /// <summary>JSON of an object's serialized fields (public or [SerializeField]), as Unity's JsonUtility.</summary>
    public static class JsonUtility
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new SerializedFieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Converters = { new UnityObjectReferenceConverter() }
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);

        public static object FromJson(string json, Type type) => JsonConvert.DeserializeObject(json, type, Settings);

        public static void FromJsonOverwrite(string json, object objectToOverwrite) =>
            JsonConvert.PopulateObject(json, objectToOverwrite, Settings);

        private sealed class SerializedFieldsResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                if (objectType.IsPrimitive || objectType == typeof(string))
                {
                    return base.GetSerializableMembers(objectType);
                }
                return Cloner.SerializedFields(objectType).Cast<MemberInfo>().ToList();
            }

            protected override Newtonsoft.Json.Serialization.JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                Newtonsoft.Json.Serialization.JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }
        }

        /// <summary>
        /// A reference to an engine object in JSON: a string is a path under Resources; an object is a
        /// ScriptableObject written inline ("m_Script" names its class where the field's type is abstract); a Sprite with
        /// no path is a blank sprite.
        /// </summary>
        private sealed class UnityObjectReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken token = JToken.Load(reader);
                if (token.Type == JTokenType.String)
                {
                    return Resources.Load(token.Value<string>(), objectType) ?? (objectType == typeof(Sprite) ? Sprite.Blank(token.Value<string>()) : null);
                }
                if (token.Type == JTokenType.Object && token["m_Script"] != null)
                {
                    // the asset's script, as Unity's asset files name it: a class of that name deriving from the field's type
                    string script = token.Value<string>("m_Script");
                    objectType = AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes)
                        .First(t => (t.Name == script || t.FullName == script) && objectType.IsAssignableFrom(t) && !t.IsAbstract);
                }
                if (token.Type == JTokenType.Object && typeof(ScriptableObject).IsAssignableFrom(objectType) && !objectType.IsAbstract)
                {
                    ScriptableObject so = (ScriptableObject)Activator.CreateInstance(objectType, true);
                    using (JsonReader inner = token.CreateReader())
                    {
                        serializer.Populate(inner, so);
                    }
                    Runtime.ScriptableObjectCreated(so);
                    return so;
                }
                if (objectType == typeof(Sprite) && token.Type != JTokenType.Null)
                {
                    return Sprite.Blank("");
                }
                return null;
            }

            private static IEnumerable<Type> LoadableTypes(Assembly assembly)
            {
                try
                {
                    return assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    return e.Types.Where(t => t != null);
                }
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (value is ScriptableObject so && so)
                {
                    JObject o = new JObject();
                    foreach (FieldInfo f in Cloner.SerializedFields(so.GetType()))
                    {
                        object v = f.GetValue(so);
                        o[f.Name] = v == null ? JValue.CreateNull() : JToken.FromObject(v, serializer);
                    }
                    o.WriteTo(writer);
                    return;
                }
                // Unity's JsonUtility writes an engine object reference as its instanceID; this
                // version writes the object's name, or null for a missing or destroyed object.
                writer.WriteValue(value is Object obj && obj ? obj.name : null);
            }
        }
    }

    // ---- Input ----

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        private static readonly List<Touch> Touches = new List<Touch>();

        public static LocationService location { get; } = new LocationService();

        public static bool multiTouchEnabled { get; set; } = true;

        public static Vector3 mousePosition { get; set; }

        public static int touchCount => Touches.Count;

        public static Touch[] touches => Touches.ToArray();

        public static Touch GetTouch(int index) => Touches[index];

        /// <summary>
        /// Always false here, whereas Unity by default reports the first touch as mouse button 0
        /// through simulateMouseWithTouches.
        /// </summary>
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static bool anyKeyDown => false;

        /// <summary>The touches of the current frame (the player sets them).</summary>
        public static void SetTouches(IEnumerable<Touch> touches)
        {
            Touches.Clear();
            Touches.AddRange(touches);
        }
    }

    public enum LocationServiceStatus
    {
        Stopped = 0,
        Initializing = 1,
        Running = 2,
        Failed = 3
    }

    public struct LocationInfo
    {
        public float latitude { get; set; }
        public float longitude { get; set; }
        public float altitude { get; set; }
        public float horizontalAccuracy { get; set; }
        public float verticalAccuracy { get; set; }
        public double timestamp { get; set; }
    }

    /// <summary>
    /// The device's location service: reports the location of the settings UNITY_LOCATION_LATITUDE and
    /// UNITY_LOCATION_LONGITUDE (default 40.7128, -74.0060), or the one a test sets in <see cref="Fix"/>.
    /// </summary>
    public class LocationService
    {
        public static LocationInfo? Fix { get; set; }

        public bool isEnabledByUser { get; set; } = true;

        public LocationServiceStatus status { get; private set; } = LocationServiceStatus.Stopped;

        public LocationInfo lastData => Fix ?? new LocationInfo
        {
            latitude = ReadSetting("UNITY_LOCATION_LATITUDE", 40.7128f),
            longitude = ReadSetting("UNITY_LOCATION_LONGITUDE", -74.0060f),
            horizontalAccuracy = 10f,
            timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
        };

        private static float ReadSetting(string name, float fallback) =>
            float.TryParse(Environment.GetEnvironmentVariable(name), NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : fallback;

        /// <summary>
        /// The status jumps straight to Running, whereas Unity first reports Initializing for a
        /// while; the overloads below ignore their accuracy arguments.
        /// </summary>
        public void Start() => status = isEnabledByUser ? LocationServiceStatus.Running : LocationServiceStatus.Failed;

        public void Start(float desiredAccuracyInMeters) => Start();

        public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters) => Start();

        public void Stop() => status = LocationServiceStatus.Stopped;
    }

    public enum TouchScreenKeyboardType
    {
        Default = 0,
        ASCIICapable = 1,
        NumbersAndPunctuation = 2,
        URL = 3,
        NumberPad = 4,
        PhonePad = 5,
        NamePhonePad = 6,
        EmailAddress = 7,
        Social = 8,
        Search = 9,
        DecimalPad = 10
    }

    public class TouchScreenKeyboard
    {
        public enum Status
        {
            Visible = 0,
            Done = 1,
            Canceled = 2,
            LostFocus = 3
        }

        public static bool visible { get; set; }

        public static bool isSupported => true;

        public static bool hideInput { get; set; }

        public static Rect area => new Rect(0f, 0f, 0f, visible ? Screen.height * 0.4f : 0f);

        public string text { get; set; } = "";

        public bool active { get; set; }

        public Status status { get; set; }

        /// <summary>
        /// The keyboard type is ignored and no keyboard is shown; only the visible flag and the
        /// returned object change.
        /// </summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default)
        {
            visible = true;
            return new TouchScreenKeyboard { text = text, active = true };
        }
    }
}
