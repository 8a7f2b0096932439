// Stand-in for Rewired: a player. Its actions are read from the maps of the controllers it holds: a key bound
// to an action in an enabled map pushes the action's value to +1 (or -1 for a negative binding). The state is
// taken once a frame, so "down" and "up" last one frame and the time a button has been held is known.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        sealed class ActionState
        {
            public float value, previous, pressedSince;
        }

        readonly Dictionary<int, ActionState> states = new Dictionary<int, ActionState>();

        internal Player(int id)
        {
            this.id = id;
            name = "Player" + id;
            controllers = new ControllerHelper(this);
        }

        public int id { get; }
        public string name { get; }
        public ControllerHelper controllers { get; }

        /// <summary>
        /// GetAxis gives the same value as GetAxisRaw: the summed key contributions clamped to
        /// -1..1, with no ramping. Rewired can ease a keyboard axis towards its target in GetAxis
        /// through the digital axis simulation of its input behaviours, which this stub does not
        /// do.
        /// </summary>
        public float GetAxis(int actionId) => State(actionId).value;

        public float GetAxisRaw(int actionId) => State(actionId).value;

        public bool GetButton(int actionId) => State(actionId).value > 0f;

        public bool GetButtonDown(int actionId) => State(actionId) is var s && s.value > 0f && s.previous <= 0f;

        public float GetAxis(string actionName) => GetAxis(ReInput.mapping.GetAction(actionName)?.id ?? -1);

        public bool GetButtonDown(string actionName) => GetButtonDown(ReInput.mapping.GetAction(actionName)?.id ?? -1);

        public bool GetButtonUp(int actionId) => State(actionId) is var s && s.value <= 0f && s.previous > 0f;

        public bool GetButtonPrev(int actionId) => State(actionId).previous > 0f;

        public bool GetNegativeButton(int actionId) => State(actionId).value < 0f;

        public bool GetNegativeButtonDown(int actionId) => State(actionId) is var s && s.value < 0f && s.previous >= 0f;

        public float GetButtonTimePressed(int actionId) => State(actionId) is var s && s.value > 0f ? Time.unscaledTime - s.pressedSince : 0f;

        public bool GetAnyButton()
        {
            ReInput.Refresh();
            return states.Values.Any(s => s.value > 0f);
        }

        // No controller here has a rumble motor, so a vibration asked for is not felt.
        public void SetVibration(int motorIndex, float motorLevel, float duration) { }

        // Whether a controller of the given type is what drives the action now.
        public bool IsCurrentInputSource(int actionId, ControllerType controllerType) =>
            controllers.maps.all.Any(map => map.enabled && map.controllerType == controllerType && map.elementMaps.Any(m => m.actionId == actionId && Input.GetKey(m.keyCode)));

        ActionState State(int actionId)
        {
            ReInput.Refresh();
            if (!states.TryGetValue(actionId, out ActionState state)) states[actionId] = state = new ActionState();
            return state;
        }

        // Takes this frame's state of every action the player's enabled maps bind.
        internal void Refresh()
        {
            var values = new Dictionary<int, float>();
            foreach (ActionElementMap m in controllers.maps.Bindings(true))
                if (Input.GetKey(m.keyCode))
                    values[m.actionId] = (values.TryGetValue(m.actionId, out float v) ? v : 0f) + (m.axisContribution == Pole.Positive ? 1f : -1f);
            foreach (int actionId in values.Keys.Where(k => !states.ContainsKey(k)).ToList()) states[actionId] = new ActionState();
            foreach (var pair in states)
            {
                ActionState s = pair.Value;
                s.previous = s.value;
                s.value = Mathf.Clamp(values.TryGetValue(pair.Key, out float v) ? v : 0f, -1f, 1f);
                if (s.value > 0f && s.previous <= 0f) s.pressedSince = Time.unscaledTime;
            }
            Controller active = controllers.all.FirstOrDefault(c => c.IsActive());
            if (active != null && active != controllers.lastActive)
            {
                controllers.lastActive = active;
                controllers.activeChanged?.Invoke(this, active);
            }
        }

        public class ControllerHelper
        {
            readonly Player player;
            internal readonly List<Controller> all = new List<Controller>();
            internal Controller lastActive;
            internal PlayerActiveControllerChangedDelegate activeChanged;

            internal ControllerHelper(Player player)
            {
                this.player = player;
                maps = new MapHelper(this);
            }

            public MapHelper maps { get; }
            public int joystickCount => Joysticks.Count;
            public IList<Joystick> Joysticks => all.OfType<Joystick>().ToList();
            public Keyboard Keyboard => all.OfType<Keyboard>().FirstOrDefault();

            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (controller == null || all.Contains(controller)) return;
                if (removeFromOtherPlayers)
                    foreach (Player other in ReInput.players.AllPlayers)
                        if (other != player) other.controllers.RemoveController(controller);
                all.Add(controller);
                if (controller is Keyboard) maps.LoadKeyboardMaps(controller);
            }

            internal void RemoveController(Controller controller)
            {
                all.Remove(controller);
                maps.all.RemoveAll(m => m.controllerType == controller.type && m.controllerId == controller.id);
                if (lastActive == controller) lastActive = null;
            }

            public void ClearControllersOfType(ControllerType controllerType)
            {
                foreach (Controller c in all.Where(c => c.type == controllerType).ToList()) RemoveController(c);
            }

            public Controller GetLastActiveController() => lastActive;

            public void AddLastActiveControllerChangedDelegate(PlayerActiveControllerChangedDelegate callback) => activeChanged += callback;

            public void RemoveLastActiveControllerChangedDelegate(PlayerActiveControllerChangedDelegate callback) => activeChanged -= callback;

            public class MapHelper
            {
                readonly ControllerHelper controllers;
                internal readonly List<ControllerMap> all = new List<ControllerMap>();

                internal MapHelper(ControllerHelper controllers) { this.controllers = controllers; }

                internal IEnumerable<ActionElementMap> Bindings(bool skipDisabledMaps) =>
                    all.Where(m => m.enabled || !skipDisabledMaps).SelectMany(m => m.elementMaps);

                // Builds this player's keyboard maps from the default layout, one map per map category.
                internal void LoadKeyboardMaps(Controller keyboard)
                {
                    foreach (var binding in InputData.keyboard)
                    {
                        ControllerMap map = all.FirstOrDefault(m => m.controllerType == ControllerType.Keyboard && m.categoryId == binding.category);
                        if (map == null)
                            all.Add(map = new ControllerMap { categoryId = binding.category, controllerType = ControllerType.Keyboard, controllerId = keyboard.id });
                        map.Add(binding.action, binding.key, binding.pole);
                    }
                }

                public void SetMapsEnabled(bool state, int categoryId)
                {
                    foreach (ControllerMap map in all.Where(m => m.categoryId == categoryId)) map.enabled = state;
                }

                public IList<ControllerMap> GetMaps(ControllerType controllerType, int controllerId) =>
                    all.Where(m => m.controllerType == controllerType && m.controllerId == controllerId).ToList();

                public IList<ControllerMap> GetMaps(Controller controller) => GetMaps(controller.type, controller.id);

                public ControllerMap GetFirstMapInCategory(ControllerType controllerType, int controllerId, int categoryId) =>
                    GetMaps(controllerType, controllerId).FirstOrDefault(m => m.categoryId == categoryId);

                public int GetElementMapsWithAction(Controller controller, int actionId, bool skipDisabledMaps, List<ActionElementMap> results)
                {
                    int before = results.Count;
                    results.AddRange(GetMaps(controller).Where(m => m.enabled || !skipDisabledMaps).SelectMany(m => m.GetElementMapsWithAction(actionId)));
                    return results.Count - before;
                }

                public ActionElementMap GetFirstElementMapWithAction(int actionId, bool skipDisabledMaps) =>
                    Bindings(skipDisabledMaps).FirstOrDefault(m => m.actionId == actionId);
            }
        }
    }
}
