using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace CyviTia.XNA.RemoteController
{
    /// <summary>
    /// The phone's remote-controller program: an on-screen gamepad whose state a RemoteController sends to the game.
    /// On a desktop the mouse stands in for the phone's touch screen.
    /// </summary>
    public class RemoteGamepad : Game
    {
        private bool useArrows;
        private string group;

        public RemoteGamepad(bool useArrows, string group)
        {
            // The 800×480 back buffer matches the TouchController layout, whose regions reach x
            // 800 and y 470.
            new GraphicsDeviceManager(this) { PreferredBackBufferWidth = 800, PreferredBackBufferHeight = 480 };
            Content.RootDirectory = "Content";
            IsMouseVisible = true;
            TouchPanel.EnableMouseTouchPoint = true;
            this.useArrows = useArrows;
            this.group = group;
        }

        protected override void Initialize()
        {
            Components.Add(new MouseTouch.MouseTouchPanel(this));
            // TouchController adds itself to Components in its constructor, so it is not added
            // here; a second instance would throw.
            TouchController touch = new TouchController(this) { UseArrows = useArrows };
            Components.Add(new TouchGamePadDisplay(this, Content, touch));
            Components.Add(new BrariTro.Episode1.Controller.Net.RemoteController(this, touch, group));
            base.Initialize();
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            base.Draw(gameTime);
        }
    }
}
