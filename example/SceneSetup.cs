// The engine's part of the start: composes the game's scenes in code, as the stand-in for Unity's scene files.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Solitaire.Data;
using Solitaire.Friends.Controller;
using Solitaire.Game.Controller;
using Solitaire.Global.Controller;
using Solitaire.Global.View;
using Solitaire.Leaderboard.Controller;
using Solitaire.Login.Controller;
using Solitaire.MainMenu.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Each scene is built on demand: a root GameObject gets the controller and one child per
    /// state, then Fill walks every serialized field, creating objects for empty references and
    /// hooking buttons and toggles to methods found by name.
    /// </summary>
    public static class SceneSetup
    {
        /// <summary>
        /// Element counts for null array fields of these names; any other array of GameObjects,
        /// Components or Colors gets RoomDefaultParams.Bets.Length elements.
        /// </summary>
        static readonly Dictionary<string, int> ArraySizes = new Dictionary<string, int>
        {
            { "TableauPileViews", 7 }, { "CardPlaces", 4 }, { "foundationCards", 4 }, { "images", 4 },
            { "BuyCoinsButtons", Solitaire.IAP.IAPComponent.Quantities.Length },
        };

        // Components the scene files put on some buttons beside the Button.
        static readonly Dictionary<string, Type> ButtonExtras = new Dictionary<string, Type>
        {
            { "GetCoinsButton", typeof(RewardedButton) }, { "FreeCoinsButton", typeof(RewardedButton) },
        };

        // Buttons whose scene onClick also calls the scene's GameState.
        static readonly Dictionary<string, string> GameActions = new Dictionary<string, string>
        {
            { "UndoButton", "Undo" }, { "MagicButton", "DoMagic" }, { "HintButton", "Hint" },
        };

        // Where the game scene puts its top row (stock, foundation) above the piles; array elements stand side by side.
        static readonly Dictionary<string, Vector3> Places = new Dictionary<string, Vector3>
        {
            { "StockWasteView", new Vector3(0, 200, 0) }, { "FoundationView", new Vector3(300, 200, 0) },
        };

        // Plain values the scene files give to serialized fields (the loader's pulse).
        static readonly Dictionary<string, object> Values = new Dictionary<string, object>
        {
            { "startScale", Vector3.one }, { "endScale", new Vector3(1.3f, 1.3f, 1) }, { "halfDuration", 0.4f }, { "delay", 0.1f },
        };

        /// <summary>
        /// In each call the first type is the root's controller and the rest become its SceneStates
        /// in this order; GameScene lists GameState first because Build hooks up the magnet toggle
        /// only when states[0] is a GameState.
        /// </summary>
        public static void RegisterAll()
        {
            Register(Scenes.ProfileScene, typeof(StateController), typeof(LoginState), typeof(NotificationState));
            Register(Scenes.MenuScene, typeof(StateControllerWithInvitation), typeof(MainMenuState), typeof(StoreState),
                typeof(RulesState), typeof(OfferState), typeof(NotificationState), typeof(InvitationState));
            Register(Scenes.GameScene, typeof(GameController), typeof(GameState), typeof(PauseState), typeof(SingleWinState),
                typeof(PlayerSearchState), typeof(OnlineEndState), typeof(NotificationState), typeof(InvitationState));
            Register(Scenes.LeaderboardScene, typeof(StateControllerWithInvitation), typeof(LeaderboardState),
                typeof(NotificationState), typeof(InvitationState));
            Register(Scenes.FriendsScene, typeof(StateControllerWithInvitation), typeof(FriendsState), typeof(VKFriendsState),
                typeof(FriendWaitingState), typeof(NotificationState), typeof(InvitationState));
        }

        static void Register(string name, Type controller, params Type[] states)
        {
            // Nothing is built yet: EngineHost decides when to call the closure, and each call
            // builds a new set of objects.
            EngineHost.RegisterScene(name, () => Build(name, controller, states));
        }

        static void Build(string name, Type controllerType, Type[] stateTypes)
        {
            var root = new GameObject(name);
            // The root is kept inactive until every field is filled, so in Unity's model the
            // components' Awake and OnEnable run only once the whole scene is in place.
            root.SetActive(false);
            // Holds one component per type, which later fields of that exact type reuse; it starts
            // with the states so that views referring to a state get the scene's own.
            var shared = new Dictionary<Type, Component>();
            var controller = root.AddComponent(controllerType);
            var states = new State[stateTypes.Length];
            for (int i = 0; i < stateTypes.Length; i++)
            {
                var go = new GameObject(stateTypes[i].Name);
                go.transform.SetParent(root.transform);
                states[i] = (State)go.AddComponent(stateTypes[i]);
                shared[stateTypes[i]] = states[i];
            }
            // The field is looked up on StateController itself, which finds it even if it is
            // private there and the controller is a subclass.
            typeof(StateController).GetField("SceneStates", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, states);
            if (name == Scenes.ProfileScene)
            {
                var screen = new GameObject("ScreenManager");
                screen.SetActive(false);
                Fill(screen.AddComponent<ScreenManager>(), shared);
                screen.SetActive(true);
            }
            if (name == Scenes.MenuScene)
            {
                var version = new GameObject("VersionText");
                version.transform.SetParent(root.transform);
                version.AddComponent<VersionText>();
            }
            foreach (var state in states)
                Fill(state, shared);
            // The game scene's magnet toggle switches the auto-magnet, as its onValueChanged would.
            if (states[0] is GameState game)
                game.GameView.MenuView.MagnetButton.onValueChanged.AddListener(v => game.AutoMagnetComponent.AutoMagnet = v);
            root.SetActive(true);
        }

        /// <summary>
        /// Yields public fields and those marked SerializeField, declared on the type and on each
        /// base below MonoBehaviour; querying each level with DeclaredOnly reaches private base
        /// fields and lists each field once.
        /// </summary>
        static IEnumerable<FieldInfo> SceneFields(Type type)
        {
            for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                        yield return f;
        }

        /// <summary>
        /// Handles each field in one of three ways: a null array of scene objects or Colors is
        /// created and filled, an empty single reference is reused from shared or created, and a
        /// field named in Values gets that value if its type matches exactly; after that, toggles
        /// and buttons are hooked up.
        /// </summary>
        static void Fill(Component owner, Dictionary<Type, Component> shared)
        {
            foreach (var f in SceneFields(owner.GetType()))
            {
                var t = f.FieldType;
                if (t.IsArray && f.GetValue(owner) == null)
                {
                    var e = t.GetElementType();
                    if (!IsSceneType(e) && e != typeof(Color))
                        continue;
                    int size = ArraySizes.TryGetValue(f.Name, out var s) ? s : Solitaire.Network.Property.RoomDefaultParams.Bets.Length;
                    var arr = Array.CreateInstance(e, size);
                    for (int i = 0; i < size; i++)
                        arr.SetValue(e == typeof(Color) ? Color.white : Create(e, owner, f.Name + i, shared, new Vector3(i * 100, 0, 0)), i);
                    f.SetValue(owner, arr);
                }
                else if (IsSceneType(t) && (f.GetValue(owner) as UnityEngine.Object) == null)
                {
                    // Only states are in shared, so every other component field gets its own new
                    // object; Places sets where it goes, e.g. FoundationView at (300, 200, 0), and
                    // all others start at the owner's origin.
                    f.SetValue(owner, shared.TryGetValue(t, out var existing) ? existing
                        : Create(t, owner, f.Name, shared, Places.TryGetValue(f.Name, out var at) ? at : Vector3.zero));
                }
                else if (Values.TryGetValue(f.Name, out var v) && v.GetType() == t)
                    f.SetValue(owner, v);
            }
            // A toggle XToggle sets the view's XEnabled, as the scene's onValueChanged would.
            foreach (var f in SceneFields(owner.GetType()))
                if (f.GetValue(owner) is Toggle toggle && owner.GetType().GetProperty(f.Name.Replace("Toggle", "Enabled")) is PropertyInfo p)
                    toggle.onValueChanged.AddListener(v => p.SetValue(owner, v));
            // A view's toggles join its ToggleGroup and call its CallOn...Toggle...(int) with their place, as the scene's would.
            var group = SceneFields(owner.GetType()).Select(f => f.GetValue(owner)).OfType<ToggleGroup>().FirstOrDefault();
            var onToggle = owner.GetType().GetMethods().FirstOrDefault(m => m.Name.StartsWith("CallOn") && m.Name.Contains("Toggle")
                && m.GetParameters().Select(a => a.ParameterType).SequenceEqual(new[] { typeof(int) }));
            // Single Toggle fields and Toggle arrays are flattened in SceneFields order, most
            // derived type first, so a Toggle field followed by a Toggle[3] gives place 0, then
            // places 1 to 3.
            var toggles = SceneFields(owner.GetType()).Select(f => f.GetValue(owner))
                .SelectMany(v => v as Toggle[] ?? (v is Toggle t ? new[] { t } : new Toggle[0])).ToArray();
            // Without a ToggleGroup field no toggle is grouped or hooked up, even when a matching
            // CallOn method exists.
            for (int i = 0; group != null && i < toggles.Length; i++)
            {
                // The index is copied on each pass because a lambda capturing i would see its
                // final value in every listener; the listener ignores the new value, so it runs
                // when a toggle turns off as well as on.
                int place = i;
                toggles[i].group = group;
                if (onToggle != null)
                    toggles[i].onValueChanged.AddListener(v => onToggle.Invoke(owner, new object[] { place }));
            }
            // Wire adds its listener before the GameState call, so a button's own view method runs
            // first; the GameActions call is added only when a GameState is in shared.
            foreach (var b in ButtonFields(owner))
            {
                Wire(owner, b.Key, b.Value);
                if (GameActions.TryGetValue(b.Key, out var action) && shared.TryGetValue(typeof(GameState), out var game))
                    b.Value.onClick.AddListener(() => typeof(GameState).GetMethod(action).Invoke(game, null));
                if (ButtonExtras.TryGetValue(b.Key, out var extra))
                    b.Value.gameObject.AddComponent(extra);
            }
        }

        static bool IsSceneType(Type t)
        {
            return t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t);
        }

        static object Create(Type t, Component owner, string name, Dictionary<Type, Component> shared, Vector3 at)
        {
            var go = new GameObject(name);
            go.transform.SetParent(owner.transform);
            go.transform.localPosition = at;
            // An object for a field whose name contains Prefab stays inactive, and so does
            // everything Fill creates beneath it.
            if (name.Contains("Prefab"))
                go.SetActive(false);
            if (t == typeof(GameObject))
                return go;
            if (t == typeof(Transform))
                return go.transform;
            // An abstract field type is replaced by the first concrete type in its assembly, in
            // GetTypes order, that can stand for it; First throws if there is none.
            if (t.IsAbstract)
                t = t.Assembly.GetTypes().First(c => t.IsAssignableFrom(c) && !c.IsAbstract);
            var component = go.AddComponent(t);
            if (typeof(State).IsAssignableFrom(t))
                shared[t] = component;
            Fill(component, shared);
            if (component is SlidingMenu)
                go.SetActive(false);
            return component;
        }

        static IEnumerable<KeyValuePair<string, Button>> ButtonFields(Component owner)
        {
            foreach (var f in SceneFields(owner.GetType()))
                if (f.FieldType == typeof(Button) && f.GetValue(owner) is Button b)
                    yield return new KeyValuePair<string, Button>(f.Name, b);
        }

        // Wires a button to the view's CallOn method that names it (or to its only one, when it has one button),
        // as the scene's onClick would.
        static void Wire(Component owner, string field, Button button)
        {
            // Every "Button" in the field name is removed and the rest is lowered, e.g. UndoButton
            // gives undo; a field named just Button gives an empty key and is not wired.
            var key = field.Replace("Button", "").ToLowerInvariant();
            var methods = owner.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .Where(m => m.Name.StartsWith("CallOn") && m.GetParameters().Length == 0).ToArray();
            // The first CallOn method whose name contains the key wins, e.g. undo matches
            // CallOnUndo; the single-method fallback applies only when the owner has exactly one
            // Button field.
            var method = methods.FirstOrDefault(m => m.Name.ToLowerInvariant().Contains(key))
                ?? (methods.Length == 1 && ButtonFields(owner).Count() == 1 ? methods[0] : null);
            if (method != null && key.Length > 0)
                button.onClick.AddListener(() => method.Invoke(owner, null));
        }
    }
}
