using System;
using System.Collections.Generic;
using BrariTro.Episode1.Configuration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.TextureMenu
{
    public abstract class ADisplayable
    {
        public string Name { get; set; }
        public bool Visible { get; set; }
    }

    public abstract class AMenuItem : ADisplayable
    {
        public bool IsEnabled { get; set; }
    }

    public class MenuItemAction
    {
        public string Method { get; set; }
        public string Target { get; set; }
        public string Argument { get; set; }
    }

    public class MenuItem : AMenuItem
    {
        public MenuItemAction Action { get; set; }
    }

    public class Button : MenuItem { }

    public class Checkbox : AMenuItem
    {
        public bool IsChecked { get; set; }
        public event Action<Checkbox> CheckedChanged;
    }

    public class Textbox : AMenuItem
    {
        public string Text { get; set; }
    }

    public class Label : ADisplayable
    {
        public string Text { get; set; }
        public Color TextColor { get; set; }
    }

    public class ImageItem : ADisplayable
    {
        public Texture2D Texture { get; set; }
    }

    public class ListView : AMenuItem
    {
        public List<string> Options { get; set; }
        public int SelectedIndex { get; set; }
        public void TraverseItems(int count) { throw new NotImplementedException(); }
    }

    public interface IInlineList
    {
        void SettingsApplied();
    }

    public class InlineStringList : AMenuItem, IInlineList
    {
        public List<string> Options { get; set; }
        public string SelectedValue { get; set; }
        public int SelectedIndex { get; set; }
        public void SettingsApplied() { throw new NotImplementedException(); }
    }

    public class InlineTextureList : AMenuItem, IInlineList
    {
        public List<ModelPreset> Options { get; set; }
        public ModelPreset SelectedValue { get; set; }
        public int SelectedIndex { get; set; }
        public void SettingsApplied() { throw new NotImplementedException(); }
    }

    public class Menu
    {
        public List<AMenuItem> MenuItems { get; set; }
        public List<ADisplayable> InactiveItems { get; set; }
        public int SelectedItem { get; set; }
        public bool ContentLoaded { get; private set; }
        public event EventHandler MenuActivated;
        public event EventHandler MenuDeactivated;
        public event Action<AMenuItem> MenuItemDeactivated;
        public void LoadContent(ContentManager content, MenuManager manager) { throw new NotImplementedException(); }
        public void Draw(SpriteBatch spriteBatch, Color color) { throw new NotImplementedException(); }
    }

    public class MenuManager : IDisposable
    {
        public static MenuManager Load(string path, Game game, GraphicsDevice device, SpriteBatch spriteBatch, ContentManager content) { throw new NotImplementedException(); }
        public Dictionary<string, ADisplayable> Displayables { get; private set; }
        public Dictionary<string, Menu> Menus { get; private set; }
        public Menu this[string name] { get { return Menus[name]; } }
        public string ActualMenu { get; private set; }
        public SpriteFont NormalFont { get; private set; }
        public event Action<string, Exception> NavigationFailed;
        public void SetMenu(string name) { throw new NotImplementedException(); }
        public void SetMenu(string name, bool clearHistory) { throw new NotImplementedException(); }
        public void NextMenu(string name) { throw new NotImplementedException(); }
        public void Back() { throw new NotImplementedException(); }
        public void ShowPopup(string name) { throw new NotImplementedException(); }
        public void HidePopup() { throw new NotImplementedException(); }
        public void ShowMessageBox(string text, bool error) { throw new NotImplementedException(); }
        public void ShowModalMessageBox(string text, bool error) { throw new NotImplementedException(); }
        public void ResetInput() { throw new NotImplementedException(); }
        public void Resizing(int width, int height) { throw new NotImplementedException(); }
        public void Update(GameTime gameTime) { throw new NotImplementedException(); }
        public void Draw(GameTime gameTime) { throw new NotImplementedException(); }
        public void Dispose() { }
    }

    public static class MenuHelper
    {
        public static Texture2D CreateFillTexture(Color color, GraphicsDevice device) { throw new NotImplementedException(); }
        public static void DrawBorder(SpriteBatch spriteBatch, Texture2D texture, Rectangle rect, Color color, int width) { throw new NotImplementedException(); }
    }
}
