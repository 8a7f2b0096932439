// Stand-in for Rewired: the input data (actions, categories, maps) and the types that describe them.
// The actions and their categories are read from the constants the client's Rewired data generated
// (fields marked [ActionIdFieldInfo]); the keyboard layout below stands in for the keyboard maps of that data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType { Keyboard, Mouse, Joystick }

    public enum Pole { Positive, Negative }

    public class InputCategory
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
        public bool userAssignable { get; internal set; }
    }

    public class InputMapCategory
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
    }

    public class InputLayout
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
    }

    public class InputAction
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
        public string descriptiveName { get; internal set; }
        public int categoryId { get; internal set; }
        public bool userAssignable { get; internal set; }
    }

    // One binding: an element of a controller (here a key) that drives an action.
    public class ActionElementMap
    {
        public int actionId { get; internal set; }
        public KeyCode keyCode { get; internal set; }
        public Pole axisContribution { get; internal set; }

        public string actionDescriptiveName => ReInput.mapping.GetAction(actionId)?.descriptiveName;

        public string elementIdentifierName => keyCode.ToString();
    }

    // The bindings of one controller in one map category; a player's disabled maps are not read.
    public class ControllerMap
    {
        internal readonly List<ActionElementMap> elementMaps = new List<ActionElementMap>();

        public int categoryId { get; internal set; }
        public int layoutId { get; internal set; }
        public ControllerType controllerType { get; internal set; }
        public int controllerId { get; internal set; }
        public bool enabled { get; set; } = true;

        public IList<ActionElementMap> GetElementMaps() => elementMaps.ToArray();

        public ActionElementMap[] GetElementMapsWithAction(int actionId) => elementMaps.Where(m => m.actionId == actionId).ToArray();

        public ActionElementMap[] GetElementMapsWithAction(string actionName)
        {
            InputAction action = ReInput.mapping.GetAction(actionName);
            return action == null ? new ActionElementMap[0] : GetElementMapsWithAction(action.id);
        }

        internal void Add(int actionId, KeyCode key, Pole pole) =>
            elementMaps.Add(new ActionElementMap { actionId = actionId, keyCode = key, axisContribution = pole });
    }

    static class InputData
    {
        // Map categories, as the client's constants number them (RewiredConsts.Category).
        internal static readonly Dictionary<int, string> mapCategories = new Dictionary<int, string>
        {
            [0] = "Default", [2] = "Classic", [3] = "UI", [8] = "Assignment", [9] = "Voice",
        };

        // The default keyboard map: map category, action id (RewiredConsts.Action), key, direction.
        internal static readonly (int category, int action, KeyCode key, Pole pole)[] keyboard =
        {
            (2, 2, KeyCode.D, Pole.Positive), (2, 2, KeyCode.A, Pole.Negative),     // MOVE_HORIZONTAL
            (2, 4, KeyCode.W, Pole.Positive), (2, 4, KeyCode.S, Pole.Negative),     // MOVE_VERTICAL
            (2, 1, KeyCode.Return, Pole.Positive),                                  // ACTION
            (2, 13, KeyCode.LeftShift, Pole.Positive),                              // SECONDARY_ACTION
            (2, 21, KeyCode.Z, Pole.Positive),                                      // TERTIARY_ACTION
            (2, 29, KeyCode.R, Pole.Positive),                                      // QUATERNARY_ACTION
            (2, 16, KeyCode.P, Pole.Positive),                                      // PAUSE
            (2, 30, KeyCode.Backspace, Pole.Positive),                              // BACK
            (3, 5, KeyCode.D, Pole.Positive), (3, 5, KeyCode.A, Pole.Negative),     // UIHORIZONTAL
            (3, 6, KeyCode.W, Pole.Positive), (3, 6, KeyCode.S, Pole.Negative),     // UIVERTICAL
            (3, 7, KeyCode.Return, Pole.Positive),                                  // UISUBMIT
            (3, 8, KeyCode.Backspace, Pole.Positive),                               // UICANCEL
            (3, 47, KeyCode.Equals, Pole.Positive),                                 // UINAVIGATIONFORWARD
            (3, 48, KeyCode.Minus, Pole.Positive),                                  // UINAVIGATIONBACK
            (3, 37, KeyCode.R, Pole.Positive),                                      // UIPLAYAGAIN
            (3, 35, KeyCode.F1, Pole.Positive),                                     // UIINVITE
            (3, 38, KeyCode.F2, Pole.Positive),                                     // UILEAVEPARTY
        };

        internal static readonly List<InputCategory> categories = new List<InputCategory>();
        internal static readonly List<InputAction> actions = new List<InputAction>();

        // Reads the actions from the generated constants of the loaded assemblies; an action (and its category)
        // is assignable by the user when the keyboard binds it in the Classic map.
        internal static void Load()
        {
            var assignable = new HashSet<int>(keyboard.Where(k => k.category == 2).Select(k => k.action));
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type type in types)
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        var info = field.GetCustomAttribute<Dev.ActionIdFieldInfoAttribute>();
                        if (info == null || !field.IsLiteral) continue;
                        InputCategory category = categories.FirstOrDefault(c => c.name == info.categoryName);
                        if (category == null)
                            categories.Add(category = new InputCategory { id = categories.Count, name = info.categoryName });
                        int id = (int)field.GetRawConstantValue();
                        actions.Add(new InputAction { id = id, name = field.Name, descriptiveName = info.friendlyName, categoryId = category.id, userAssignable = assignable.Contains(id) });
                        category.userAssignable |= assignable.Contains(id);
                    }
            }
        }
    }
}

namespace Rewired.Dev
{
    // Marks a constant of the generated action list with the action's category and its name shown to players.
    [AttributeUsage(AttributeTargets.Field)]
    public class ActionIdFieldInfoAttribute : Attribute
    {
        public string categoryName;
        public string friendlyName;
    }
}
