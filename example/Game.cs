// Unity's player for this game: the scene, the player loop at a fixed frame time, the player's pointer and keys
// as the EventSystem sends them, and lines for what the player would see change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace NocturneArcher
{
    /// <summary>
    /// Game holds the current Scene, the pointer's state and every printed line. Build resets all
    /// of them. Run parses one command into pointer, key or wait actions, and each action ends by
    /// stepping at least one Frame, so Watch can report what changed.
    /// </summary>
    public class Game : IDisposable
    {
        /// <summary>
        /// Sixty frames a second. Wait divides seconds by this, so 0.5 s becomes 30 frames.
        /// </summary>
        public const float FrameTime = 1f / 60f;
        /// <summary>
        /// Indexed by SkillSelectManager.SelectedSkillNum and by a best score's skillIndex, so
        /// those values are read as 0 to 2.
        /// </summary>
        static readonly string[] Skills = { "fire", "lightning", "wind" };

        public Scene Scene { get; private set; }
        public Action<string> Echo; // where lines go as they are printed (the console for the program)
        /// <summary>
        /// Build, Run and Wait each note the count when they start and return only the lines added
        /// after that.
        /// </summary>
        readonly List<string> _lines = new List<string>();
        /// <summary>
        /// Set by the load-request handler and taken at the end of Frame, so a reload asked for
        /// mid-frame happens after that frame's Watch pass.
        /// </summary>
        bool _reload;
        /// <summary>
        /// _pressed is the object the button went down on, and it gets the up, click and drag
        /// events. _hover is the last object entered; pressing another object sends exit to this
        /// one first.
        /// </summary>
        GameObject _pressed, _hover;
        /// <summary>
        /// Becomes true on the first Move while the button is down. It decides whether Release
        /// sends EndDrag or Click.
        /// </summary>
        bool _dragging;
        /// <summary>
        /// The last screen position given to Input. Press keeps it when the target has no
        /// RectTransform.
        /// </summary>
        Vector2 _pointer;

        /// <summary>
        /// The static event holds a reference to this instance until Dispose removes the handler.
        /// </summary>
        public Game() => SceneManager.SceneLoadRequested += OnLoadRequested;
        public void Dispose() => SceneManager.SceneLoadRequested -= OnLoadRequested;
        void OnLoadRequested(string scene) => _reload = true;

        public T Get<T>() where T : Component => Scene.Get<T>();
        /// <summary>
        /// Scene.Objects compares names case-insensitively. The != test uses Unity's equality, so a
        /// destroyed object still in the dictionary returns null.
        /// </summary>
        public GameObject Find(string name) => Scene.Objects.TryGetValue(name, out var go) && go != null ? go : null;
        public SceneController.GamePhase Phase => Get<SceneController>().CurrentGamePhase;
        /// <summary>What show reads: the mana left on the scope's counter, the best scores kept, a volume slider.</summary>
        public int Mana => ((RemainingManaController)Field(Get<DrawBowController>(), "_scopeManaRMCtrl")).RemainingManaValue;
        /// <summary>
        /// Field reads private fields by their exact names, so these members depend on those names.
        /// </summary>
        public List<ScoreEntry> BestScores => ((ScoreManager)Field(Get<ArrowController>(), "_scoreManager")).GetBestScores();
        /// <summary>
        /// Show labels indexes 0 to 3 as Master, BGM, SFX and UI.
        /// </summary>
        public Slider VolumeSlider(int fader) => ((Slider[])Field(Scene.Get<SettingsCanvasController>(), "_volumeSliders"))[fader];

        /// <summary>A new scene (PlayerPrefs stay): Awake, OnEnable, and the first frame with Start.</summary>
        public List<string> Build()
        {
            // A reload inside Frame calls Build again, and its lines also fall inside the outer
            // call's slice.
            int from = _lines.Count;
            EngineLoop.ResetAll();
            Scene = Scene.Build();
            // Clears the pointer state, so no press or hover carries over to objects of the old
            // scene.
            _pressed = _hover = null; _dragging = false;
            // With the tables empty, Check only records a value and says nothing the first time it
            // sees it.
            _watch.Clear(); _watched.Clear();
            EngineLoop.Step(FrameTime); // the first frame: Start runs
            // Records a baseline after Start, so the first real frame reports only changes from
            // here.
            Watch(true);
            Print($"scene built: phase {Phase}; {string.Join(", ", Shown())} shown");
            return _lines.GetRange(from, _lines.Count - from);
        }

        /// <summary>Runs one command line and returns what it printed.</summary>
        public List<string> Run(string line)
        {
            int from = _lines.Count;
            // Splits on spaces only, dropping empty words, so double spaces still give one word
            // each.
            var a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) return new List<string>();
            // Only the command word is lower-cased. Object names stay as typed but match
            // case-insensitively.
            try { Command(a[0].ToLowerInvariant(), a.Skip(1).ToArray()); }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException) { Print("? " + e.Message); }
            return _lines.GetRange(from, _lines.Count - from);
        }

        void Command(string cmd, string[] a)
        {
            switch (cmd)
            {
                // "wait 0.01" still runs one frame, because Wait rounds and then clamps to at
                // least one.
                case "wait": Wait(F(a[0])); break;
                case "click": Click(Target(a[0])); break;
                case "press": Press(Target(a[0])); break;
                // The press and the release each run a frame of their own, so "hold x 1" runs 1 +
                // 60 + 1 = 62 frames.
                case "hold": Press(Target(a[0])); Wait(F(a[1])); Release(); break;
                case "move": Move(new Vector2(F(a[0]), F(a[1]))); break;
                case "release": Release(); break;
                // Parses key names ignoring case. An unknown name throws ArgumentException, which
                // Run prints after "? ".
                case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), a[0], true)); break;
                case "show": Show(); break;
                case "list": foreach (var s in Clickables()) Print(s); break;
                // "quit" never reaches this switch: Program's loop stops on it before calling Run.
                default: Print("? commands: wait <s>, click <name>, press <name>, hold <name> <s>, move <x> <y>, release, key <KeyCode>, show, list, quit"); break;
            }
        }

        /// <summary>
        /// The invariant culture makes "0.5" parse the same on any machine. "0,5" throws a
        /// FormatException, which Run reports.
        /// </summary>
        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>
        /// Throws rather than returning null, so Run reports a bad name through its
        /// ArgumentException catch.
        /// </summary>
        GameObject Target(string name) => Find(name) ?? throw new ArgumentException($"no object named {name} (list shows them)");

        /// <summary>Runs frames for that many seconds of the player's (unscaled) time.</summary>
        public List<string> Wait(float seconds)
        {
            int from = _lines.Count;
            // n = round(seconds / FrameTime) with a floor of 1. So 1 s gives 60 frames, 0.02 s
            // gives 1, and zero or a negative value also gives 1.
            for (int i = 0, n = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime)); i < n; i++) Frame();
            return _lines.GetRange(from, _lines.Count - from);
        }

        /// <summary>
        /// One frame: step the engine, fire the prologue events that the camera clip passed, report
        /// changes, then rebuild if a reload was asked for.
        /// </summary>
        void Frame()
        {
            EngineLoop.Step(FrameTime);
            // Runs after the step, so events whose time the clip passed during this step fire in
            // the same frame.
            Scene.Animate();
            Watch(false);
            if (!_reload) return;
            // Cleared before Build, so a request made while Build steps its first frame stays set
            // for the next Frame.
            _reload = false;
            Print("the scene loads again");
            // Build's returned slice is dropped here, but its lines are already in _lines and so
            // in the caller's slice.
            Build();
        }

        #region Pointer and keys, as the EventSystem sends them

        void Click(GameObject go)
        {
            Press(go);
            Release();
        }

        void Press(GameObject go)
        {
            // A hidden target gets no events, no frame runs, and _pressed keeps its old value.
            if (!go.activeInHierarchy) { Print($"({go.name} is hidden: nothing takes the pointer there)"); return; }
            var rt = go.transform as RectTransform;
            // The pointer moves to the target's screen centre. A target that is not a UI element
            // leaves the pointer where it was.
            _pointer = rt != null ? ScreenCenter(rt) : _pointer;
            Input.SetMousePosition(_pointer);
            // Sends exit to the old hover before enter to the new one, and only when the target
            // changes.
            if (_hover != go) { if (_hover != null) Send<IPointerExitHandler>(_hover, h => h.OnPointerExit(Data())); _hover = go; Send<IPointerEnterHandler>(go, h => h.OnPointerEnter(Data())); }
            Input.SetMouseButton(0, true);
            // A press while another object is still pressed replaces that object without sending
            // it pointer-up.
            _pressed = go; _dragging = false;
            Send<IPointerDownHandler>(go, h => h.OnPointerDown(Data()));
            // The frame lets scripts that poll Input see the button down before any release.
            Frame();
        }

        void Move(Vector2 to)
        {
            _pointer = to;
            Input.SetMousePosition(to);
            // Moving with no button down only moves the pointer. The first move after a press
            // begins the drag, and every move sends OnDrag.
            if (_pressed != null)
            {
                if (!_dragging) { _dragging = true; Send<IBeginDragHandler>(_pressed, h => h.OnBeginDrag(Data())); }
                Send<IDragHandler>(_pressed, h => h.OnDrag(Data()));
            }
            Frame();
        }

        void Release()
        {
            // The button goes up before the events, so handlers that read Input see it released.
            Input.SetMouseButton(0, false);
            if (_pressed != null)
            {
                var go = _pressed;
                Send<IPointerUpHandler>(go, h => h.OnPointerUp(Data()));
                if (_dragging) Send<IEndDragHandler>(go, h => h.OnEndDrag(Data()));
                else Send<IPointerClickHandler>(go, h => h.OnPointerClick(Data())); // no click once a drag began
                // Cleared only after the events, so Data() still gives the pressed object and drag
                // state to the up, end-drag and click handlers.
                _pressed = null; _dragging = false;
            }
            // A release with nothing pressed still runs a frame.
            Frame();
        }

        /// <summary>
        /// The key is down for exactly one frame and up for the next, so polling scripts see both a
        /// press and a release.
        /// </summary>
        void Key(KeyCode key)
        {
            Input.SetKey(key, true);
            Frame();
            Input.SetKey(key, false);
            Frame();
        }

        /// <summary>
        /// Data() is built again for each handler call. pressPosition equals the current position,
        /// so this data shows no distance moved since the press.
        /// </summary>
        PointerEventData Data() => new PointerEventData(EventSystem.current)
        {
            position = _pointer, pressPosition = _pointer, button = PointerEventData.InputButton.Left, clickCount = 1,
            pointerPress = _pressed, pointerDrag = _dragging ? _pressed : null, dragging = _dragging, pointerEnter = _hover,
        };

        // Like ExecuteEvents: the first object from there up that handles the event gets it, on each of its handlers.
        static void Send<T>(GameObject go, Action<T> act) where T : class
        {
            // Walks up from the target through its parents. The first level with any active
            // handler of type T gets the event, and the walk stops there, so a child's handler
            // hides its parent's.
            for (var t = go.transform; t != null; t = t.parent)
            {
                var handlers = t.GetComponents<MonoBehaviour>().Where(b => b.isActiveAndEnabled).OfType<T>().ToList();
                if (handlers.Count == 0) continue;
                foreach (var h in handlers)
                    try { act(h); }
                    catch (Exception e) { Debug.LogException(e); } // as the EventSystem does: logged, and the others still get it
                return;
            }
        }

        /// <summary>
        /// GetWorldCorners gives the corners in the order bottom-left, top-left, top-right,
        /// bottom-right. The midpoint of 0 and 2 is the rect's centre, which is then projected to
        /// the screen.
        /// </summary>
        public static Vector2 ScreenCenter(RectTransform rt)
        {
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            var canvas = rt.GetComponentInParent<Canvas>();
            // Overlay canvases project with a null camera. Dress sets every canvas in this scene
            // to screen-space camera, so the UI camera is used.
            var cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            return RectTransformUtility.WorldToScreenPoint(cam, (corners[0] + corners[2]) * 0.5f);
        }

        /// <summary>The objects that take the pointer, with where they are on the screen.</summary>
        public IEnumerable<string> Clickables()
        {
            foreach (var kv in Scene.Objects)
            {
                var go = kv.Value;
                // Lists only UI objects with at least one event-system handler. Hidden ones are
                // still listed, with a mark.
                if (go == null || !(go.transform is RectTransform rt) || !go.GetComponents<MonoBehaviour>().Any(b => b is IEventSystemHandler)) continue;
                var c = ScreenCenter(rt);
                // An object with two handler scripts reads as "A+B".
                var what = string.Join("+", go.GetComponents<MonoBehaviour>().Where(b => b is IEventSystemHandler).Select(b => b.GetType().Name));
                yield return $"{kv.Key} ({what}) at {c.x:0},{c.y:0}{(go.activeInHierarchy ? "" : " (hidden)")}";
            }
        }

        #endregion

        #region What the player sees

        /// <summary>
        /// Stores the line for the returned slices and echoes it at once, so the console sees lines
        /// as the frames produce them.
        /// </summary>
        public void Print(string s)
        {
            _lines.Add(s);
            Echo?.Invoke(s);
        }

        /// <summary>
        /// Stamps change reports with the real time since start, to two decimals.
        /// </summary>
        void Say(string s) => Print($"[{Time.realtimeSinceStartup:0.00}] {s}");

        /// <summary>
        /// Keys are the watched things themselves: a component, a tuple or a name string. Equals on
        /// value tuples compares their fields, so composite values compare by content.
        /// </summary>
        readonly Dictionary<object, object> _watch = new Dictionary<object, object>();
        /// <summary>
        /// Build clears _watched but never _errors, so an error seen once stays silent after a
        /// reload. _watched holds the names of canvas, canvas-group and selectable objects, so a
        /// destroyed one can be reported.
        /// </summary>
        readonly HashSet<string> _errors = new HashSet<string>(), _watched = new HashSet<string>();

        // Compares what shows with the last frame and says what changed.
        void Watch(bool quiet)
        {
            // Stores the new value every frame. It speaks only when an earlier value existed, the
            // value changed and say returns a line, so a say that returns null keeps a change
            // silent.
            void Check(object key, object now, Func<string> say)
            {
                bool had = _watch.TryGetValue(key, out var was);
                _watch[key] = now;
                if (!quiet && had && !Equals(was, now) && say() is string line) Say(line);
            }
            // Errors are grouped by type and place, not by message.
            foreach (var e in EngineLoop.Errors)
                if (_errors.Add($"{e.GetType().Name} {Where(e)}")) Say($"error: {e.GetType().Name}: {e.Message} ({Where(e)}; said once)");
            // Clearing here means each error is read in one frame only.
            EngineLoop.Errors.Clear();
            var sc = Get<SceneController>();
            Check(sc, Phase, () => $"phase {Phase}");
            var level = Get<PlayerLevelManager>();
            // Level and out-of-mana form one tuple, so a change in either gives one line that
            // shows both.
            Check(level, (level.PlayerLevel, level.IsOutOfMana), () => $"level {level.PlayerLevel}{(level.IsOutOfMana ? ", out of mana" : "")}");
            // Any change below 1 reads as slow motion. Going from 0.5 to 0.2 gives a second
            // slow-motion line.
            Check("time", Time.timeScale, () => Time.timeScale < 1f ? $"slow motion (time x{Time.timeScale:0.##})" : "time runs normally");
            var arrow = Get<ArrowController>();
            // Speaks only when a move completes. Layer 11 is the layer Scene.Make names Forest;
            // any other layer reads as Ground.
            Check(arrow, arrow.HasCompletedMove, () => !arrow.HasCompletedMove ? null : arrow.HasCalledOnEnemyHit ? "the arrow stops past the monster it hit"
                : $"the arrow lands {(arrow.CollidedLayer == 11 ? "in the Forest" : "on the Ground")} at {arrow.transform.position:F0}");
            var skill = Get<SkillSelectManager>().SelectedSkillNum;
            Check("skill", skill, () => $"skill {skill} {Skills[skill]}");
            var meter = Get<DetectionMeterController>();
            // Only being spotted is spoken; losing detection is silent.
            Check(meter, meter.HasDetected, () => meter.HasDetected ? "the monster spots the archer" : null);
            foreach (var kv in Scene.Objects)
            {
                var go = kv.Value;
                // A destroyed object stays in Objects as a Unity null. "is gone" is said once, and
                // only for names in _watched.
                if (go == null) { if (_watched.Remove(kv.Key)) Say($"{kv.Key} is gone"); continue; }
                if (go.GetComponent<Canvas>() != null || go.GetComponent<CanvasGroup>() != null || go.GetComponent<Selectable>() != null) _watched.Add(kv.Key);
                if (go.GetComponent<Canvas>() is Canvas canvas) Check(canvas, canvas.enabled && go.activeInHierarchy, () => $"{kv.Key} {(canvas.enabled && go.activeInHierarchy ? "shows" : "hides")}");
                // A fade reports only when it crosses the 0.001 threshold, not at every step.
                if (go.GetComponent<CanvasGroup>() is CanvasGroup g) Check(g, g.alpha > 0.001f, () => $"{kv.Key} {(g.alpha > 0.001f ? "fades in" : "fades out")}");
                // Uses activeSelf, so a widget hidden only by a parent gives no line here.
                if (go.transform is RectTransform && (go.GetComponent<Selectable>() != null || go.GetComponent<CanvasGroup>() != null))
                    Check(go, go.activeSelf, () => $"{kv.Key} {(go.activeSelf ? "is shown" : "is hidden")}");
                // Changes while the widget is hidden are recorded but not spoken.
                if (go.GetComponent<Selectable>() is Selectable sel && go.transform is RectTransform)
                    Check(sel, sel.IsInteractable(), () => go.activeInHierarchy ? $"{kv.Key} {(sel.IsInteractable() ? "takes clicks" : "takes no clicks")}" : null);
                // texts that say a score or a message (the mana counter is left to show)
                if (go.GetComponent<TMPro.TMP_Text>() is TMPro.TMP_Text text && !kv.Key.StartsWith("setNumberText")) Check(text, text.text, () => $"{kv.Key} reads \"{Plain(text.text)}\"");
                foreach (var src in go.GetComponents<AudioSource>())
                {
                    // A one-shot also makes the source play: its clip counts once the one-shot is over.
                    var shot = src.lastOneShotClip;
                    // A one-shot counts as playing until its start time plus the clip's length has
                    // passed on the real-time clock.
                    bool shotOn = shot != null && Time.realtimeSinceStartup < src.lastOneShotTime + shot.length;
                    var clip = src.isPlaying && src.clip != null && !shotOn ? src.clip.name : null;
                    Check(src, clip, () => clip == null ? null : $"sound: {kv.Key} plays {clip}{(src.loop ? " (loop)" : "")}");
                    // Paired with "shot" so the key never meets the clip entry. Any new
                    // lastOneShotTime counts as a new one-shot, even of the same clip.
                    Check((src, "shot"), src.lastOneShotTime, () => $"sound: {kv.Key} plays {shot.name} once");
                }
            }
        }

        // What a text shows: the digit sprites as digits (sprite 10 of the sheet is the decimal point), other tags left out.
        static string Plain(string s) => System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(
            s.Replace("<sprite index=10 tint=1>", "."), @"<sprite index=(\d+)[^>]*>", "$1"), "<[^>]*>", "");

        // The game's own frame an exception came from.
        static string Where(Exception e) => (e.InnerException ?? e).StackTrace?.Split('\n').Select(l => l.Trim())
            .FirstOrDefault(l => l.Contains(" in ") && l.Contains("/src/"))?.Split(" in ").Last().Split("/src/").Last() ?? "?";

        /// <summary>
        /// Names of objects whose canvas is enabled and active in the hierarchy, in dictionary
        /// order.
        /// </summary>
        IEnumerable<string> Shown() => Scene.Objects.Where(kv => kv.Value != null && kv.Value.GetComponent<Canvas>() is Canvas c && c.enabled && kv.Value.activeInHierarchy).Select(kv => kv.Key);

        /// <summary>
        /// Searches only the runtime type's own fields and public inherited ones. A private field
        /// declared on a base class is not found.
        /// </summary>
        static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

        /// <summary>
        /// Prints a snapshot without touching the watch tables, so it has no effect on what Watch
        /// reports next.
        /// </summary>
        void Show()
        {
            var level = Get<PlayerLevelManager>();
            var skill = Get<SkillSelectManager>().SelectedSkillNum;
            var meter = Get<DetectionMeterController>();
            Print($"phase {Phase}; shown: {string.Join(", ", Shown())}");
            Print($"level {level.PlayerLevel}, mana {Mana}{(level.IsOutOfMana ? " (out of mana)" : "")}, skill {skill} {Skills[skill]}, detection {meter.GetMeterValue():0.00}{(meter.HasDetected ? " (spotted)" : "")}");
            // With no best scores yet, it prints "none".
            Print($"score {Get<ArrowController>().ShotScore:0.00}; best scores: {string.Join(", ", BestScores.Select(e => $"{e.score:0.00} {Skills[e.skillIndex]}").DefaultIfEmpty("none"))}");
            // Uses the same one-shot rule as Watch; otherwise it names the source's own clip.
            string Plays(AudioSource s) => s.lastOneShotClip != null && Time.realtimeSinceStartup < s.lastOneShotTime + s.lastOneShotClip.length ? s.lastOneShotClip.name + " (once)" : s.clip.name;
            var playing = Scene.Objects.Where(kv => kv.Value != null).SelectMany(kv => kv.Value.GetComponents<AudioSource>().Where(s => s.isPlaying).Select(s => $"{kv.Key}: {Plays(s)}{(s.mute ? " (muted)" : "")} at {s.volume:0.00}"));
            // With no source playing, it prints "silent".
            Print($"audio: {string.Join("; ", playing.DefaultIfEmpty("silent"))}");
            var settings = Scene.Get<SettingsCanvasController>();
            var toggles = (ToggleButton[])Field(settings, "_muteToggleButtons");
            var mixer = (UnityEngine.Audio.AudioMixer)Field(Get<SoundController>(), "_audioMixer");
            string[] faders = { "Master", "BGM", "SFX", "UI" };
            // Pairs slider i with toggle i. A toggle not On adds "muted", and the mixer's
            // "<name>Fader" value in dB is added when GetFloat finds it.
            Print("volumes: " + string.Join(", ", faders.Select((n, i) => $"{n} {VolumeSlider(i).value:0.00}{(toggles[i].CurrentState == ToggleButton.State.On ? "" : " muted")}"
                + (mixer.GetFloat(n + "Fader", out float db) ? $" ({db:0.0} dB)" : ""))));
            var cursor = (Image)Field(Get<TouchMouseCursor>(), "_cursorImage");
            // The touch cursor's position is its image's screen centre, or "off" when the image is
            // disabled.
            Print($"window {Screen.width}x{Screen.height}, {Application.targetFrameRate} fps, vSync {QualitySettings.vSyncCount}, system cursor {(Cursor.visible ? "shown" : "hidden")} ({Cursor.lockState}), "
                + $"touch cursor {(cursor.enabled ? $"at {ScreenCenter(cursor.rectTransform).x:0},{ScreenCenter(cursor.rectTransform).y:0}" : "off")}, "
                + $"pointer effects {Object.FindObjectsOfType<PointerEffectObject>().Length}, multi-touch {(Input.multiTouchEnabled ? "on" : "off")}");
            // Reads the monster's transform from EnemyController's private field and projects it
            // through the main camera.
            var m = Camera.main.WorldToScreenPoint(((Transform)Field(Get<EnemyController>(), "_enemyTr")).position);
            // Mirrors that screen point through the screen's centre to give the bow's pull point.
            var pull = MonsterPullPoint();
            Print($"monster on screen at {m.x:0},{m.y:0}; the scope lands there when the bow is pulled to {pull.x:0},{pull.y:0}");
        }

        /// <summary>Where to pull the bow (pressed at its centre) for the scope to land on that screen point: the scope
        /// is the draw button mirrored through the bow's cross, at the screen's centre.</summary>
        public static Vector2 PullPointFor(Vector2 screenPoint) => new Vector2(Screen.width - screenPoint.x, Screen.height - screenPoint.y);

        /// <summary>The pull point that aims at the monster now.</summary>
        public Vector2 MonsterPullPoint() => PullPointFor(Camera.main.WorldToScreenPoint(((Transform)Field(Get<EnemyController>(), "_enemyTr")).position));

        #endregion
    }
}
