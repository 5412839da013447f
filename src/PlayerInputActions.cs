/*
 * Input System wrapper that builds an action asset from inline JSON. The asset has one map,
 * Player, whose four button actions R, P, U and D are bound to the matching keyboard keys. The
 * class forwards the IInputActionCollection2 members to that asset. The PlayerActions struct gives
 * typed access to the map and lets an IPlayerActions implementation receive the started, performed
 * and canceled events of every action. Actions fire only after Enable is called on the class or on
 * Player, and Dispose destroys the asset.
 */
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

public partial class @PlayerInputActions: IInputActionCollection2, IDisposable
{
    public InputActionAsset asset { get; }
    public @PlayerInputActions()
    {
        // No control schemes are defined, so the bindings apply to any keyboard.
        asset = InputActionAsset.FromJson(@"{
    ""name"": ""PlayerInputActions"",
    ""maps"": [
        {
            ""name"": ""Player"",
            ""actions"": [
                { ""name"": ""R"", ""type"": ""Button"" },
                { ""name"": ""P"", ""type"": ""Button"" },
                { ""name"": ""U"", ""type"": ""Button"" },
                { ""name"": ""D"", ""type"": ""Button"" }
            ],
            ""bindings"": [
                { ""path"": ""<Keyboard>/r"", ""action"": ""R"" },
                { ""path"": ""<Keyboard>/p"", ""action"": ""P"" },
                { ""path"": ""<Keyboard>/u"", ""action"": ""U"" },
                { ""path"": ""<Keyboard>/d"", ""action"": ""D"" }
            ]
        }
    ],
    ""controlSchemes"": []
}");
        // Player
        m_Player = asset.FindActionMap("Player", throwIfNotFound: true);
        // throwIfNotFound makes a missing or renamed action in the JSON fail here in the
        // constructor instead of at first use.
        m_Player_R = m_Player.FindAction("R", throwIfNotFound: true);
        m_Player_P = m_Player.FindAction("P", throwIfNotFound: true);
        m_Player_U = m_Player.FindAction("U", throwIfNotFound: true);
        m_Player_D = m_Player.FindAction("D", throwIfNotFound: true);
    }
    public void Dispose()
    {
        // Destroys the asset, after which this wrapper and its actions must not be used.
        UnityEngine.Object.Destroy(asset);
    }

    /// <summary>
    /// Restricts the active bindings to those matching the mask; null lets every binding act.
    /// </summary>
    public InputBinding? bindingMask
    {
        get => asset.bindingMask;
        set => asset.bindingMask = value;
    }

    /// <summary>
    /// Limits the actions to the given devices; null allows all devices.
    /// </summary>
    public ReadOnlyArray<InputDevice>? devices
    {
        get => asset.devices;
        set => asset.devices = value;
    }

    public ReadOnlyArray<InputControlScheme> controlSchemes => asset.controlSchemes;

    public bool Contains(InputAction action)
    {
        return asset.Contains(action);
    }

    public IEnumerator<InputAction> GetEnumerator()
    {
        return asset.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public void Enable()
    {
        asset.Enable();
    }

    public void Disable()
    {
        asset.Disable();
    }

    public IEnumerable<InputBinding> bindings => asset.bindings;

    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
    {
        return asset.FindAction(actionNameOrId, throwIfNotFound);
    }

    /// <summary>
    /// Returns the index of the first binding that matches the mask, or -1 if none matches.
    /// </summary>
    public int FindBinding(InputBinding bindingMask, out InputAction action)
    {
        return asset.FindBinding(bindingMask, out action);
    }

    // Player
    private readonly InputActionMap m_Player;
    /// <summary>
    /// Receivers added through PlayerActions, kept so that a receiver is not added twice and can be
    /// removed later.
    /// </summary>
    private List<IPlayerActions> m_PlayerActionsCallbackInterfaces = new List<IPlayerActions>();
    private readonly InputAction m_Player_R;
    private readonly InputAction m_Player_P;
    private readonly InputAction m_Player_U;
    private readonly InputAction m_Player_D;
    /// <summary>
    /// Holds only a reference to the wrapper, so every copy shares the same map and the same list
    /// of receivers.
    /// </summary>
    public struct PlayerActions
    {
        private PlayerInputActions m_Wrapper;

        public PlayerActions(PlayerInputActions wrapper) { m_Wrapper = wrapper; }
        public InputAction @R => m_Wrapper.m_Player_R;
        public InputAction @P => m_Wrapper.m_Player_P;
        public InputAction @U => m_Wrapper.m_Player_U;
        public InputAction @D => m_Wrapper.m_Player_D;

        public InputActionMap Get() { return m_Wrapper.m_Player; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        /// <summary>
        /// Lets a PlayerActions value be passed wherever an InputActionMap is expected.
        /// </summary>
        public static implicit operator InputActionMap(PlayerActions set) { return set.Get(); }
        /// <summary>
        /// Null and already-added receivers are ignored. Each action's started, performed and
        /// canceled phases all call the same method, so one key press can reach a handler up to
        /// three times and the handler must check the phase in the context.
        /// </summary>
        public void AddCallbacks(IPlayerActions instance)
        {
            if (instance == null || m_Wrapper.m_PlayerActionsCallbackInterfaces.Contains(instance)) return;
            m_Wrapper.m_PlayerActionsCallbackInterfaces.Add(instance);
            @R.started += instance.OnR;
            @R.performed += instance.OnR;
            @R.canceled += instance.OnR;
            @P.started += instance.OnP;
            @P.performed += instance.OnP;
            @P.canceled += instance.OnP;
            @U.started += instance.OnU;
            @U.performed += instance.OnU;
            @U.canceled += instance.OnU;
            @D.started += instance.OnD;
            @D.performed += instance.OnD;
            @D.canceled += instance.OnD;
        }

        public void RemoveCallbacks(IPlayerActions instance)
        {
            // Returns early for a receiver that was never added, so its delegates are not removed
            // twice.
            if (!m_Wrapper.m_PlayerActionsCallbackInterfaces.Remove(instance)) return;
            @R.started -= instance.OnR;
            @R.performed -= instance.OnR;
            @R.canceled -= instance.OnR;
            @P.started -= instance.OnP;
            @P.performed -= instance.OnP;
            @P.canceled -= instance.OnP;
            @U.started -= instance.OnU;
            @U.performed -= instance.OnU;
            @U.canceled -= instance.OnU;
            @D.started -= instance.OnD;
            @D.performed -= instance.OnD;
            @D.canceled -= instance.OnD;
        }

        public void SetCallbacks(IPlayerActions instance)
        {
            // Iterates over a copy because RemoveCallbacks changes the list. Passing null removes
            // every receiver and adds none.
            foreach (var item in m_Wrapper.m_PlayerActionsCallbackInterfaces.ToArray())
                RemoveCallbacks(item);
            AddCallbacks(instance);
        }
    }
    /// <summary>
    /// Creates a new struct on each access; this is cheap because the struct holds only the wrapper
    /// reference.
    /// </summary>
    public PlayerActions @Player => new PlayerActions(this);

    public interface IPlayerActions
    {
        void OnR(InputAction.CallbackContext context);
        void OnP(InputAction.CallbackContext context);
        void OnU(InputAction.CallbackContext context);
        void OnD(InputAction.CallbackContext context);
    }
}
