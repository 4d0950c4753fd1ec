// The game scene, built the way Unity's scene file would build it: one GameObject for each system that
// SceneController lists, the components and children the scripts reach beside and below them, and every
// serialized field wired by reflection. Missing art is a blank placeholder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace NocturneArcher
{
    /// <summary>
    /// Builds one scene from the game's own types: a GameObject per system, then every empty
    /// serialized field filled by reflection, then the hand placement. A new Scene is made for each
    /// build, while the tables are shared.
    /// </summary>
    public class Scene
    {
        static readonly Assembly GameAsm = typeof(SceneController).Assembly, EngineAsm = typeof(GameObject).Assembly;
        /// <summary>
        /// Maps a short type name to its type, with game types first, so a game type shadows an
        /// engine type of the same name. Nested and open generic types are left out.
        /// </summary>
        static readonly Dictionary<string, Type> TypeByName = GameAsm.GetTypes().Concat(EngineAsm.GetTypes())
            .Where(t => !t.IsGenericTypeDefinition && !t.IsNested).GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());

        // What a script GetComponents on its own object (RequireComponent is read from the attributes).
        // "Type" for every such component, "Type._field" for the object made for that field.
        static readonly Dictionary<string, string> BesideTable = new Dictionary<string, string>
        {
            ["Button"] = "Image", ["Slider"] = "Image", ["HoldButton"] = "Image",
            ["VisualEffect"] = "VFXParamChanger", ["VFXParamChanger"] = "VisualEffect", ["CanvasGroup"] = "RectTransform",
            ["UIParamChanger"] = "Image", ["ScoreSetter"] = "Image UIParamChanger", ["FadeController"] = "Image",
            ["DrawBowController"] = "DrawBtnEventHandler Button Image CanvasGroup UIParamChanger",
            ["MainCameraController"] = "Camera Animator PerlinNoiseShaker", ["ScopeCameraController"] = "Camera",
            ["ArrowController"] = "MeshRenderer", ["FrictionAuraController"] = "MeshRenderer ShaderPropertyChanger",
            ["SkipSlowMotionBtnController"] = "CanvasGroupController Button Image", ["SkipBtnController"] = "Button Image",
            ["NotificationController"] = "Image CanvasGroupController UIParamChanger", ["PointerEffectObject"] = "Image",
            ["ManaAuraPramChanger"] = "Image", ["MagicCircleController"] = "Animator NormalDissolveChanger Image",
            ["HitTextController"] = "CanvasGroupController UIParamChanger", ["HideLineController"] = "UIParamChanger",
            ["ReticleController"] = "UIParamChanger", ["SaturatedLineController"] = "UIParamChanger",
            ["DistortionWaveController"] = "Image", ["DownArrowController"] = "Image", ["UIBlinkController"] = "Image",
            ["ParticleSystemController"] = "ParticleSystem", ["SortingChanger"] = "MeshRenderer", ["SwirlController"] = "CameraBillboard",
            ["SkillIconEventHandler"] = "UIParamChanger Button", ["UIEventHandler"] = "UIParamChanger Button",
            ["VFXManaController"] = "MeshRenderer", ["RingBGVFXController"] = "VisualEffect", ["VFXLightningShot"] = "VisualEffect",
            ["VFXRaialBurstController"] = "VisualEffect", ["VFXArrowHitController"] = "VisualEffect", ["VFXEnemyHitController"] = "VisualEffect",
            ["PointerParticleController"] = "RectTransform", ["UIStretchOffsetChanger"] = "RectTransform", ["UIAnchorChanger"] = "RectTransform",
            ["UIPingPongMover"] = "RectTransform", ["SkillRingFXController"] = "RectTransform",
            ["TitlePhaseController._startTextUIPC"] = "NormalDissolveChanger",
            ["SuccessUIController._missionTextUIPC"] = "NormalDissolveChanger", ["SuccessUIController._successTextUIPC"] = "NormalDissolveChanger",
            ["FailedUIController._missionTextUIPC"] = "NormalDissolveChanger", ["FailedUIController._failedTextUIPC"] = "NormalDissolveChanger",
            ["SuccessUIController._titleBtnUIPC"] = "Button CanvasGroupController", ["SuccessUIController._continueBtnUIPC"] = "Button CanvasGroupController",
            ["FailedUIController._titleBtnUIPC"] = "Button CanvasGroupController", ["FailedUIController._continueBtnUIPC"] = "Button CanvasGroupController",
            ["RankingCanvasController._showRankingBtn"] = "CanvasGroupController", ["SettingsCanvasController._showSettingsBtn"] = "CanvasGroupController",
            ["RankingCanvasController._layoutGroupCGCtrl"] = "UIParamChanger UIStretchOffsetChanger",
            ["DrawBowController._skillBtnRUIPC"] = "Button", ["DrawBowController._skillBtnLUIPC"] = "Button",
            ["DrawBowController._pauseBtnCGCtrl"] = "Button UIParamChanger", ["DrawBowController._manaContainerCGCtrl"] = "UIParamChanger",
            ["DrawBowController._crossRT"] = "CanvasGroup UIParamChanger", ["MainCameraController._castleNameImage"] = "NormalDissolveChanger",
            ["HitTextController._textGroupCGC"] = "UIParamChanger", ["HitTextController._hitTextImages"] = "UIParamChanger",
            ["HitTextController._hitBGImage"] = "UIParamChanger", ["PointerParticleController._circleImage"] = "UIParamChanger",
            ["PointerParticleController._crossImage"] = "UIParamChanger", ["VFXLightningShot._dischargeTr"] = "MeshRenderer ShaderPropertyChanger",
            ["VFXFireShot._outsideBlazeMR"] = "ShaderPropertyChanger", ["VFXFireShot._insideBlazeMR"] = "ShaderPropertyChanger",
            ["VFXFireShot._fireDistortionSPC"] = "MeshRenderer", ["SkillSelectManager._iconContainerRT"] = "GridLayoutGroup",
            ["ArrowCourseCreator._endPosObjFarPrefab"] = "DrawChildrenMeshInstanced",
        };

        // The children a script walks (foreach over a transform, GetChild): how many and with what.
        static readonly Dictionary<string, (int count, string components)> Children = new Dictionary<string, (int, string)>
        {
            // Keyed by "Type._field" for the object made for a field, or by a type name for every
            // object of that type.
            ["SkillSelectManager._SkillRingFXContainer"] = (3, "Image UIParamChanger"),
            ["SkillSelectManager._SkillHeaderContainer"] = (3, "Image"),
            ["SkillSelectManager._iconContainerRT"] = (3, "Button Image"),
            ["DrawBowController._downArrowCGCtrl"] = (3, "DownArrowController"),
            ["SkillRingFXController"] = (3, "Image"),
            ["ArrowCourseCreator._endPosObjNearPrefab"] = (3, "MeshRenderer"),
            ["ArrowCourseCreator._endPosObjFarPrefab"] = (3, "MeshRenderer"),
        };

        // Fields that the scene file points at an object made for another field ("Type._field"), at the
        // owner itself ("self"), or at a shared object by its key.
        static readonly Dictionary<string, string> Alias = new Dictionary<string, string>
        {
            ["DrawBowController._drawBtnRT"] = "self", ["DrawBowController._drawBtnImg"] = "self", ["DrawBowController._drawBtnUIPC"] = "self",
            ["DrawBowController._skillIconContainerRT"] = "SkillSelectManager._iconContainerRT",
            ["DrawBowController._skillBtnRUIPC"] = "SkillSelectManager._skillSelectBtnR",
            ["DrawBowController._skillBtnLUIPC"] = "SkillSelectManager._skillSelectBtnL",
            ["SceneController._skipBtnController"] = "skipButton",
            ["ScopeCameraController._screenToWorldCamera"] = "mainCameraController",
            ["ArrowController._enemyEyeTr"] = "EnemyController._eyeballTr",
            ["ArrowController._meshInsideChecker"] = "ArrowController._mountainMesh", // the checker sits on the mountain
            ["TitlePhaseController._firstTitleCanvas"] = "titleCanvas", ["TitlePhaseController._secondTitleCanvas"] = "titleCanvasSecond",
            ["arrowTr"] = "arrowController", ["playerTr"] = "mainCameraController",
            ["pauseCanvasCGC"] = "pauseCanvas", ["pauseBGCanvasCGC"] = "pauseBGCanvas", // the pause canvases' fades
        };

        // Field keys shared across scripts although their type is an engine type: the scene's one monster, one spline...
        static readonly HashSet<string> SharedKeys = new HashSet<string>
        { "enemyTr", "arrowStartObjTr", "splineContainer", "scopeContainerRT", "eyeballTr", "directionalLight", "mountainMesh", "zoomTargetUI", "scopeGroupRT", "scopeMaskRT", "rayShooter", "bodyContainerTr", "frontWall", "playerGround", "cursorImage" };

        // Where an object goes in the hierarchy when it is not a UI element (those go under their owner's canvas).
        static readonly Dictionary<string, string> Under = new Dictionary<string, string>
        {
            ["rayShooter"] = "scopeCameraController", ["scopeCameraController"] = "mainCameraController",
            ["eyeballTr"] = "enemyTr", ["bodyContainerTr"] = "enemyTr",
            ["zoomTargetUI"] = "scopeContainerRT", ["cursorImage"] = "canvas", ["scopeGroupRT"] = "scopeContainerRT", ["scopeMaskRT"] = "scopeGroupRT",
        };

        // How many elements an empty list or array gets: three (the three skills) unless said here.
        // The designer's values, where the code has no initializer and a job needs one.
        static readonly Dictionary<string, int> ListLength = new Dictionary<string, int>
        {
            ["scoreSetterList"] = 10, // the ranking's rows: ScoreManager keeps ten (job 12)
            ["trails"] = 4, // the wind arrow's four trails, two on each trail container (job 7 with wind)
            ["bottomVertices"] = 4, ["topVertices"] = 4, // the camera frustum's four sides (PolygonalFrustum._sideCount)
        };
        /// <summary>
        /// These replace whatever the field holds, even when it is already set.
        /// </summary>
        static readonly Dictionary<string, object> Designer = new Dictionary<string, object>
        {
            ["TouchMouseCursor._enabled"] = true, // the touch cursor is on in the scene (job 14)
            ["FloatTextFormatter._decimalPlaces"] = 1, // scores read with one decimal, as the ranking keeps them (jobs 7, 12)
            ["ToggleButton._defaultEnabled"] = true, // the mute toggles start on, as their saved state does (job 13)
            ["TextController._textList"] = new List<string> { "(prologue line 1)", "(prologue line 2)", "(prologue line 3)" }, // the prologue's three lines: placeholders for the missing text (job 2)
        };

        /// <summary>
        /// Each part becomes a child of the model carrying a CubismPart with that id.
        /// </summary>
        static readonly string[] ElfParts = { "PartSweat", "RightArm", "PartRightDeltoid", "PartRightCape", "PartBowStringPull", "ArrowPart", "RightArmRelease",
            "PartReleaseUpperArm", "PartBowStringStraight", "RightArmSuccess", "PartSuccessRightCape", "PartBowStringStraightSuccess" };
        /// <summary>
        /// Each parameter gets the range -30 to 30.
        /// </summary>
        static readonly string[] ElfParameters = { "ParamBodyAngleX", "ParamBodyAngleY", "ParamHeadX", "ParamHeadY", "ParamLeftArmAngleY", "ParamRelease" };

        /// <summary>
        /// One component per system type. Get falls back to a search of the scene for types not
        /// listed here.
        /// </summary>
        public readonly Dictionary<Type, Component> Systems = new Dictionary<Type, Component>();
        /// <summary>
        /// Every object made, by name, matched in any case.
        /// </summary>
        public readonly Dictionary<string, GameObject> Objects = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Scene-level objects by key, which is the field name without its underscore. These keys
        /// are case-sensitive.
        /// </summary>
        readonly Dictionary<string, GameObject> _shared = new Dictionary<string, GameObject>();
        readonly HashSet<GameObject> _sceneLevel = new HashSet<GameObject>();
        /// <summary>
        /// A queue, because wiring adds components that also need wiring; Make drains it until it
        /// is empty.
        /// </summary>
        readonly Queue<Component> _toWire = new Queue<Component>();
        readonly Dictionary<Type, int> _refNames;
        readonly HashSet<Type> _controllers;
        Camera _uiCamera;
        Transform _uiCanvas, _assets;

        Scene()
        {
            // A game type the scripts refer to under one or two field names is shared by that name (a panel, a formatter);
            // under more it is a widget that every field gets its own of.
            var refs = GameAsm.GetTypes().Where(t => typeof(MonoBehaviour).IsAssignableFrom(t)).SelectMany(Fields)
                .Select(f => (t: Elem(f.FieldType) ?? f.FieldType, n: f.Name)).Distinct().GroupBy(x => x.t).ToList();
            // Counts distinct field names per type across all scripts. A type held as _a in one
            // script and _b in two others counts 2, so it is shared.
            _refNames = refs.ToDictionary(g => g.Key, g => g.Count());
            // A game type every script names as a controller, manager or setting is one object, whatever the field's name.
            // (unless one script holds two of them, as DrawBowController does the scope's and the main mana counters).
            _controllers = refs.Where(g => g.Key.Assembly == GameAsm && g.All(x => Regex.IsMatch(x.n, "(Controller|Ctrl|Manager|Setting|Changer)$"))).Select(g => g.Key).ToHashSet();
            // A script with two fields of one type needs two objects, so that type is no
            // controller.
            foreach (var t in GameAsm.GetTypes().Where(t => typeof(MonoBehaviour).IsAssignableFrom(t)))
                foreach (var twice in Fields(t).GroupBy(f => f.FieldType).Where(g => g.Count() > 1)) _controllers.Remove(twice.Key);
        }

        public T Get<T>() where T : Component => Systems.TryGetValue(typeof(T), out var c) ? (T)c : Object.FindObjectOfType<T>();

        /// <summary>
        /// Constructs, makes and returns the scene between the begin and end of the build.
        /// </summary>
        public static Scene Build()
        {
            EngineLoop.BeginSceneBuild();
            var s = new Scene();
            s.Make();
            EngineLoop.EndSceneBuild();
            return s;
        }

        /// <summary>
        /// The order matters. The UI camera comes before any canvas, since Dress gives each canvas
        /// that camera, and the UI canvas before the systems that go under it. Every system is
        /// registered before wiring so Resolve finds it. Under runs after wiring, when those
        /// objects exist, and Place runs last, on wired fields.
        /// </summary>
        void Make()
        {
            RenderSettings.skybox = new Material { name = "Skybox" }; // the scene's lighting settings: a blank sky
            // Place puts the monster, the ground and the forest on layers 8, 9 and 11, and the
            // watcher reads a landing by them.
            LayerMask.SetLayerName(8, "Enemy"); LayerMask.SetLayerName(9, "Ground"); LayerMask.SetLayerName(11, "Forest");
            _assets = new GameObject("Assets").transform; // prefabs live here, out of the scene's play
            // Anything under an inactive object is inactive in the hierarchy, so prefabs made here
            // do not run.
            _assets.gameObject.SetActive(false);
            NewObject("EventSystem", null, typeof(UnityEngine.EventSystems.EventSystem));
            var cam = NewObject("UICamera", null, typeof(Camera));
            cam.transform.position = new Vector3(0f, -1000f, 0f);
            _uiCamera = cam.GetComponent<Camera>();
            _uiCanvas = NewObject("UI", null, typeof(Canvas)).transform;

            // The systems: SceneController's fields. A type it names once is a system every field of that type gets.
            var sc = NewObject("SceneController", null, typeof(SceneController)).GetComponent<SceneController>();
            // Registered before its fields are made, so fields that name SceneController get this
            // one.
            Systems[typeof(SceneController)] = sc;
            _sceneLevel.Add(sc.gameObject);
            // List and array fields are left to the wiring of SceneController.
            var fields = Fields(typeof(SceneController)).Where(f => Elem(f.FieldType) == null).ToList();
            // Types named by exactly one field.
            var once = fields.GroupBy(f => f.FieldType).Where(g => g.Count() == 1).Select(g => g.Key).ToHashSet();
            once.Remove(typeof(HoldButton)); // a widget: the pause panel's back-to-title button; the ranking's reset is another
            // These types get one object per field, named by the field.
            _controllers.RemoveWhere(t => fields.Count(f => f.FieldType == t) > 1); // several in the scene (post effects, fades): by name
            foreach (var f in fields)
            {
                string key = Key(f);
                // An aliased key must already be in _shared, made by an earlier field, or this
                // throws.
                GameObject go = Alias.TryGetValue("SceneController." + f.Name, out var a) ? _shared[a] : NewObject(key, null, f.FieldType);
                // UI objects with no canvas of their own go under the UI canvas.
                if (go.transform is RectTransform && go.transform.parent == null && go.GetComponent<Canvas>() == null) go.transform.SetParent(_uiCanvas, false);
                _shared[key] = go;
                _sceneLevel.Add(go);
                var c = Pick(go, f.FieldType) as Component;
                // Engine types are never systems, even when named once.
                if (once.Contains(f.FieldType) && f.FieldType.Assembly == GameAsm) Systems[f.FieldType] = c;
            }
            foreach (var t in new[] { typeof(PointerEffectController), typeof(PointerParticleController), typeof(TouchMouseCursor), typeof(SafeFixedWindowSize), typeof(SystemSettings) })
            {
                // The key is the type name with a lower-case first letter: TouchMouseCursor gives
                // "touchMouseCursor".
                var key = char.ToLower(t.Name[0]) + t.Name.Substring(1);
                GameObject go;
                // This needs "pointerEffectCanvas" from SceneController's fields above.
                if (t == typeof(PointerEffectController)) Add(go = _shared["pointerEffectCanvas"], t); // it is the pointer effects' canvas
                else go = NewObject(key, null, t);
                if (go.transform is RectTransform && go.GetComponent<Canvas>() == null) go.transform.SetParent(_uiCanvas, false);
                _shared[key] = go;
                _sceneLevel.Add(go);
                Systems[t] = go.GetComponent(t);
            }

            while (_toWire.Count > 0) Wire(_toWire.Dequeue());
            // Both ends must exist; if either is missing, the object stays where it is.
            foreach (var kv in Under) if (_shared.TryGetValue(kv.Key, out var child) && _shared.TryGetValue(kv.Value, out var parent)) child.transform.SetParent(parent.transform, false);
            // A shader property changer works on the renderer or, failing one, the UI graphic beside it.
            foreach (var go in Objects.Values.ToArray())
                if (go.GetComponent<ShaderPropertyChanger>() != null && go.GetComponent<Renderer>() == null && go.GetComponent<Graphic>() == null) Add(go, typeof(Image));

            // The result screens' title and continue buttons are the ones SceneController listens to.
            Set(sc, "_titleButtons", new[] { Btn("SuccessUIController._titleBtnUIPC"), Btn("FailedUIController._titleBtnUIPC") });
            Set(sc, "_continueButtons", new[] { Btn("SuccessUIController._continueBtnUIPC"), Btn("FailedUIController._continueBtnUIPC") });
            // Runs last because it reads wired fields.
            Place();
        }

        // The designer's placement of what the shot needs: the monster, the ground, the forest, the bow.
        void Place()
        {
            var enemy = _shared["enemyTr"];
            enemy.transform.position = new Vector3(42f, 105f, 231f); // EnemyController's starting position
            enemy.transform.rotation = Quaternion.Euler(25f, 202.5f, 0f);
            enemy.layer = 8;
            enemy.AddComponent<SphereCollider>().radius = 5f; // the Medusa and her snakes
            var ground = new GameObject("Ground") { layer = 9 };
            var box = ground.AddComponent<BoxCollider>();
            // The box spans y from -100 to 0, so the ground's top is at y 0, and it reaches 2500
            // units each way from the centre.
            box.center = new Vector3(0f, -50f, 0f); box.size = new Vector3(5000f, 100f, 5000f);
            var forest = _shared["mountainMesh"]; // the wooded mountain left of the monster
            forest.layer = 11;
            forest.transform.position = new Vector3(-60f, 0f, 300f);
            forest.AddComponent<SphereCollider>().radius = 70f;
            var wall = _shared["frontWall"]; // the rock the player hides behind: the monster's look at her stops on it, not on the ground behind
            wall.transform.position = new Vector3(0f, 60f, 12f);
            wall.AddComponent<SphereCollider>().radius = 10f;
            var start = _shared["arrowStartObjTr"].transform;
            start.position = new Vector3(0f, 59.6f, 0f);
            // The arrow starts where its start marker is.
            Systems[typeof(ArrowController)].transform.position = start.position;
            ((RectTransform)Systems[typeof(DrawBowController)].transform).anchoredPosition = new Vector2(0f, -300f); // the bow's grip, below the cross
            // The tag makes Camera.main return this camera, which Show and the pull point use.
            Get<MainCameraController>().gameObject.tag = "MainCamera";
            // The pause button's onClick, as the scene file sets it: the ranking and settings buttons come up in the battle (job 12).
            ((Component)Get(typeof(DrawBowController), "_pauseBtnCGCtrl")).GetComponent<Button>().onClick.AddListener(() =>
            { Get<RankingCanvasController>().ShowRankingButton(0f, 0.1f); Get<SettingsCanvasController>().ShowSettingsButton(0f, 0.1f); });
            var enemyAnimator = (Animator)Get(typeof(EnemyController), "_animator");
            // The monster's idle motions: "X?_Yddd" starts in pose X, ends in pose Y, and is reached by the trigger "Yddd".
            enemyAnimator.runtimeAnimatorController = Controller("Medusa", "A0_A000", "A1_B000", "B0_C000", "C0_D000", "D0_E000", "E0_F000", "F0_G000", "G0_A001");
            // Each idle motion lasts 3 s, so the monster changes pose at most every 3 s.
            foreach (var clip in enemyAnimator.runtimeAnimatorController.animationClips) clip.length = 3f;
            enemyAnimator.runtimeAnimatorController.behaviours.Add(new EnemyAnimStateController());
            var animator = Get<MainCameraController>().GetComponent<Animator>();
            animator.runtimeAnimatorController = Controller("MainCamera", "MainCameraOnPrologue", "MainCameraOnDetection");
            // The clip lasts PrologueLength, 30 s, so the last event at 28 s falls inside it.
            animator.runtimeAnimatorController.animationClips[0].length = PrologueLength;
            Set(Get<MainCameraController>(), "_cameraPrologueAnim", animator.runtimeAnimatorController.animationClips[0]);
        }

        // The prologue clip's animation events (the stand-in's Animator plays no events): the designer's timeline of the
        // camera's prologue, calling MainCameraController's "for Timeline control" methods as the clip plays.
        public const float PrologueLength = 30f;
        /// <summary>
        /// Kept in time order, so events that fall in one frame fire in the order listed.
        /// </summary>
        static readonly (float time, string method, object arg)[] Prologue =
        {
            (0.5f, "PlayPrologueWindBGM", null), (1f, "ShowText", 0), (5f, "HideText", null), (6f, "PlayPrologueForestBGM", null),
            (7f, "ShowCastleName", null), (10f, "HideCastleName", null), (11f, "ShowText", 1), (15f, "HideText", null),
            (16f, "StopElfAnimation", null), (17f, "SetEnemyPrologueAnim", null), (18f, "ShowSwirl", null), (21f, "ShowText", 2),
            (24f, "HideText", null), (25f, "HideSwirl", null), (26f, "PlayElfAnimation", null), (28f, "HidePrologueUI", null),
        };
        /// <summary>
        /// Stays -1 while the prologue is not playing, so playing it again fires every event again.
        /// </summary>
        float _prologueTime = -1f;

        /// <summary>Fires the animation events the camera's clip passed this frame.</summary>
        public void Animate()
        {
            var cam = Get<MainCameraController>();
            var animator = cam.GetComponent<Animator>();
            var state = animator.GetCurrentAnimatorStateInfo(0);
            // Seconds into the clip: normalized time 0.5 of a 30 s clip is 15 s.
            float now = animator.enabled && state.IsName("MainCameraOnPrologue") ? state.normalizedTime * state.length : -1f;
            // An event fires once, in the first frame whose time reaches it, meaning it lies
            // between the last frame's time (exclusive) and this one's (inclusive).
            foreach (var (time, method, arg) in Prologue)
                if (_prologueTime < time && time <= now)
                    try { cam.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                        .Invoke(cam, arg == null ? null : new[] { arg }); }
                    catch (TargetInvocationException e) { EngineLoop.Errors.Add(e.InnerException); }
            _prologueTime = now;

            // The monster's controller: a set trigger moves to the state of that name once the current clip is over.
            var ea = (Animator)Get(typeof(EnemyController), "_animator");
            var info = ea.GetCurrentAnimatorStateInfo(0);
            // Waits while a clip plays and has not reached its end; with no clip it goes on at
            // once.
            if (!ea.enabled || ea.GetCurrentAnimatorClipInfo(0).Length > 0 && info.normalizedTime < 1f) return;
            // The trigger is the clip name from its fourth character, so "A1_B000" is reached by
            // "B000". The first set trigger in clip order wins and is reset as it is used.
            foreach (var clip in ea.runtimeAnimatorController.animationClips)
                if (ea.GetBool(clip.name.Substring(3))) { ea.ResetTrigger(clip.name.Substring(3)); ea.Play(clip.name, 0, 0f); break; }
        }

        static RuntimeAnimatorController Controller(string name, params string[] clips)
            => new RuntimeAnimatorController { name = name, animationClips = clips.Select(c => new AnimationClip { name = c }).ToArray() };

        /// <summary>
        /// Takes "Type._field", and the type must be a registered system.
        /// </summary>
        Button Btn(string field) => ((Component)Get(TypeByName[field.Split('.')[0]], field.Split('.')[1])).GetComponent<Button>();

        /// <summary>
        /// Throws KeyNotFoundException when the type is not in Systems.
        /// </summary>
        object Get(Type system, string field) => system.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(Systems[system]);

        static void Set(object o, string field, object v) => o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(o, v);

        #region Wiring

        /// <summary>
        /// Walks up base classes while they are the game's own, and keeps what Unity would
        /// serialize: instance fields that are public or [SerializeField], not readonly, not
        /// [NonSerialized].
        /// </summary>
        static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (; t != null && t.Assembly == GameAsm; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                        yield return f;
        }

        /// <summary>
        /// "_enemyTr" gives "enemyTr".
        /// </summary>
        static string Key(FieldInfo f) => f.Name.TrimStart('_');

        /// <summary>
        /// Only arrays and List&lt;T&gt; count as lists; anything else gives null.
        /// </summary>
        static Type Elem(Type t) => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        /// <summary>
        /// Also true for destroyed Unity objects, through Unity's equality.
        /// </summary>
        static bool IsNull(object v) => v == null || v is Object o && o == null;

        static bool IsRef(Type t) => typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject);

        void Wire(Component c)
        {
            foreach (var f in Fields(c.GetType())) WireField(c, f);
        }

        /// <summary>
        /// One rule per field, where the first match wins: a designer value, then a list, then an
        /// empty slot, then a curve with no keys, which becomes the line from (0,0) to (1,1). Other
        /// set fields keep what the code gave them.
        /// </summary>
        void WireField(Component c, FieldInfo f)
        {
            if (c is SceneController && (f.Name == "_titleButtons" || f.Name == "_continueButtons")) return; // linked below
            var t = f.FieldType;
            object v = f.GetValue(c);
            if (Designer.TryGetValue(c.GetType().Name + "." + f.Name, out var d)) v = d;
            else if (Elem(t) is Type e) v = FillList(c, f, v, t, e);
            else if (IsNull(v)) v = Value(c, f, t, Key(f), v);
            else if (v is AnimationCurve curve && curve.length == 0) v = Linear();
            f.SetValue(c, v);
        }

        // What a serialized slot holds in the scene when the code left it empty.
        object Value(Component owner, FieldInfo f, Type t, string key, object v)
        {
            if (IsRef(t)) return Resolve(owner, f, t, key);
            if (typeof(Object).IsAssignableFrom(t)) return Asset(t, key);
            if (t == typeof(AnimationCurve)) return Linear();
            // Strings and structs stay as they are.
            if (t.IsClass && t != typeof(string) && t.GetConstructor(Type.EmptyTypes) != null) return Activator.CreateInstance(t); // UnityEvent, Gradient, [Serializable] classes
            return v;
        }

        object FillList(Component owner, FieldInfo f, object v, Type t, Type e)
        {
            // Existing elements are kept, and only null ones are filled.
            var items = new List<object>();
            if (v is IEnumerable en) foreach (var x in en) items.Add(x);
            int n = e == typeof(AnimationCurve) ? 16 // curve lists reach every curveIndex the callers pass
                : items.Count > 0 ? items.Count : ListLength.TryGetValue(Key(f), out var l) ? l : 3;
            while (items.Count < n) items.Add(e.IsValueType && e != typeof(Color) ? Activator.CreateInstance(e) : null);
            // Each element gets the key "field.index", for example "trails.2". Missing colours
            // become white.
            for (int i = 0; i < items.Count; i++)
                if (IsNull(items[i])) items[i] = e == typeof(Color) ? Color.white : Value(owner, f, e, Key(f) + "." + i, items[i]);
            if (t.IsArray) { var a = Array.CreateInstance(e, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); return a; }
            var list = (IList)Activator.CreateInstance(t);
            foreach (var x in items) list.Add(x);
            return list;
        }

        static AnimationCurve Linear() => AnimationCurve.Linear(0f, 0f, 1f, 1f);

        /// <summary>
        /// Tried in order: an alias, the shared object of that key, a system, the scene's one
        /// controller of that type, and finally a new object.
        /// </summary>
        Object Resolve(Component owner, FieldInfo f, Type t, string key)
        {
            string own = owner.GetType().Name + "." + f.Name;
            // The owner's "Type._field" entry wins over a plain key entry.
            if (Alias.TryGetValue(own, out var a) || Alias.TryGetValue(key, out a))
            {
                if (a == "self") return Pick(owner.gameObject, t);
                // When aliased to another system's field, that field is wired first if it is
                // empty, so both point at one object.
                if (a.Contains('.'))
                {
                    var parts = a.Split('.');
                    var sys = Systems[TypeByName[parts[0]]];
                    var sf = sys.GetType().GetField(parts[1], BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    if (IsNull(sf.GetValue(sys))) WireField(sys, sf);
                    return Pick(((Component)sf.GetValue(sys)).gameObject, t);
                }
                if (_shared.TryGetValue(a, out var target)) return Pick(target, t);
            }
            // A scene-level owner, a canvas or a shared key may reuse a shared object; a widget
            // always gets its own.
            bool sceneLevel = _sceneLevel.Contains(owner.gameObject) || t == typeof(Canvas) || SharedKeys.Contains(key);
            // Reused only if the shared object carries the type, or the field wants a GameObject
            // or Transform.
            if (sceneLevel && _shared.TryGetValue(key, out var go) && (t == typeof(GameObject) || typeof(Transform).IsAssignableFrom(t) || go.GetComponent(t) != null))
                return Pick(go, t);
            if (Systems.TryGetValue(t, out var system)) return Pick(system.gameObject, t);
            if (sceneLevel && _controllers.Contains(t) && _shared.Values.FirstOrDefault(o => o.GetComponent(t) != null) is GameObject one) return Pick(one, t);

            // Keys containing "Prefab" go under the inactive assets, and other keys under their
            // Under entry when both ends exist.
            var parent = key.Contains("Prefab") ? _assets : Under.TryGetValue(key, out var u) && _shared.TryGetValue(u, out var p) ? p.transform : null;
            var made = NewObject(key, owner, t, parent);
            if (t == typeof(RectTransform)) Add(made, typeof(Image)); // a UI element of the design, drawn by an image
            Beside(made, own);
            if (Children.TryGetValue(own, out var kids)) MakeChildren(made, kids);
            // UI left unparented goes under its owner's canvas, or else the UI canvas.
            if (made.transform is RectTransform && parent == null && made.GetComponent<Canvas>() == null) made.transform.SetParent(UiParent(owner), false);
            // What a scene-level object (a system, or one shared by name) refers to is scene-level too, so shared by
            // its name; what a widget or a list element refers to is its own.
            bool shared = t == typeof(Canvas) || SharedKeys.Contains(key) || t.Assembly == GameAsm && _refNames.TryGetValue(t, out int names) && names <= 2;
            // List elements, which have a dotted key, are never shared.
            if (shared && sceneLevel && !key.Contains('.')) { _shared[key] = made; _sceneLevel.Add(made); }
            return Pick(made, t);
        }

        Transform UiParent(Component owner)
        {
            var canvas = owner != null ? owner.GetComponentInParent<Canvas>() : null;
            return canvas != null ? canvas.transform : _uiCanvas;
        }

        Object Pick(GameObject go, Type t) => t == typeof(GameObject) ? go : Add(go, t);

        /// <summary>
        /// Fields of systems and controllers are named by the key alone, and others by the owner's
        /// name and the key, as in "x.key". On a clash, the owner's type without "Controller" is
        /// tried, then "key#2", "key#3" and on.
        /// </summary>
        GameObject NewObject(string key, Component owner, Type t, Transform parent = null)
        {
            // What a system or controller refers to is named by its field (or the owner's type and field when taken); other parts after their owner.
            string name = owner != null && !Systems.ContainsValue(owner) && !_controllers.Contains(owner.GetType()) ? owner.gameObject.name + "." + key : key;
            if (Objects.ContainsKey(name) && owner != null) name = owner.GetType().Name.Replace("Controller", "") + "." + key;
            for (int i = 2; Objects.ContainsKey(name); i++) name = key + "#" + i;
            var go = new GameObject(name);
            Objects[name] = go;
            // Parented before any component is added.
            if (parent != null) go.transform.SetParent(parent, false);
            Add(go, t);
            // A type listed in Children gets its children wherever it is made.
            if (Children.TryGetValue(t.Name, out var kids)) MakeChildren(go, kids);
            return go;
        }

        void MakeChildren(GameObject go, (int count, string components) kids)
        {
            for (int i = 0; i < kids.count; i++)
            {
                // Children are named "parent.0", "parent.1" and on, each a plain Transform plus
                // the listed components.
                var child = NewObject(go.name + "." + i, null, typeof(Transform), go.transform);
                foreach (var n in kids.components.Split(' ')) Add(child, TypeByName[n]);
            }
        }

        void Beside(GameObject go, string key)
        {
            if (!BesideTable.TryGetValue(key, out var names)) return;
            foreach (var n in names.Split(' '))
                if (!(typeof(Graphic).IsAssignableFrom(TypeByName[n]) && go.GetComponent<Graphic>() != null)) Add(go, TypeByName[n]); // one graphic an object
        }

        /// <summary>
        /// Returns the existing component when there is one, so adding a type twice gives the same
        /// component.
        /// </summary>
        Component Add(GameObject go, Type t)
        {
            if (t == typeof(GameObject)) return null;
            if (t == typeof(Transform)) return go.transform;
            // An abstract type cannot be added: Renderer becomes MeshRenderer, Collider becomes
            // SphereCollider, TMP_Text becomes a UGUI text, and anything else becomes an Image.
            if (t.IsAbstract) t = t == typeof(Renderer) ? typeof(MeshRenderer) : t == typeof(Collider) ? typeof(SphereCollider) : t.Name == "TMP_Text" ? typeof(TMPro.TextMeshProUGUI) : typeof(Image);
            var have = go.GetComponent(t);
            if (have != null) return have;
            // Required components go on first, each through Add, so their own needs and wiring
            // follow.
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 }) if (req != null) Add(go, req);
            var c = go.AddComponent(t);
            // Beside entries follow, keyed by type name.
            Beside(go, t.Name);
            Dress(c);
            // Only game scripts are wired, while engine components keep the slots Dress gives
            // them.
            if (t.Assembly == GameAsm) _toWire.Enqueue(c);
            if (c is Live2D.Cubism.Core.CubismModel) // the elf model's parts and parameters, by the ids the game looks up
            {
                foreach (var id in ElfParts) { var p = NewObject(go.name + "." + id, null, typeof(Live2D.Cubism.Core.CubismPart), go.transform); p.GetComponent<Live2D.Cubism.Core.CubismPart>().Id = id; }
                foreach (var id in ElfParameters) { var p = NewObject(go.name + "." + id, null, typeof(Live2D.Cubism.Core.CubismParameter), go.transform); var cp = p.GetComponent<Live2D.Cubism.Core.CubismParameter>(); cp.Id = id; cp.MinimumValue = -30f; cp.MaximumValue = 30f; }
            }
            return c;
        }

        // The engine components' own slots, as the scene file fills them.
        void Dress(Component c)
        {
            switch (c)
            {
                // Every canvas renders through the UI camera, so ScreenCenter maps its elements
                // with that camera.
                case Canvas canvas: canvas.renderMode = RenderMode.ScreenSpaceCamera; canvas.worldCamera = _uiCamera; break;
                // Each image gets its own material, named after the object, so changing one
                // image's material leaves the others alone.
                case Image img: img.material = new Material { name = c.gameObject.name }; break;
                // Two materials, "name" and "name.1", for scripts that use index 1.
                case Renderer r: r.materials = new[] { new Material { name = c.gameObject.name }, new Material { name = c.gameObject.name + ".1" } }; break;
                case Volume v: v.sharedProfile = (VolumeProfile)Asset(typeof(VolumeProfile), c.gameObject.name); break;
            }
        }

        // A blank placeholder for missing art: clips last a few seconds, profiles hold every volume effect.
        static Object Asset(Type t, string key)
        {
            Object a;
            // Three seconds long.
            if (t == typeof(AudioClip)) a = new AudioClip(key, 3f);
            else if (t == typeof(VolumeProfile))
            {
                var p = new VolumeProfile();
                // One of each concrete volume effect, so any effect a script asks the profile for
                // is there.
                foreach (var vt in EngineAsm.GetTypes().Where(x => typeof(VolumeComponent).IsAssignableFrom(x) && !x.IsAbstract))
                    p.components.Add((VolumeComponent)Activator.CreateInstance(vt));
                a = p;
            }
            else a = (Object)Activator.CreateInstance(t);
            // Named by its key, so a placeholder tells where it was made.
            a.name = key;
            return a;
        }

        #endregion
    }
}
