// Stand-in for UnityEngine.InputSystem.InputActionMap and the setup extensions that build one in code
// (AddAction, AddBinding, AddCompositeBinding(...).With(...)).
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public sealed class InputActionMap : IDisposable
    {
        internal readonly List<InputAction> Actions = new List<InputAction>();
        /// <summary>
        /// The name is dropped, whereas Unity's map keeps it as its name.
        /// </summary>
        public InputActionMap(string name = null) { }

        public void Enable()
        {
            foreach (InputAction action in Actions) action.Enable();
        }

        public void Disable()
        {
            foreach (InputAction action in Actions) action.Disable();
        }

        /// <summary>Releases the map: its actions are disabled.</summary>
        public void Dispose() => Disable();
    }

    public static class InputActionSetupExtensions
    {
        public struct BindingSyntax { }

        public struct CompositeSyntax
        {
            private readonly InputAction action;
            private readonly InputAction.Composite composite;

            internal CompositeSyntax(InputAction action, InputAction.Composite composite)
            {
                this.action = action;
                this.composite = composite;
            }

            /// <summary>Binds a part of the composite ("Up", "Down", "Left", "Right") to a control path.</summary>
            public CompositeSyntax With(string name, string binding)
            {
                InputAction.Binding part = InputAction.Parse(binding);
                part.Composite = composite;
                part.Part = name;
                composite.Parts.Add(part);
                action.Bindings.Add(part);
                return this;
            }
        }

        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default, string binding = null)
        {
            // Names are not checked here, so an empty or repeated action name is accepted, where
            // Unity's AddAction throws.
            var action = new InputAction(name, type);
            map.Actions.Add(action);
            if (binding != null) action.AddBinding(binding);
            return action;
        }

        public static BindingSyntax AddBinding(this InputAction action, string path)
        {
            action.Bindings.Add(InputAction.Parse(path));
            // The returned syntax carries nothing, so nothing can be chained onto the binding,
            // unlike Unity's BindingSyntax.
            return new BindingSyntax();
        }

        /// <summary>Only the 2D vector composite ("2DVector") is supported.</summary>
        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite)
        {
            if (!string.Equals(composite, "2DVector", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Composite not supported by the stand-in: " + composite);
            return new CompositeSyntax(action, new InputAction.Composite());
        }
    }
}
