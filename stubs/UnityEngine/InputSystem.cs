// A stand-in for the Unity engine's input system, written for this project: action assets read from
// JSON, their maps and actions, and a stand-in keyboard.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Only a slice of the Input System, unlike the real package: names match exactly and
    /// case-sensitively, with no ids or "map/action" paths. Bindings keep only a path, and
    /// bindingMask and devices are stored without filtering anything. controlSchemes is always
    /// default, and the static Keyboard.Press fires started, performed and canceled at once instead
    /// of taking device input.
    /// </summary>
    public interface IInputActionCollection2 : IEnumerable<InputAction>
    {
    }

    public class InputActionAsset : Object, IInputActionCollection2
    {
        private readonly List<InputActionMap> maps = new List<InputActionMap>();

        public InputBinding? bindingMask { get; set; }
        public ReadOnlyArray<InputDevice>? devices { get; set; }
        public ReadOnlyArray<InputControlScheme> controlSchemes => default;
        public IEnumerable<InputBinding> bindings => this.SelectMany(a => a.bindings);

        /// <summary>Reads the maps, each with its actions and their bindings.</summary>
        public static InputActionAsset FromJson(string json)
        {
            // Reads only map names, action names and binding paths; everything else in the JSON,
            // such as ids, interactions, processors, groups and composites, is dropped.
            var asset = new InputActionAsset();
            foreach (var mapJson in JObject.Parse(json)["maps"])
            {
                var map = new InputActionMap { name = (string)mapJson["name"] };
                foreach (var actionJson in mapJson["actions"])
                    map.actions.Add(new InputAction { name = (string)actionJson["name"] });
                foreach (var bindingJson in mapJson["bindings"])
                    map.FindAction((string)bindingJson["action"], true).bindings.Add(new InputBinding { path = (string)bindingJson["path"] });
                asset.maps.Add(map);
            }
            return asset;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false) =>
            maps.FirstOrDefault(m => m.name == nameOrId) ?? (throwIfNotFound ? throw new ArgumentException($"No action map '{nameOrId}'") : null);

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false) =>
            this.FirstOrDefault(a => a.name == actionNameOrId) ?? (throwIfNotFound ? throw new ArgumentException($"No action '{actionNameOrId}'") : null);

        /// <summary>The index, in its action, of the first binding with the mask's path; -1 when none has it.</summary>
        public int FindBinding(InputBinding bindingMask, out InputAction action)
        {
            action = this.FirstOrDefault(a => a.bindings.Any(b => b.path == bindingMask.path));
            return action == null ? -1 : action.bindings.FindIndex(b => b.path == bindingMask.path);
        }

        public bool Contains(InputAction action) => Enumerable.Contains(this, action);

        public IEnumerator<InputAction> GetEnumerator() => maps.SelectMany(m => m.actions).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Enable() => maps.ForEach(m => m.Enable());

        public void Disable() => maps.ForEach(m => m.Disable());
    }

    public class InputActionMap
    {
        internal static readonly HashSet<InputActionMap> enabledMaps = new HashSet<InputActionMap>();
        internal readonly List<InputAction> actions = new List<InputAction>();

        public string name { get; internal set; }
        public bool enabled => enabledMaps.Contains(this);

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false) =>
            actions.FirstOrDefault(a => a.name == actionNameOrId) ?? (throwIfNotFound ? throw new ArgumentException($"No action '{actionNameOrId}'") : null);

        public void Enable() => enabledMaps.Add(this);

        public void Disable() => enabledMaps.Remove(this);
    }

    public class InputAction
    {
        internal readonly List<InputBinding> bindings = new List<InputBinding>();

        public string name { get; internal set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        /// <summary>A button press, from start to release.</summary>
        internal void Press()
        {
            started?.Invoke(new CallbackContext { phase = InputActionPhase.Started });
            performed?.Invoke(new CallbackContext { phase = InputActionPhase.Performed });
            canceled?.Invoke(new CallbackContext { phase = InputActionPhase.Canceled });
        }

        public struct CallbackContext
        {
            public InputActionPhase phase { get; internal set; }
        }
    }

    public enum InputActionPhase
    {
        Started,
        Performed,
        Canceled
    }

    public struct InputBinding
    {
        public string path { get; set; }
    }

    public struct InputControlScheme
    {
    }

    public class InputDevice
    {
    }

    /// <summary>The stand-in keyboard.</summary>
    public static class Keyboard
    {
        /// <summary>Presses a key such as "u": every enabled action bound to &lt;Keyboard&gt;/u is pressed.</summary>
        public static void Press(string key)
        {
            foreach (var map in InputActionMap.enabledMaps.ToArray())
                foreach (var action in map.actions.Where(a => a.bindings.Any(b => b.path == "<Keyboard>/" + key)))
                    action.Press();
        }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue>
    {
    }
}
