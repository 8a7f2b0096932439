// Stand-in for Rewired: the controllers. The engine stand-in gives a keyboard only (and a mouse that is never
// used); no joystick is ever attached, so none connects or disconnects.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public abstract class Controller
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
        public string hardwareName => name;
        public abstract ControllerType type { get; }

        public virtual bool GetAnyButtonDown() => false;

        internal virtual bool IsActive() => false;

        // Controller templates describe gamepads; a keyboard or mouse has none.
        public T GetTemplate<T>() where T : class, IControllerTemplate => null;
    }

    public sealed class Keyboard : Controller
    {
        static readonly KeyCode[] keys = (KeyCode[])Enum.GetValues(typeof(KeyCode));

        internal Keyboard() { name = "Keyboard"; }

        public override ControllerType type => ControllerType.Keyboard;

        public int GetButtonIndexByKeyCode(KeyCode keyCode) => Array.IndexOf(keys, keyCode);

        public bool GetButton(int index) => index >= 0 && index < keys.Length && Input.GetKey(keys[index]);

        public override bool GetAnyButtonDown() => keys.Any(Input.GetKeyDown);

        internal override bool IsActive() => keys.Any(Input.GetKey);
    }

    /// <summary>
    /// The mouse never reports a button or any activity here, so it never becomes a player's last
    /// active controller; Rewired counts mouse buttons and movement as activity.
    /// </summary>
    public sealed class Mouse : Controller
    {
        internal Mouse() { name = "Mouse"; }

        public override ControllerType type => ControllerType.Mouse;
    }

    public sealed class Joystick : Controller
    {
        public override ControllerType type => ControllerType.Joystick;

        public Guid hardwareTypeGuid { get; internal set; }
    }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public string name { get; internal set; }
        public int controllerId { get; internal set; }
        public ControllerType controllerType { get; internal set; }
    }

    public interface IControllerTemplate
    {
    }

    public interface IControllerTemplateAxis
    {
    }

    public class ControllerTemplateElementTarget
    {
        public string descriptiveName { get; internal set; }
    }

    public interface IGamepadTemplate : IControllerTemplate
    {
        int GetElementTargets(ActionElementMap elementMap, IList<ControllerTemplateElementTarget> results);
    }

    public delegate void ActiveControllerChangedDelegate(Controller controller);

    public delegate void PlayerActiveControllerChangedDelegate(Player player, Controller controller);
}
