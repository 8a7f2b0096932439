// Stand-in for Rewired: ReInput, the entry point. It holds eight players (ids 0-7); player 0 holds the keyboard
// and mouse from the start, with the keyboard as the controller last used. State is taken once a frame, on the
// first question of the frame and by an updater object, as Rewired's input manager does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        static int refreshedFrame = -1;
        static Controller lastActive;
        static ActiveControllerChangedDelegate activeChanged;

        static ReInput()
        {
            InputData.Load();
            for (int i = 0; i < 8; i++) players.all.Add(new Player(i));
            Player first = players.all[0];
            first.controllers.AddController(controllers.Keyboard, true);
            first.controllers.AddController(controllers.Mouse, true);
            first.controllers.lastActive = lastActive = controllers.Keyboard;
            var go = new GameObject("Rewired Input Manager");
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.AddComponent<Updater>();
        }

        public static bool isReady => true;
        public static PlayerHelper players { get; } = new PlayerHelper();
        public static ControllerHelper controllers { get; } = new ControllerHelper();
        public static MappingHelper mapping { get; } = new MappingHelper();
        public static ConfigHelper configuration { get; } = new ConfigHelper();
        public static UserDataStore userDataStore { get; } = new UserDataStore();

        // No joystick is ever attached here, so these are never raised.
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;

        internal static void Refresh()
        {
            if (refreshedFrame == Time.frameCount) return;
            refreshedFrame = Time.frameCount;
            foreach (Player player in players.all) player.Refresh();
            Controller active = controllers.Controllers.FirstOrDefault(c => c.IsActive());
            if (active != null && active != lastActive)
            {
                lastActive = active;
                activeChanged?.Invoke(active);
            }
        }

        class Updater : MonoBehaviour
        {
            void Update() => Refresh();
        }

        public class PlayerHelper
        {
            internal readonly List<Player> all = new List<Player>();

            public int playerCount => all.Count;
            public IList<Player> Players => all.AsReadOnly();
            public IList<Player> AllPlayers => all.AsReadOnly();

            public Player GetPlayer(int playerId) => all.FirstOrDefault(p => p.id == playerId);
        }

        public class ControllerHelper
        {
            public Keyboard Keyboard { get; } = new Keyboard();
            public Mouse Mouse { get; } = new Mouse();
            public IList<Controller> Controllers => new Controller[] { Keyboard, Mouse };
            public IList<Joystick> Joysticks => new Joystick[0];
            public int joystickCount => Joysticks.Count;

            public Joystick GetJoystick(int joystickId) => Joysticks.FirstOrDefault(j => j.id == joystickId);

            public bool GetAnyButtonDown() => Controllers.Any(c => c.GetAnyButtonDown());

            public Controller GetLastActiveController()
            {
                Refresh();
                return lastActive;
            }

            public ControllerType GetLastActiveControllerType() => GetLastActiveController().type;

            public bool IsControllerAssigned(ControllerType controllerType, Controller controller) =>
                controller.type == controllerType && players.all.Any(p => p.controllers.all.Contains(controller));

            public void AddLastActiveControllerChangedDelegate(ActiveControllerChangedDelegate callback) => activeChanged += callback;

            public void RemoveLastActiveControllerChangedDelegate(ActiveControllerChangedDelegate callback) => activeChanged -= callback;
        }

        public class MappingHelper
        {
            public IList<InputCategory> ActionCategories => InputData.categories.AsReadOnly();

            public InputAction GetAction(int actionId) => InputData.actions.FirstOrDefault(a => a.id == actionId);

            // The constants spell an action's name in capitals with underscores for spaces ("UIVertical": UIVERTICAL).
            public InputAction GetAction(string actionName) => InputData.actions.FirstOrDefault(a => Key(a.name) == Key(actionName));

            static string Key(string name) => name.Replace(" ", "").Replace("_", "").ToUpperInvariant();

            public InputMapCategory GetMapCategory(int mapCategoryId) =>
                InputData.mapCategories.TryGetValue(mapCategoryId, out string name) ? new InputMapCategory { id = mapCategoryId, name = name } : null;

            public InputLayout GetJoystickLayout(int layoutId) => layoutId == 0 ? new InputLayout { id = 0, name = "Default" } : null;

            public IEnumerable<InputAction> UserAssignableActionsInCategory(int categoryId, bool sortByName)
            {
                IEnumerable<InputAction> found = InputData.actions.Where(a => a.categoryId == categoryId && a.userAssignable);
                return sortByName ? found.OrderBy(a => a.name) : found;
            }
        }

        public class ConfigHelper
        {
            // Whether gamepads are read through XInput; there are none here, so it changes nothing.
            public bool useXInput { get; set; } = true;
        }
    }

    // Keeps the players' keyboard bindings in PlayerPrefs, one entry per map: "action:key:pole" items.
    public class UserDataStore
    {
        static string Key(Player player, ControllerMap map) => $"Rewired.Player{player.id}.{map.controllerType}.{map.categoryId}";

        public void Save()
        {
            foreach (Player player in ReInput.players.AllPlayers)
                foreach (ControllerMap map in player.controllers.maps.all)
                    PlayerPrefs.SetString(Key(player, map), string.Join(",", map.elementMaps.Select(m => $"{m.actionId}:{m.keyCode}:{m.axisContribution}")));
            PlayerPrefs.Save();
        }

        public void Load()
        {
            foreach (Player player in ReInput.players.AllPlayers)
                foreach (ControllerMap map in player.controllers.maps.all)
                {
                    string saved = PlayerPrefs.GetString(Key(player, map), null);
                    if (saved == null) continue;
                    map.elementMaps.Clear();
                    foreach (string[] item in saved.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Split(':')))
                        map.Add(int.Parse(item[0]), Enum.Parse<KeyCode>(item[1]), Enum.Parse<Pole>(item[2]));
                }
        }
    }

    // Actions of a console platform's own core input. No controller here has them, so no map binds them.
    public static class CoreInputAction
    {
        public const int Core_Buttons_OptionsButton = 1000;
        public const int Core_Buttons_ThumbstickClick = 1001;
    }

    // Marks a field that holds an action id from the given constants class.
    [AttributeUsage(AttributeTargets.Field)]
    public class ActionIdPropertyAttribute : Attribute
    {
        public ActionIdPropertyAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }
}

namespace Rewired.Integration.UnityUI
{
    // The UI input module that lets Rewired players drive the event system; it keeps which players it reads
    // and whether the mouse may be used.
    public class RewiredStandaloneInputModule : MonoBehaviour
    {
        public bool UseAllRewiredGamePlayers { get; set; } = true;
        public int[] RewiredPlayerIds { get; set; } = new int[0];
        public bool allowMouseInput { get; set; } = true;
    }
}

namespace Rewired.UI.ControlMapper
{
    // The remapping screen. Nothing is drawn here, so opening it shows no window and no popup opens or closes.
    public class ControlMapper : MonoBehaviour
    {
        public event Action PopupWindowOpenedEvent;
        public event Action PopupWindowClosedEvent;

        public void Open()
        {
        }
    }
}
