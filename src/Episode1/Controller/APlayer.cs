/*
 * Base for every player: a name plus the pad state of this frame in actual and of the previous
 * frame in last. The base Update moves actual into last and starts actual from the default state.
 * Subclasses then fill actual, so a press lasts one frame unless it is set again.
 */
using System;
using Microsoft.Xna.Framework.Input;


namespace BrariTro.Episode1.Controller
{
    public abstract class APlayer : IDisposable
    {        
        protected VirtualGamepadState last;
        protected VirtualGamepadState actual;

        private string _Name;
        public string Name
        {
            get { return _Name; }
            private set { _Name = value; }
        }


        public VirtualGamepadState ControllerStateActual
        {
            get { return actual; }
            protected set { actual = value; }
        }
        
        public VirtualGamepadState ControllerStatePrevious
        {
            get { return last; }
        }

        
        public APlayer(string name)
        {
            Name = name;
            actual = VirtualGamepadState.Default;
            last = VirtualGamepadState.Default;
        }

        
        public virtual void Update()
        {
            last = ControllerStateActual;
            actual = VirtualGamepadState.Default;
        }
        
        /// <summary>
        /// Calls isDownAction with the name on every frame the button is held, and releasedAction
        /// only on the first frame after it was let go.
        /// </summary>
        protected void ControllerAction(int button, Action<String> isDownAction, Action<String> releasedAction)
        {
            if (ControllerStateActual[button])
                isDownAction(Name);
            else
            {
                if (ControllerStatePrevious[button])
                    releasedAction(Name);
            }
        }

        protected void SetState(bool state, int button)
        {
            actual[button] = state;
        }
        public abstract void Dispose();
    }
}
