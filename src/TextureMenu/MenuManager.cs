/*
 * MenuManager.Load reads a list of Menu from XML, loads each menu's content, indexes the menus and
 * named items, opens MainMenu and subscribes to window text input. On each frame Update compares
 * the keyboard, mouse and gamepad with the previous frame and passes new presses to HandleKey,
 * HandleMouseMove, HandleClick and HandleText, which act on InputMenu. Draw renders the actual
 * menu and then any popup. Navigation keeps a stack of menu names for Back. Areas are given in
 * reference units and converted by ToScreen, using the scale that Resizing sets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace BrariTro.TextureMenu
{
    /// <summary>
    /// Loads the menus of an XML file, switches between them with a history, shows popups and message boxes, and turns
    /// keyboard, mouse and gamepad input into selection changes and item actions. Layout is in an 800x480 reference
    /// space scaled to the back buffer.
    /// </summary>
    public class MenuManager : IDisposable
    {
        internal const string StartMenu = "MainMenu";
        internal static readonly Rectangle Reference = new Rectangle(0, 0, 800, 480);
        /// <summary>
        /// Multiplying a Color by a float scales all four channels, which gives translucent
        /// premultiplied colours for SpriteBatch's default blending.
        /// </summary>
        internal static readonly Color ItemFill = Color.Black * 0.6f;
        internal static readonly Color SelectedFill = new Color(40, 90, 170) * 0.9f;
        internal static readonly Color ItemBorder = new Color(90, 110, 150);
        internal static readonly Color FieldFill = new Color(10, 15, 30) * 0.9f;
        internal static readonly Color CheckFill = Color.Orange;

        /// <summary>
        /// Parallel to PadKeys: a press of PadButtons[i] is handled as PadKeys[i], so the gamepad
        /// goes through the same HandleKey path as the keyboard; both arrays need the same length
        /// and order.
        /// </summary>
        private static readonly Buttons[] PadButtons =
        {
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight,
            Buttons.LeftThumbstickUp, Buttons.LeftThumbstickDown, Buttons.LeftThumbstickLeft, Buttons.LeftThumbstickRight,
            Buttons.A, Buttons.B, Buttons.Back
        };
        private static readonly Keys[] PadKeys =
        {
            Keys.Up, Keys.Down, Keys.Left, Keys.Right,
            Keys.Up, Keys.Down, Keys.Left, Keys.Right,
            Keys.Enter, Keys.Escape, Keys.Escape
        };

        private readonly Game game;
        private readonly SpriteBatch spriteBatch;
        private readonly ContentManager content;
        /// <summary>
        /// Names of the menus left through NextMenu or SetMenu(name, false); Back pops the most
        /// recent one.
        /// </summary>
        private readonly Stack<string> history = new Stack<string>();
        /// <summary>
        /// Characters from Window_TextInput that collect between frames; Update consumes them and
        /// then clears the list.
        /// </summary>
        private readonly List<char> typed = new List<char>();
        private Texture2D white;
        /// <summary>
        /// Back buffer size divided by the 800x480 reference on each axis; textScale takes the
        /// smaller axis so text keeps its proportions.
        /// </summary>
        private Vector2 scale = Vector2.One;
        private float textScale = 1f;
        private Menu popup;
        /// <summary>
        /// True for ShowPopup and modal message boxes, so input goes to the popup; when false,
        /// input goes to the menu beneath, and Enter or a click only closes the popup.
        /// </summary>
        private bool popupModal;
        /// <summary>
        /// The previous frame's states, compared with the current ones so that a held key or button
        /// acts only on the frame it went down.
        /// </summary>
        private KeyboardState previousKeyboard;
        private MouseState previousMouse;
        private GamePadState previousPad;

        /// <summary>Every named item of every menu.</summary>
        public Dictionary<string, ADisplayable> Displayables { get; private set; }
        public Dictionary<string, Menu> Menus { get; private set; }
        public Menu this[string name] { get { return Menus[name]; } }
        /// <summary>
        /// Name of the menu shown beneath any popup; null until the first successful open.
        /// </summary>
        public string ActualMenu { get; private set; }
        public SpriteFont NormalFont { get; private set; }

        /// <summary>
        /// Raised instead of navigating: with the name of an unknown menu, or with null when Back has no history.
        /// </summary>
        public event Action<string, Exception> NavigationFailed;

        private MenuManager(Game game, SpriteBatch spriteBatch, ContentManager content)
        {
            this.game = game;
            this.spriteBatch = spriteBatch;
            this.content = content;
            Displayables = new Dictionary<string, ADisplayable>();
            Menus = new Dictionary<string, Menu>();
        }

        /// <summary>
        /// Reads the menus of an XML file (root &lt;Menus&gt;, one &lt;Menu&gt; each), loads their content and shows MainMenu.
        /// </summary>
        /// <param name="game">target of the actions with Target="Game"</param>
        public static MenuManager Load(string path, Game game, GraphicsDevice device, SpriteBatch spriteBatch, ContentManager content)
        {
            List<Menu> menus;
            using (Stream stream = TitleContainer.OpenStream(path))
            {
                // The root element is <Menus> and each child is read as a Menu; the stream closes
                // before any content loads.
                menus = (List<Menu>)new XmlSerializer(typeof(List<Menu>), new XmlRootAttribute("Menus")).Deserialize(stream);
            }

            var manager = new MenuManager(game, spriteBatch, content);
            // The font and the scale are set before the menus load content, because
            // ListView.LoadContent reads NormalFont.LineSpacing.
            manager.NormalFont = content.Load<SpriteFont>("menu/font");
            manager.white = MenuHelper.CreateFillTexture(Color.White, device);
            manager.Resizing(device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight);
            foreach (Menu menu in menus)
            {
                menu.LoadContent(content, manager);
                // Dictionary.Add throws on a duplicate menu name, and AddDisplayable throws the
                // same way on an item name repeated anywhere across all menus.
                manager.Menus.Add(menu.Name, menu);
                foreach (ADisplayable item in menu.MenuItems)
                {
                    manager.AddDisplayable(item);
                }
                foreach (ADisplayable item in menu.InactiveItems)
                {
                    manager.AddDisplayable(item);
                }
            }
            // ActualMenu is still null here, so nothing is pushed or deactivated.
            manager.SetMenu(StartMenu);
            // Typed characters arrive through this event and not through keyboard state; Dispose
            // removes the handler.
            game.Window.TextInput += manager.Window_TextInput;
            return manager;
        }

        private void AddDisplayable(ADisplayable item)
        {
            // Unnamed items are kept only in their own menu.
            if (item.Name != null)
            {
                Displayables.Add(item.Name, item);
            }
        }

        #region Navigation

        /// <summary>Activates the menu and clears the history.</summary>
        public void SetMenu(string name)
        {
            SetMenu(name, true);
        }

        /// <summary>Activates the menu; without clearHistory the actual menu is kept for Back (as NextMenu).</summary>
        public void SetMenu(string name, bool clearHistory)
        {
            // The history is cleared only after a successful open, so a failed SetMenu keeps it.
            // With clearHistory false, Open pushes the current menu before switching.
            if (Open(name, !clearHistory, false) && clearHistory)
            {
                history.Clear();
            }
        }

        public void NextMenu(string name)
        {
            Open(name, true, false);
        }

        public void Back()
        {
            if (history.Count == 0)
            {
                NavigationFailed?.Invoke(null, new InvalidOperationException("There is no menu to go back to."));
                return;
            }
            // Opens without pushing and with restore set, so the menu being left returns its
            // inline lists to their applied values.
            Open(history.Pop(), false, true);
        }

        /// <summary>
        /// For an unknown name it raises NavigationFailed and returns false without changing state.
        /// Otherwise it pushes the menu being left if asked, deactivates it and then activates the
        /// new one.
        /// </summary>
        private bool Open(string name, bool push, bool restore)
        {
            Menu menu;
            if (!Menus.TryGetValue(name, out menu))
            {
                NavigationFailed?.Invoke(name, new KeyNotFoundException("There is no menu named " + name + "."));
                return false;
            }
            if (ActualMenu != null)
            {
                if (push)
                {
                    history.Push(ActualMenu);
                }
                Menus[ActualMenu].OnDeactivated(restore);
            }
            ActualMenu = name;
            menu.OnActivated();
            return true;
        }

        #endregion

        #region Popups

        /// <summary>Shows that menu over the actual one; input goes only to it until HidePopup.</summary>
        public void ShowPopup(string name)
        {
            // Draw darkens the screen behind a popup only when popupModal is set.
            popupModal = true;
            popup = Menus[name];
        }

        /// <summary>Closes the popup or message box shown.</summary>
        public void HidePopup()
        {
            popup = null;
        }

        /// <summary>A message with an OK button over the working menu; any activation (Enter, click) closes it.</summary>
        public void ShowMessageBox(string text, bool error)
        {
            popupModal = false;
            popup = CreateMessageBox(text, error);
        }

        /// <summary>A message with an OK button that takes all menu input until closed (OK or HidePopup).</summary>
        public void ShowModalMessageBox(string text, bool error)
        {
            popupModal = true;
            popup = CreateMessageBox(text, error);
        }

        private Menu CreateMessageBox(string text, bool error)
        {
            // Built in code rather than from XML, in reference units: a 500x180 panel centred in
            // the 800-wide layout, a centred label, and an OK item whose action runs HidePopup on
            // this manager through Invoke.
            var box = new Menu();
            box.InactiveItems.Add(new ImageItem { Texture = white, ColorName = "MidnightBlue", X = 150, Y = 150, Width = 500, Height = 180 });
            box.InactiveItems.Add(new Label { Text = text, TextColor = error ? Color.Tomato : Color.White, Centered = true, X = 160, Y = 160, Width = 480, Height = 110 });
            box.MenuItems.Add(new MenuItem { Text = "OK", X = 350, Y = 280, Width = 100, Height = 36, Action = new MenuItemAction { Method = "HidePopup", Target = "Manager" } });
            // The box is never added to Menus, so Load never reaches it and its content is loaded
            // here.
            box.LoadContent(content, this);
            return box;
        }

        #endregion

        #region Actions

        public void PauseMusic()
        {
            MediaPlayer.Pause();
        }

        public void ResumeMusic()
        {
            MediaPlayer.Resume();
        }

        internal void Change(AMenuItem item, int step)
        {
            // The item changes its own value first; an InlineStringList with an Action then has
            // that action run after each change.
            item.Change(step);
            InlineStringList list = item as InlineStringList;
            if (list != null && list.Action != null)
            {
                Invoke(list.Action);
            }
        }

        internal void Invoke(MenuItemAction action)
        {
            // Any Target other than "Game", including null, resolves to this manager.
            object target = action.Target == "Game" ? game : this;
            // Argument chooses the overload. E.g. Method "NextMenu" with Argument "Options" calls
            // NextMenu(string) on this manager, and HidePopup without an argument calls the
            // parameterless method.
            Type[] parameters = action.Argument == null ? Type.EmptyTypes : new[] { typeof(string) };
            object[] arguments = action.Argument == null ? null : new object[] { action.Argument };
            // DoNotWrapExceptions lets an exception thrown by the called method arrive as itself
            // instead of inside a TargetInvocationException.
            target.GetType().GetMethod(action.Method, parameters).Invoke(target, BindingFlags.DoNotWrapExceptions, null, arguments, null);
        }

        #endregion

        #region Input

        /// <summary>Takes the current input state as the previous one, so keys still held do not act again.</summary>
        public void ResetInput()
        {
            previousKeyboard = Keyboard.GetState();
            previousMouse = Mouse.GetState();
            previousPad = GamePad.GetState(PlayerIndex.One);
            typed.Clear();
        }

        public void Update(GameTime gameTime)
        {
            KeyboardState keyboard = Keyboard.GetState();
            MouseState mouse = Mouse.GetState();
            GamePadState pad = GamePad.GetState(PlayerIndex.One);

            // GetPressedKeys lists the keys down now; only those that were up in the previous
            // frame count as new presses.
            foreach (Keys key in keyboard.GetPressedKeys())
            {
                if (previousKeyboard.IsKeyUp(key))
                {
                    HandleKey(key);
                }
            }
            // A disconnected pad is skipped, but previousPad is still updated at the end.
            if (pad.IsConnected)
            {
                for (int i = 0; i < PadButtons.Length; i++)
                {
                    if (pad.IsButtonDown(PadButtons[i]) && previousPad.IsButtonUp(PadButtons[i]))
                    {
                        HandleKey(PadKeys[i]);
                    }
                }
            }
            // Any pointer movement selects the item under the pointer, so hovering takes over from
            // the keyboard selection.
            if (mouse.Position != previousMouse.Position)
            {
                HandleMouseMove(mouse.Position);
            }
            if (mouse.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released)
            {
                HandleClick(mouse.Position);
            }
            // Typed characters are handled after the key events of the same frame.
            foreach (char c in typed)
            {
                HandleText(c);
            }
            typed.Clear();

            // Stored last, so the next Update detects presses relative to this frame.
            previousKeyboard = keyboard;
            previousMouse = mouse;
            previousPad = pad;
        }

        /// <summary>The menu that takes input: a modal popup, otherwise the actual menu.</summary>
        private Menu InputMenu
        {
            // A non-modal popup takes no input; the actual menu beneath it does.
            get { return popup != null && popupModal ? popup : Menus[ActualMenu]; }
        }

        internal void HandleKey(Keys key)
        {
            // Enter on a non-modal popup only closes it and does not reach the menu.
            if (popup != null && !popupModal && key == Keys.Enter)
            {
                HidePopup();
                return;
            }
            Menu menu = InputMenu;
            // Null for a hidden, disabled or out-of-range selection; Left, Right and Enter then do
            // nothing.
            AMenuItem item = menu.Selected;
            switch (key)
            {
                case Keys.Up:
                    menu.MoveSelection(-1);
                    break;
                case Keys.Down:
                    menu.MoveSelection(1);
                    break;
                case Keys.Left:
                    if (item != null)
                        Change(item, -1);
                    break;
                case Keys.Right:
                    if (item != null)
                        Change(item, 1);
                    break;
                case Keys.Enter:
                    item?.Activate(this);
                    break;
                case Keys.Escape:
                    // Inside a modal popup Escape does nothing, so only HidePopup or the popup's
                    // own items close it; with a non-modal popup, Escape goes Back on the actual
                    // menu.
                    if (menu != popup)
                    {
                        Back();
                    }
                    break;
                // Keys.Back is Backspace; it removes the last character of the selected textbox.
                case Keys.Back:
                    var textbox = item as Textbox;
                    if (textbox != null && !string.IsNullOrEmpty(textbox.Text))
                    {
                        textbox.Text = textbox.Text.Substring(0, textbox.Text.Length - 1);
                    }
                    break;
            }
        }

        /// <summary>A typed character for the selected textbox (characters the font cannot draw are ignored).</summary>
        internal void HandleText(char c)
        {
            var textbox = InputMenu.Selected as Textbox;
            // Characters the sprite font has no glyph for are dropped, so Text holds only drawable
            // characters.
            if (textbox != null && NormalFont.Characters.Contains(c))
            {
                textbox.Text += c;
            }
        }

        internal void HandleMouseMove(Point position)
        {
            Menu menu = InputMenu;
            int index = menu.ItemAt(position);
            if (index >= 0)
            {
                // Select raises MenuItemDeactivated only when the index actually changes.
                menu.Select(index);
            }
        }

        internal void HandleClick(Point position)
        {
            // A click anywhere closes a non-modal popup and is not passed on.
            if (popup != null && !popupModal)
            {
                HidePopup();
                return;
            }
            Menu menu = InputMenu;
            int index = menu.ItemAt(position);
            if (index >= 0)
            {
                menu.Select(index);
                // A click selects and activates the item in one step.
                menu.MenuItems[index].Activate(this);
            }
        }

        private void Window_TextInput(object sender, TextInputEventArgs e)
        {
            typed.Add(e.Character);
        }

        #endregion

        #region Drawing

        /// <summary>Scales the 800x480 layout to a back buffer of that size.</summary>
        public void Resizing(int width, int height)
        {
            // E.g. a 1600x960 back buffer gives scale (2,2); 1280x480 gives (1.6,1) and textScale
            // 1.
            scale = new Vector2(width / (float)Reference.Width, height / (float)Reference.Height);
            textScale = Math.Min(scale.X, scale.Y);
        }

        /// <summary>Draws the actual menu and the popup or message box shown (calls Begin and End).</summary>
        public void Draw(GameTime gameTime)
        {
            Menu shown = popup;
            spriteBatch.Begin();
            Menus[ActualMenu].Draw(spriteBatch, Color.White);
            if (shown != null)
            {
                if (popupModal)
                {
                    // Translucent black over the whole screen dims the actual menu under a modal
                    // popup.
                    spriteBatch.Draw(white, ToScreen(Reference), Color.Black * 0.6f);
                }
                shown.Draw(spriteBatch, Color.White);
            }
            spriteBatch.End();
        }

        internal Rectangle ToScreen(Rectangle area)
        {
            // Converts the edges rather than the size, so neighbouring areas stay touching after
            // truncation: X 0..100 at scale 1.5 gives Left 0, Right 150 and Width 150.
            int left = (int)(area.Left * scale.X);
            int top = (int)(area.Top * scale.Y);
            return new Rectangle(left, top, (int)(area.Right * scale.X) - left, (int)(area.Bottom * scale.Y) - top);
        }

        /// <summary>
        /// Draws the lines of text vertically centred in area, each placed by align (0 left, 0.5 centred, 1 right) within
        /// an 8-unit padding; text wider than that shrinks to fit.
        /// </summary>
        internal void DrawText(SpriteBatch spriteBatch, string text, Rectangle area, Color color, float align, float size = 1f)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            Rectangle screen = ToScreen(area);
            float padding = 8 * scale.X;
            // Removing "\r" keeps Windows line endings from leaving stray characters at line ends.
            string[] lines = text.Replace("\r", string.Empty).Split('\n');
            float[] widths = new float[lines.Length];
            float widest = 0f;
            for (int i = 0; i < lines.Length; i++)
            {
                widths[i] = NormalFont.MeasureString(lines[i]).X;
                widest = Math.Max(widest, widths[i]);
            }
            // The size is textScale times size, lowered if the widest line would overflow the
            // padded width. E.g. a 400-pixel area at scale 1 leaves 384 pixels, so a 480-pixel
            // line gives 0.8.
            float textSize = Math.Min(textScale * size, (screen.Width - 2 * padding) / widest);
            float lineHeight = NormalFont.LineSpacing * textSize;
            // Starts half the block height above the area's centre, so the lines sit centred
            // vertically.
            float y = screen.Center.Y - lines.Length * lineHeight / 2;
            for (int i = 0; i < lines.Length; i++)
            {
                // align shares out the spare width: 0 puts the line at the left padding, 0.5
                // centres it and 1 right-aligns it.
                float x = screen.X + padding + (screen.Width - 2 * padding - widths[i] * textSize) * align;
                spriteBatch.DrawString(NormalFont, lines[i], new Vector2((int)x, (int)y), color, 0f, Vector2.Zero, textSize, SpriteEffects.None, 0f);
                y += lineHeight;
            }
        }

        internal void DrawBox(SpriteBatch spriteBatch, Rectangle area, Color fill, Color border)
        {
            Rectangle screen = ToScreen(area);
            spriteBatch.Draw(white, screen, fill);
            // The 2-pixel border is drawn inside the filled area and after the fill, so it sits on
            // top.
            MenuHelper.DrawBorder(spriteBatch, white, screen, border, 2);
        }

        /// <summary>Draws the texture as large as fits into area, keeping its aspect ratio, centred.</summary>
        internal void DrawFitted(SpriteBatch spriteBatch, Texture2D texture, Rectangle area, Color color)
        {
            Rectangle screen = ToScreen(area);
            // Takes the smaller ratio so the texture fits both dimensions: a 200x100 texture in a
            // 100x100 area gives fit 0.5 and is drawn at 100x50.
            float fit = Math.Min(screen.Width / (float)texture.Width, screen.Height / (float)texture.Height);
            int width = (int)(texture.Width * fit);
            int height = (int)(texture.Height * fit);
            spriteBatch.Draw(texture, new Rectangle(screen.Center.X - width / 2, screen.Center.Y - height / 2, width, height), color);
        }

        #endregion

        public void Dispose()
        {
            // Removes the text input handler added in Load and frees the fill texture created
            // there.
            game.Window.TextInput -= Window_TextInput;
            white.Dispose();
        }
    }
}
