// Stand-in for a phone's touch screen on a desktop, where these machines have none: the left mouse button
// touches while TouchPanel.EnableMouseTouchPoint is on. MonoGame 3.8.1 DesktopGL has that switch but never
// turns the mouse into touches itself, so this component hands the mouse to the touch panel each update.
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace MouseTouch
{
    public class MouseTouchPanel : GameComponent
    {
        private static readonly MethodInfo AddEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.Static | BindingFlags.NonPublic,
            null, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) }, null);

        private bool down;

        public MouseTouchPanel(Game game)
            : base(game)
        {
            UpdateOrder = int.MinValue;
        }

        public override void Update(GameTime gameTime)
        {
            MouseState mouse = Mouse.GetState();
            bool pressed = mouse.LeftButton == ButtonState.Pressed;
            if (pressed || down)
            {
                TouchLocationState state = !pressed ? TouchLocationState.Released : down ? TouchLocationState.Moved : TouchLocationState.Pressed;
                AddEvent.Invoke(null, new object[] { 1, state, mouse.Position.ToVector2(), true });
            }
            down = pressed;
        }
    }
}
