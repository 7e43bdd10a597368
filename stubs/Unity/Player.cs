// Stand-in for the Unity player and the device's screen and touch screen: runs the frames (about 60 a
// second) and reads one console command a line from standard input between frames (screen, click, type,
// select, drag, wait, deeplink, pause, resume, quit); at the end of input it quits. Tests call the same
// commands through Execute or the methods of the same names.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public sealed class Player
    {
        public const float FrameSeconds = 1f / 60f;

        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private double _nextFrameAt;

        /// <summary>The running player (the last one started).</summary>
        public static Player Current { get; private set; }

        /// <summary>
        /// Paces the frames to the wall clock (about 60 a second). False runs them as fast as possible, or
        /// <see cref="SpeedUp"/> times faster than the wall clock when set; with <see cref="NetworkWaitSeconds"/> set, a
        /// frame also waits while a web request younger than that is in flight, so the game's clock does not outrun the network.
        /// </summary>
        public bool RealTime { get; set; } = true;

        /// <summary>How many times faster than the wall clock the frames run when not <see cref="RealTime"/> (0: no limit; default 10).</summary>
        public double SpeedUp { get; set; } = 10;

        /// <summary>How long (real seconds) the frames wait for a request's answer when not <see cref="RealTime"/> (0: they do not wait; default 2).</summary>
        public double NetworkWaitSeconds { get; set; } = 2;

        /// <summary>Where the commands' answers go (standard output unless changed).</summary>
        public TextWriter Output { get; set; } = Console.Out;

        public bool Started { get; private set; }

        /// <summary>
        /// Starts the engine on the calling thread (the main thread), fills scene data, builds the scene and runs
        /// the first frame.
        /// </summary>
        public void Start(Action buildScene)
        {
            Current = this;
            Runtime.Init();
            Application.ResetQuit();
            SceneFill.Enabled = true;
            buildScene?.Invoke();
            Started = true;
            Frame();
        }

        /// <summary>Destroys every object (prefabs too) so that a test can build a new scene.</summary>
        public static void Reset()
        {
            Runtime.DestroyAll();
            if (SceneFill.PrefabRoot)
            {
                Runtime.DestroyNow(SceneFill.PrefabRoot);
            }
            Runtime.Context.Pump();
            Application.ResetQuit();
        }

        /// <summary>The program's main loop: builds the scene, then runs frames and the commands read from input until quit or end of input.</summary>
        public static int Run(Action buildScene, TextReader input = null)
        {
            Player player = new Player();
            player.Start(buildScene);
            return player.RunConsole(input ?? Console.In);
        }

        /// <summary>Runs frames and executes the lines of input between them; returns the exit code.</summary>
        public int RunConsole(TextReader input)
        {
            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                try
                {
                    string line;
                    while ((line = input.ReadLine()) != null)
                    {
                        lines.Add(line);
                    }
                }
                catch (Exception)
                {
                }
                lines.CompleteAdding();
            })
            { IsBackground = true, Name = "console input" };
            reader.Start();
            while (!Application.QuitRequested)
            {
                Frame();
                if (lines.TryTake(out string command))
                {
                    Execute(command);
                }
                else if (lines.IsCompleted)
                {
                    Quit();
                }
            }
            return Shutdown();
        }

        /// <summary>Runs one frame (and waits for its time when <see cref="RealTime"/>).</summary>
        public void Frame()
        {
            double interval = RealTime ? FrameSeconds : SpeedUp > 0 ? FrameSeconds / SpeedUp : 0;
            double now = _clock.Elapsed.TotalSeconds;
            if (_nextFrameAt > now)
            {
                Thread.Sleep(TimeSpan.FromSeconds(_nextFrameAt - now));
            }
            if (!RealTime)
            {
                // the network's answers come in before the clock moves on (a request older than NetworkWaitSeconds is not waited for)
                // (work posted to the main thread meanwhile runs, so that nothing the answer needs waits for a frame)
                while (Networking.UnityWebRequest.HasFreshRequests(NetworkWaitSeconds))
                {
                    Runtime.Context.Pump();
                    Thread.Sleep(1);
                }
            }
            _nextFrameAt = Math.Max(_nextFrameAt, _clock.Elapsed.TotalSeconds) + interval;
            Runtime.Frame(FrameSeconds);
        }

        /// <summary>Lets the frames run for the given seconds of the player's clock.</summary>
        public void Wait(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameSeconds));
            for (int i = 0; i < frames && !Application.QuitRequested; i++)
            {
                Frame();
            }
        }

        /// <summary>Runs frames until the condition holds or the seconds pass; true when it held.</summary>
        public bool WaitUntil(Func<bool> condition, float maxSeconds)
        {
            float end = Time.time + maxSeconds;
            while (!condition())
            {
                if (Time.time >= end || Application.QuitRequested)
                {
                    return false;
                }
                Frame();
            }
            return true;
        }

        /// <summary>Executes one console command; returns what it printed.</summary>
        public string Execute(string line)
        {
            string result;
            try
            {
                result = ExecuteCore((line ?? "").Trim());
            }
            catch (Exception e)
            {
                result = "! " + e.Message;
            }
            if (!string.IsNullOrEmpty(result))
            {
                Output.WriteLine(result);
                Output.Flush();
            }
            return result;
        }

        private string ExecuteCore(string line)
        {
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return "";
            }
            string[] parts = line.Split(new[] { ' ' }, 2);
            string command = parts[0].ToLowerInvariant();
            string rest = parts.Length > 1 ? parts[1].Trim() : "";
            switch (command)
            {
                case "screen":
                    return Screen();
                case "click":
                    return Click(rest);
                case "type":
                {
                    (string path, string text) = SplitPath(rest);
                    return Type(path, text);
                }
                case "select":
                {
                    int space = rest.LastIndexOf(' ');
                    if (space < 0)
                    {
                        return "! usage: select PATH N";
                    }
                    return Select(rest.Substring(0, space).Trim(), int.Parse(rest.Substring(space + 1), CultureInfo.InvariantCulture));
                }
                case "drag":
                {
                    (string from, string to) = SplitPath(rest);
                    return Drag(from, to);
                }
                case "wait":
                    Wait(string.IsNullOrEmpty(rest) ? 1f : float.Parse(rest, CultureInfo.InvariantCulture));
                    return "";
                case "deeplink":
                    DeepLink(rest);
                    return "";
                case "pause":
                    Pause();
                    return "";
                case "resume":
                    Resume();
                    return "";
                case "quit":
                    Quit();
                    return "";
                default:
                    return "! unknown command: " + command;
            }
        }

        /// <summary>Splits "PATH REST" where PATH may be quoted (when it holds spaces).</summary>
        private static (string, string) SplitPath(string s)
        {
            s = s.Trim();
            if (s.StartsWith("\""))
            {
                int end = s.IndexOf('"', 1);
                if (end > 0)
                {
                    return (s.Substring(1, end - 1), s.Substring(end + 1).Trim());
                }
            }
            int space = s.IndexOf(' ');
            return space < 0 ? (s, "") : (s.Substring(0, space), s.Substring(space + 1));
        }

        // ---- screen ----

        /// <summary>Each active object that shows text or takes input: its path, its text and its controls.</summary>
        public string Screen()
        {
            StringBuilder sb = new StringBuilder();
            foreach (GameObject root in Runtime.RootGameObjects())
            {
                if (root == SceneFill.PrefabRoot && root.activeSelf == false)
                {
                    continue;
                }
                foreach (Transform t in root.transform.SelfAndDescendants(false))
                {
                    if (UnderDisabledCanvas(t))
                    {
                        continue;
                    }
                    string description = Describe(t.gameObject);
                    if (description != null)
                    {
                        sb.Append(t.GetPath()).Append(description).Append('\n');
                    }
                }
            }
            return sb.ToString().TrimEnd('\n');
        }

        /// <summary>A disabled Canvas draws none of its objects (the home screen's tab pages off screen).</summary>
        private static bool UnderDisabledCanvas(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                Canvas canvas = t.GetComponent<Canvas>();
                if (canvas != null && !canvas.enabled)
                {
                    return true;
                }
            }
            return false;
        }

        private static string Describe(GameObject go)
        {
            List<string> items = new List<string>();
            TMP_Text tmp = go.GetComponent<TMP_Text>();
            Text legacy = go.GetComponent<Text>();
            string text = tmp != null && tmp.enabled ? tmp.text : legacy != null && legacy.enabled ? legacy.text : null;
            if (text != null && IsInputPart(go))
            {
                text = null;
            }
            if (!string.IsNullOrEmpty(text))
            {
                items.Add("\"" + System.Text.RegularExpressions.Regex.Replace(text, "<[^<>]+>", "").Replace("\n", "\\n") + "\"");
            }
            foreach (Component c in go.LiveComponents)
            {
                if (c is Behaviour b && !b.enabled)
                {
                    continue;
                }
                switch (c)
                {
                    case Button button:
                        items.Add("[button" + NotInteractable(button) + "]");
                        break;
                    case Toggle toggle:
                        items.Add("[toggle " + (toggle.isOn ? "on" : "off") + NotInteractable(toggle) + "]");
                        break;
                    case TMP_InputField input:
                        items.Add("[input: " + input.text + NotInteractable(input) + "]");
                        break;
                    case TMP_Dropdown dropdown:
                        string option = dropdown.value >= 0 && dropdown.value < dropdown.options.Count ? dropdown.options[dropdown.value].text : "";
                        items.Add("[dropdown: " + option + " (" + string.Join(" | ", dropdown.options.Select((o, i) => i + "=" + o.text)) + ")" + NotInteractable(dropdown) + "]");
                        break;
                    case Slider slider:
                        items.Add("[slider: " + slider.value.ToString(CultureInfo.InvariantCulture) + NotInteractable(slider) + "]");
                        break;
                    case Selectable _:
                        break;
                    case IPointerClickHandler _:
                        items.Add("[clickable]");
                        break;
                    case IDropHandler _:
                        items.Add("[drop]");
                        break;
                    case IBeginDragHandler _ when !(c is ScrollRect):
                        items.Add("[draggable]");
                        break;
                }
            }
            if (items.Count == 0)
            {
                return null;
            }
            if (text == null)
            {
                // what a control without text shows: the sprite of its Image, or of a plain child's (a card's face)
                Image shown = go.GetComponent<Image>() is Image own && own.sprite != null ? own
                    : go.transform.Cast<Transform>().Where(c => c.gameObject.activeSelf && c.GetComponent<Selectable>() == null)
                        .Select(c => c.GetComponent<Image>()).FirstOrDefault(i => i != null && i.enabled && i.sprite != null && !string.IsNullOrEmpty(i.sprite.name));
                if (shown != null && !string.IsNullOrEmpty(shown.sprite.name))
                {
                    items.Add("[image: " + shown.sprite.name + "]");
                }
            }
            string hidden = IsHidden(go) ? " (hidden)" : "";
            return ": " + string.Join(" ", items.Distinct()) + hidden;
        }

        private static string NotInteractable(Selectable s) => s.IsInteractable() ? "" : " (not interactable)";

        private static bool IsInputPart(GameObject go)
        {
            for (Transform t = go.transform.parent; t != null; t = t.parent)
            {
                TMP_InputField input = t.GetComponent<TMP_InputField>();
                if (input != null)
                {
                    return true;
                }
                TMP_Dropdown dropdown = t.GetComponent<TMP_Dropdown>();
                if (dropdown != null && dropdown.captionText != null && dropdown.captionText.gameObject == go)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Under a CanvasGroup whose alpha is 0.</summary>
        private static bool IsHidden(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && group.alpha <= 0f)
                {
                    return true;
                }
                if (group != null && group.enabled && group.ignoreParentGroups)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>Under a CanvasGroup that does not take input.</summary>
        private static bool BlocksInput(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.blocksRaycasts)
                {
                    return true;
                }
                if (group != null && group.enabled && group.ignoreParentGroups)
                {
                    return false;
                }
            }
            return false;
        }

        // ---- finding objects ----

        /// <summary>The active object whose path is PATH or ends with "/PATH" ("Name#N": the Nth of same-named siblings); prefers those with the wanted component.</summary>
        public GameObject Find(string path, Func<GameObject, bool> prefer = null)
        {
            path = (path ?? "").Trim().Trim('/');
            List<GameObject> matches = Runtime.AllGameObjects().Where(g => g.activeInHierarchy)
                .Where(g =>
                {
                    string full = path.Contains('#') ? IndexedPath(g.transform) : g.transform.GetPath();
                    return full == path || full.EndsWith("/" + path);
                }).ToList();
            if (matches.Count > 1 && prefer != null)
            {
                List<GameObject> preferred = matches.Where(prefer).ToList();
                if (preferred.Count > 0)
                {
                    matches = preferred;
                }
            }
            if (matches.Count > 1)
            {
                List<GameObject> exact = matches.Where(g => g.transform.GetPath() == path).ToList();
                if (exact.Count == 1)
                {
                    return exact[0];
                }
                throw new InvalidOperationException("ambiguous path " + path + ": " + string.Join(", ", matches.Select(m => m.transform.GetPath())));
            }
            if (matches.Count == 0)
            {
                throw new InvalidOperationException("no active object at " + path);
            }
            return matches[0];
        }

        /// <summary>The path where a name shared by siblings carries its place among them: "Item#2" is the second "Item".</summary>
        private static string IndexedPath(Transform t)
        {
            string name = t.name;
            if (t.parent != null)
            {
                List<Transform> same = t.parent.Cast<Transform>().Where(c => c.name == t.name).ToList();
                name += same.Count > 1 ? "#" + (same.IndexOf(t) + 1) : "";
                return IndexedPath(t.parent) + "/" + name;
            }
            return name;
        }

        private static PointerEventData Pointer(GameObject target)
        {
            Vector3 position = target.transform.position;
            return new PointerEventData(EventSystem.current)
            {
                position = new Vector2(position.x, position.y),
                pressPosition = new Vector2(position.x, position.y),
                button = PointerEventData.InputButton.Left,
                clickCount = 1,
                clickTime = Time.unscaledTime,
                eligibleForClick = true,
                pointerCurrentRaycast = new RaycastResult { gameObject = target },
                pointerPressRaycast = new RaycastResult { gameObject = target }
            };
        }

        // ---- commands ----

        /// <summary>Presses a Button or Toggle, or sends a pointer click to the object's handlers (up its hierarchy, as a touch would).</summary>
        public string Click(string path)
        {
            GameObject target = Find(path, g => ExecuteEvents.GetEventHandler<IPointerClickHandler>(g) != null);
            if (BlocksInput(target))
            {
                return "! " + target.transform.GetPath() + " does not take input";
            }
            PointerEventData data = Pointer(target);
            GameObject down = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            data.pointerPress = down ?? clickHandler;
            data.rawPointerPress = target;
            if (data.pointerPress != null)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            }
            string result = "";
            if (clickHandler == null)
            {
                result = "! nothing at " + target.transform.GetPath() + " takes a click";
            }
            else
            {
                Selectable selectable = clickHandler.GetComponent<Selectable>();
                if (selectable != null && !selectable.IsInteractable())
                {
                    result = "! " + clickHandler.transform.GetPath() + " is not interactable";
                }
                ExecuteEvents.Execute(clickHandler, data, ExecuteEvents.pointerClickHandler);
            }
            Frame();
            return result;
        }

        /// <summary>Sets an input field's text as typed (through its validation), raising value-changed and end-edit.</summary>
        public string Type(string path, string text)
        {
            GameObject target = Find(path, g => g.GetComponentInParent<TMP_InputField>() != null || g.GetComponentInChildren<TMP_InputField>() != null);
            TMP_InputField input = target.GetComponent<TMP_InputField>() ?? target.GetComponentInParent<TMP_InputField>() ?? target.GetComponentInChildren<TMP_InputField>();
            if (input == null)
            {
                return "! no input field at " + target.transform.GetPath();
            }
            if (!input.IsInteractable() || input.readOnly)
            {
                return "! " + input.transform.GetPath() + " is not interactable";
            }
            EventSystem.current.SetSelectedGameObject(input.gameObject);
            input.ActivateInputField();
            input.text = "";
            input.TypeText(text);
            input.EndEdit(false);
            EventSystem.current.SetSelectedGameObject(null);
            Frame();
            return "";
        }

        /// <summary>Chooses option N of a dropdown.</summary>
        public string Select(string path, int option)
        {
            GameObject target = Find(path, g => g.GetComponent<TMP_Dropdown>() != null);
            TMP_Dropdown dropdown = target.GetComponent<TMP_Dropdown>() ?? target.GetComponentInParent<TMP_Dropdown>();
            if (dropdown == null)
            {
                return "! no dropdown at " + target.transform.GetPath();
            }
            if (!dropdown.IsInteractable())
            {
                return "! " + dropdown.transform.GetPath() + " is not interactable";
            }
            if (option < 0 || option >= dropdown.options.Count)
            {
                return "! " + dropdown.transform.GetPath() + " has no option " + option;
            }
            dropdown.Show();
            dropdown.value = option;
            dropdown.Hide();
            Frame();
            return "";
        }

        /// <summary>Drags the first object onto the second: begin-drag, drag, end-drag and drop handlers.</summary>
        public string Drag(string fromPath, string toPath)
        {
            GameObject from = Find(fromPath, g => ExecuteEvents.GetEventHandler<IBeginDragHandler>(g) != null || ExecuteEvents.GetEventHandler<IDragHandler>(g) != null);
            GameObject to = Find(toPath, g => ExecuteEvents.GetEventHandler<IDropHandler>(g) != null);
            PointerEventData data = Pointer(from);
            Vector2 start = data.position;
            Vector2 end = new Vector2(to.transform.position.x, to.transform.position.y);
            GameObject dragHandler = ExecuteEvents.GetEventHandler<IDragHandler>(from) ?? ExecuteEvents.GetEventHandler<IBeginDragHandler>(from);
            if (dragHandler == null)
            {
                return "! nothing at " + from.transform.GetPath() + " can be dragged";
            }
            ExecuteEvents.ExecuteHierarchy(from, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(dragHandler, data, ExecuteEvents.initializePotentialDrag);
            data.pointerDrag = dragHandler;
            data.dragging = true;
            data.delta = end - start;
            ExecuteEvents.Execute(dragHandler, data, ExecuteEvents.beginDragHandler);
            Frame();
            data.position = end;
            data.pointerCurrentRaycast = new RaycastResult { gameObject = to };
            data.pointerEnter = to;
            ExecuteEvents.Execute(dragHandler, data, ExecuteEvents.dragHandler);
            Frame();
            ExecuteEvents.ExecuteHierarchy(from, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(to, data, ExecuteEvents.dropHandler);
            data.dragging = false;
            ExecuteEvents.Execute(dragHandler, data, ExecuteEvents.endDragHandler);
            Frame();
            return "";
        }

        /// <summary>The system opens the app with a link.</summary>
        public void DeepLink(string url)
        {
            Application.RaiseDeepLink(url);
            Frame();
        }

        /// <summary>The app goes to the background: focus lost, then paused.</summary>
        public void Pause()
        {
            Application.RaiseFocus(false);
            Runtime.Broadcast("OnApplicationFocus", false);
            Runtime.Broadcast("OnApplicationPause", true);
            Frame();
        }

        /// <summary>The app comes back: unpaused, then focused.</summary>
        public void Resume()
        {
            Runtime.Broadcast("OnApplicationPause", false);
            Application.RaiseFocus(true);
            Runtime.Broadcast("OnApplicationFocus", true);
            Frame();
        }

        /// <summary>Application.Quit: the player stops after this frame.</summary>
        public void Quit()
        {
            Application.Quit(Application.ExitCode);
        }

        /// <summary>OnApplicationQuit, Application.quitting (not after a crash), then every object destroyed; returns the exit code.</summary>
        public int Shutdown()
        {
            if (!Application.Crashed)
            {
                Runtime.Broadcast("OnApplicationQuit", null);
                Application.RaiseQuitting();
            }
            Runtime.DestroyAll();
            Runtime.Context.Pump();
            Output.Flush();
            return Application.ExitCode;
        }
    }
}
