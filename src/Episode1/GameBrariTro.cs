/*
 * Runs the game as a small state machine in which Update and Draw only forward to the current
 * updateCallback and drawCallback pair. That pair moves from the app loading screen to the menus,
 * then to a level loading screen and the level, and back to the menus on Escape or at game end.
 * Heavy setup runs on thread-pool threads: InitializeApp builds the session, menus and presets,
 * and InitializeGame_Local or InitializeGame_Network builds the level, characters and players.
 * Meanwhile the game thread polls ContentLoaded, or initializedLevel with gameInitializing, to
 * know when to switch. Menu controls are fetched by name into properties once and read back when a
 * game starts. Events from the MulticastClient and GameSession keep the group list, ready flags
 * and shared game settings in step with the menus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BrariTro.Episode1.Configuration;
using BrariTro.Episode1.Levels;
using BrariTro.Controller.AI;
using BrariTro.Episode1.Controller;
using ExternalClasses.Sounds;
using ExternalClasses.Animations;
using BrariTro.Util;
using BrariTro.Episode1.Controller.Net;
using System.Collections.Specialized;
using CyviTia.Phone.Net;
using BrariTro.Episode1.Components;
using FarseerPhysics.Dynamics;
using FarseerPhysics;
using System.Diagnostics;
using BrariTro.GA;
using BrariTro.TextureMenu;
using CyviTia.XNA.RemoteController;
using System.Net;
using Microsoft.Xna.Framework.Media;
using System.Threading;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Phone.Tasks;

namespace BrariTro.Episode1
{
    public class GameBrariTro : Game
    {           
#region Static members
        /// <summary>
        /// Starting camera distance along Z. InitializeMatrices(Single) scales it by screen shape,
        /// so a 16:9 viewport keeps 8 and an 800x480 one (aspect 1.667) gets about 8.53.
        /// </summary>
        public const Single InitCameraDistance = 8.0f;
        private const Single MeterInPixels = 64.0f;
#endregion
#region Private fields

        private GraphicsDeviceManager graphics;
        private KeyboardState keyboardState;
        private RenderTarget2D fileRender;
        private TouchController touchController;

        private Boolean doScreenshot;
        /// <summary>
        /// Raised by InitializeGame_Begin on the worker thread and cleared by UpdateLodingLevel on
        /// the game thread. Together with initializedLevel it tells the game thread that a level
        /// build has finished.
        /// </summary>
        private Boolean gameInitializing;
        /// <summary>
        /// Path of the level whose build has finished. InitializeGame_End writes it last, so a
        /// match with the selected map means characters, HUD and game manager all exist. EndGame
        /// and InitializeGame_Begin reset it to empty so the next start rebuilds.
        /// </summary>
        private String initializedLevel;
        /// <summary>
        /// Device supplied by the second constructor; when set, the GraphicsDevice property returns
        /// it instead of the one the Game creates.
        /// </summary>
        private GraphicsDevice levelEditorDevice;

        private MulticastClient client;
        private GameSession session;
        private MultiplayerController multiplayer;

        private Texture2D loading;
        private Texture2D loadingProgressPoint;

        /// <summary>
        /// The current frame handlers. Update and Draw forward to these, and the loading, menu and
        /// level phases swap them in pairs (constructor, InitializeLevel, GoToMenu, SwitchToLevel).
        /// </summary>
        private Action<GameTime> drawCallback;
        private Action<GameTime> updateCallback;

        /// <summary>
        /// Counter advanced once per update on the loading screens; DrawLoadingScreen draws half
        /// this many progress dots.
        /// </summary>
        private Int32 loadingPoints;
        #endregion
        #region Private model

        private Perspective perspective;
        private Camera camera;

        /// <summary>
        /// Update drives worker 0 directly and the menu and level callbacks drive the last worker.
        /// The workers in between are added to Components, so after components are cleared, EndGame
        /// and InitializeApp re-add indices 1 to Length - 2.
        /// </summary>
        private WorkItemScheduler scheduler;
        #endregion

        #region Public Fields

        public Model CharacterModel;        
        public SkinnedEffect CharacterModelEffect;

        //eksperymentalne
        private Boolean earlyFinish;
        #endregion

#region Properties

        /// <summary>
        /// Set last by InitializeApp on its worker thread. UpdateLoadingApp polls it, and
        /// LoadContent checks it so InitializeApp is queued only while it is false.
        /// </summary>
        public Boolean ContentLoaded { get; private set; }
        public Animations AnimData { get; private set; }
        public SoundEffectsCollection SoundEffectsData { get; private set; }

        
        public SpriteBatch SpriteBatch { get; set; }

        /// <summary>
        /// World physicis
        /// </summary>
        public World PhysicsWorld { get; private set; }

        public Matrix ViewMatrix { get; private set; }
        public Matrix ProjectionMatrix { get; private set; }

        /// <summary>
        /// Characters of a game.
        /// Key is the character name.
        /// </summary>
        public Dictionary<String, PlayableCharacter> characters { get; private set; }

        /// <summary>
        /// Player coresponding to a character. 
        /// A single player can control multiple characters at a time (for instance a player playing several 
        /// characters on a single keyboard).
        /// </summary>
        public Dictionary<String, APlayer> players { get; private set; }

        public ModelCollector ModelPresets { get; private set; }
        public HUD Hud { get; private set; }

        public MenuManager MM { get; private set; }

        /// <summary>
        /// Informacje dotyczące punktacji po zakończeniu gry
        /// </summary>
        public EndGameScoreList EndGameMenu { get; private set; }

        public GameStateManager GameManager { get; set; }

        /// <summary>
        /// Reports the preferred back buffer size, which ApplySettings may have clamped, not the
        /// viewport of the device in use.
        /// </summary>
        public Point ScreenSize { get { return new Point(graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight); } }

        public Boolean DynamicCamera { get { return ChboxCamera.IsChecked; } }

        /// <summary>
        /// Menu to open once the session reports a created game. It is cleared on success, on
        /// failure and when game info arrives.
        /// </summary>
        public String PendingNextScreen { get; internal set; }
        #endregion

        #region Public MenuItemControls

        public InlineTextureList[] ListCharacterModels { get; private set; }
        public Textbox[] PlayerNames { get; private set; }
        public Checkbox[] AIStatuses { get; private set; }
        #endregion

        #region Public Menu item controls

        public InlineTextureList ListMaps { get; private set; }

        public Checkbox ChboxFullscreen { get; private set; }
        public Checkbox ChboxCamera { get; private set; }

        public Checkbox ChboxVsync { get; private set; }
        public Checkbox ChboxMultisampling { get; private set; }
        public InlineStringList ListChangeResolution { get; private set; }

        public InlineStringList ListPlayerCount{ get; private set; }

        public InlineStringList ListLevelTime { get; private set; }
        public InlineStringList ListGameType { get; private set; }
        public InlineStringList ListKillsCount { get; private set; }
        public InlineStringList ListLivesCount { get; private set; }

        public Label LabelKillsCount { get; private set; }
        public Label LabelLivesCount { get; private set; }
        public Label LabelLevelTime { get; private set; }

        public Label LabelNowPlaying { get; private set; }

        public ListView ListViewGroup { get; private set; }
        public ListView ListViewMessages { get; private set; }
        public ImageItem[] ControllerImages { get; private set; }
        public Textbox TextBoxMultiplayerName { get; private set; }

        public MenuItem MenuItemReady { get; private set; }
        public MenuItem MenuItemCancel { get; private set; }
        public MenuItem MenuItemResume { get; private set; }
        public MenuItem MenuItemPause { get; private set; }
        #endregion
        #region Public mulitplayer related methods and members

        public Point ScreenPosition { get; private set; }

        #endregion

        /// <summary>
        /// Aktualnie wczytany (nie inicjalizowany) poziom
        /// </summary>
        public Level ActualLevel { get; private set; }
        /// <summary>
        /// The four rows of name, AI and character controls are sized from this, and
        /// InitializeMenuItems binds listCharacter1 to listCharacter4 into them.
        /// </summary>
        public Int32 MaxPlayers { get; private set; }

        /// <summary>
        /// Parsed from the listPlayerCount selection on every read, so it follows that list at
        /// once. InitializeGame_Network writes the group's member count into it before building
        /// players.
        /// </summary>
        public Int32 PlayerCount 
        {
            get
            {
                return Int32.Parse(((InlineStringList)this.MM.Displayables["listPlayerCount"]).SelectedValue);
            }
        }

        public Single CameraDistance { get; set; }
        public SoundEffectsPlayer SoundPlayer { get; set; }

        /// <summary>
        /// Hides the Game property so every use in this class, including the SpriteBatch and the
        /// character effect, targets the device passed by the editor when there is one.
        /// </summary>
        public new GraphicsDevice GraphicsDevice
        {
            get
            {
                if (this.levelEditorDevice != null)
                {
                    return this.levelEditorDevice;
                }
                return base.GraphicsDevice;
            }
        }

        /// <summary>
        /// True for any connection type other than None, so for master and slave alike. The session
        /// is created in InitializeApp, which has to have run first.
        /// </summary>
        public Boolean NewtworkGame
        {
            get
            {
                return this.session.Connection != GameSession.ConnectionType.None;
            }
        }

        public String PlayerAchievementsStatus { get; set; }

        public GameBrariTro() : this(null) { }

        /// <summary>
        /// Sets up the loading phase: both callbacks point at the app loading screen until
        /// UpdateLoadingApp sees ContentLoaded. The 800x480 back buffer is applied here so
        /// Perspective.Default reads that size; ApplySettings later replaces it with the saved
        /// resolution.
        /// </summary>
        public GameBrariTro(GraphicsDevice levelEditorDevice)
        {
            this.levelEditorDevice = levelEditorDevice;
            graphics = new GraphicsDeviceManager(this);
            MaxPlayers = 4;
            Content.RootDirectory = "Content";

            this.scheduler = new WorkItemScheduler(this, 4);

            this.CameraDistance = GameBrariTro.InitCameraDistance;
            this.drawCallback = this.DrawLoadingScreen;
            this.updateCallback = this.UpdateLoadingApp;
            this.ContentLoaded = false;
            this.graphics.DeviceReset += new System.EventHandler<EventArgs>(this.GraphicsDevice_DeviceReset);

            this.graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);

            // The client exists from construction, but InitializeApp is where its events and
            // packet processor are hooked.
            client = new MulticastClient(this);

            this.graphics.PreferredBackBufferWidth = 800;
            this.graphics.PreferredBackBufferHeight = 480;
            this.graphics.ApplyChanges();
            this.perspective = Perspective.Default(this.graphics);
            this.camera = new Camera();
        }

        private void GraphicsDevice_DeviceReset(object sender, EventArgs e)    
        {
            Console.WriteLine(e);
        }

        private void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            Console.WriteLine(e.GraphicsDeviceInformation);
        }

        #region Network game Netowrking events
        /// <summary>
        /// Starts the network build when the session reports ready. InitializeLevel commits the
        /// current menu's inline lists and queues InitializeGame_Network with the selected map.
        /// </summary>
        void session_GameSessionReady(GameSession ses)
        {
            this.InitializeLevel(InitializeGame_Network);
        }

        /// <summary>
        /// Any change in a member's ready flag redraws the Choose player rows and their ready
        /// icons.
        /// </summary>
        void session_ReadinessChanged(GroupMember gm)
        {
            this.InitializeControllerMenu_Network();
        }

        /// <summary>
        /// On success the join popup closes, any pending screen is dropped, and NewGame opens with
        /// its Next item enabled. On failure the session is closed so another group can be picked.
        /// </summary>
        void session_GameInfoDownloadSuccess(GameSession session, Boolean success)
        {
            if (success)
            {
                this.MM.HidePopup();
                this.PendingNextScreen = null;
                this.MM.SetMenu("NewGame", false);
                ((MenuItem)this.MM.Displayables["menuItemJGNext"]).IsEnabled = true;
            }
            else
            {
                this.session.Close();
                this.MM.ShowMessageBox("Unable to download game configuration.\nTry to join group later.", true);
            }
        }

        /// <summary>
        /// Mirrors one changed setting from the session's GameInfo into the matching menu list,
        /// keyed by setting name; unknown names are ignored.
        /// </summary>
        private void session_GameInfoChanged(String name)
        {
            switch (name)
            {
                case "Level":
                    try
                    {
                        // First throws when no map preset has this parameter. The empty catch
                        // absorbs that, so the current map stays selected.
                        ModelPreset map = ListMaps.Options.First(mp => mp.PresetType == ModelPresetType.Map && mp.Param == this.session.GameInfo[name]);
                        this.ListMaps.SelectedValue = map;
                    }
                    catch
                    {
                        //brak mapy
                    }
                    break;
                case "LevelTime":
                    this.ListLevelTime.SelectedValue = this.session.GameInfo[name];
                    break;
                case "FragLimit":
                    this.ListKillsCount.SelectedValue = this.session.GameInfo[name];
                    break;
                case "LivesNumber":
                    this.ListLivesCount.SelectedValue = this.session.GameInfo[name];
                    break;
                case "PlayerCount":
                    this.ListPlayerCount.SelectedValue = this.session.GameInfo[name];
                    // If the group already has more members than the new count allows, this
                    // instance leaves it; for example, a count of 2 with three present closes the
                    // session.
                    var count = Int32.Parse(ListPlayerCount.SelectedValue);
                    if (client.Presence.Count > count)
                    {
                        this.session.Close();
                        this.MM.ShowMessageBox("Selected group is full.\nTry another.", false);
                    }
                    break;
                case "GameType":
                    this.ListGameType.SelectedValue = this.session.GameInfo[name];
                    // A new game type changes which limit list is shown, so the menu is
                    // reconfigured here.
                    this.ReconfigureNewGameMenu();
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Completes CreateGame for network games. On success it moves to the screen CreateGame
        /// stored, unless that menu is already showing. On failure it clears the stored screen and
        /// reports the group as taken.
        /// </summary>
        void session_CreateGameSessionSuccess(GameSession arg1, Boolean success)
        {
            if (success)
            {
                if (this.PendingNextScreen != null && this.PendingNextScreen != this.MM.ActualMenu)
                {
                    this.MM.HidePopup();
                    this.MM.SetMenu(this.PendingNextScreen, false);
                    this.PendingNextScreen = null;
                }

            }
            else
            {
                this.PendingNextScreen = null;
                this.MM.ShowMessageBox("Selected group is not empty.\nPlease choose other one.", true);
            }
        }

        /// <summary>
        /// The wording depends on createNetGame, which CreateNetGame sets.
        /// </summary>
        void client_InitializationFailed(Exception obj)
        {
            if (this.createNetGame)
                this.MM.ShowMessageBox("Connect to a Wi-Fi access point before creating a game.", true);
            else
                this.MM.ShowMessageBox("Connect to a Wi-Fi access point before joining a game group.", true);
        }
        #endregion

        #region Network game Netowrking private methods

        private Boolean createNetGame = false;

        /// <summary>
        /// Keeps ListViewGroup in step with the client's presence list: additions are appended,
        /// while removals and resets rebuild the list.
        /// </summary>
        private void Presence_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    lock (this.ListViewGroup)
                    {
                        foreach (GroupMember gm in e.NewItems)
                        {
                            this.AddToPresenceList(gm);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    this.RecreatePresenceList(true);
                    break;
            }
            // In a network game the Choose player rows are refreshed at the scheduler's highest
            // priority. A newcomer also clears this player's ready flag, so readiness is confirmed
            // again for the new group.
            if (NewtworkGame)
            {
                scheduler.Schedule(new WorkItem { Callback = this.InitializeControllerMenu_Network }, scheduler.MaxPriority);

                if (e.Action == NotifyCollectionChangedAction.Add)
                    session.Ready = false;
            }
        }

        void client_GroupMembershipChanged(MulticastClient cl, Boolean status)
        {
            // The change is queued on the scheduler with priority 1 and handled by
            // GroupMembershipChanged, so menu items are not modified inside the client's event
            // handler.
            scheduler.Schedule(new WorkItem1<Boolean> { Arg1 = status, Callback = this.GroupMembershipChanged }, 1);
        }

        /// <summary>
        /// A status of true rebuilds the group list, shows Leave, enables Next and clears old chat
        /// messages. A status of false empties the group list and hides or disables those items.
        /// </summary>
        private void GroupMembershipChanged(Boolean status)
        {
            this.RecreatePresenceList(status);
            this.MM.Displayables["menuItemLeave"].Visible = status;
            ((MenuItem)this.MM.Displayables["menuItemJGNext"]).IsEnabled = status;

            if (status)
            {
                ListViewMessages.Options.Clear();
            }
        }

        private void RecreatePresenceList(Boolean status)
        {
            this.ListViewGroup.Options.Clear();
            if (status)
            {
                // Iterates a copy so the presence collection can change while rows are added.
                var pcpy = client.Presence.ToArray();
                foreach (GroupMember gm in pcpy)
                {
                    this.AddToPresenceList(gm);
                }
            }
        }

        private void AddToPresenceList(GroupMember item)
        {
            // Row text is the member ID, a dot, the name, two spaces and the IP address. A row
            // with identical text is not added twice.
            var name = String.Format("{0}. {1}  {2}", item.ID, item.Name, item.EndPoint.Address.ToString());

            if (!this.ListViewGroup.Options.Contains(name))
                this.ListViewGroup.Options.Add(name);
        }

        private void SetReadyImage(GroupMember gm, ImageItem image)
        {
            // Texture 8 of the Controllers preset is shown for a member whose ReadyToPlay is set,
            // and texture 7 otherwise.
            image.Texture = gm.ReadyToPlay ? this.ModelPresets["Controllers"].Textures[8].Texture : this.ModelPresets["Controllers"].Textures[7].Texture;
            image.Visible = true;
        }
       #endregion

        #region Public Programm managment
        /// <summary>
        /// Initializes matrices
        /// </summary>
        /// <param name="aspectRatio">Viewport.AspectRatio</param>
        public void InitializeMatrices(Single aspectRatio)
        {
            // Default camera: looks from (0, 1, d) at the origin with a 45-degree field of view,
            // near plane 0.1 and far plane 1000. The distance d is scaled by 16:9 over the aspect
            // ratio, so narrower screens push the camera back; at 4:3 (1.333), d = 8 x 1.333 =
            // 10.67.
            this.ViewMatrix = Matrix.Identity;
            // Resetting to the initial distance first keeps repeated calls from compounding the
            // scale.
            this.CameraDistance = InitCameraDistance;
            //zmienia kąt z jakiego widać postacie
            this.CameraDistance = 1.7777778f / aspectRatio * this.CameraDistance;

            this.ViewMatrix = Matrix.CreateLookAt(new Vector3(0, 1, this.CameraDistance), Vector3.Zero, Vector3.Up);
            this.ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, 0.1f, 1000f);
        }

        /// <summary>
        /// Used when a level's view configuration supplies its own matrices, as with the dynamic
        /// camera.
        /// </summary>
        public void InitializeMatrices(Matrix view, Matrix projection)
        {
            this.ViewMatrix = view;
            this.ProjectionMatrix = projection;
        }

        /// <summary>
        /// Aims the view from the given position at the origin and takes the projection from the
        /// perspective object.
        /// </summary>
        public void InitializeMatrices(Perspective perspective, Vector3 cameraPosition)
        {
            this.ViewMatrix = Matrix.CreateLookAt(cameraPosition, Vector3.Zero, Vector3.Up);
            this.ProjectionMatrix = perspective.PerspectiveFiledOfView();
        }


        /// <summary>
        /// Projects with an identity world matrix, so WorldPosition must already be in world space.
        /// The result is in viewport pixels of whichever device the GraphicsDevice property
        /// returns.
        /// </summary>
        public Vector2 WorldToScreenPosition(Vector3 WorldPosition)
        {
            // Get the 3d vector window position
            Vector3 nearSource = this.GraphicsDevice.Viewport.Project(WorldPosition, this.ProjectionMatrix, this.ViewMatrix, Matrix.Identity);

            // Convert to a 2d vector (ignore the depth f = 0..1 information)
            Vector2 myvec2D = new Vector2(nearSource.X, nearSource.Y);

            // -----------------------
            // Return the 2d vector.
            // Now simply draw your 2d at the returned position and the two will match up!
            // -----------------------
            return myvec2D;
        }

        /// <summary>
        /// Depth 1 unprojects onto the far plane; passing 0 gives the near plane, and the line
        /// between the two results is the ray under that pixel.
        /// </summary>
        public Vector3 ScreenToWorldPosition(Vector2 position)
        {
            return ScreenToWorldPosition(position, 1);
        }

        public Vector3 ScreenToWorldPosition(Vector2 position, Single depth)
        {
            // Get the 3d vector window position
            Vector3 nearSource = new Vector3(position, depth);
            return this.GraphicsDevice.Viewport.Unproject(nearSource, this.ProjectionMatrix, this.ViewMatrix, Matrix.Identity);
        }
#endregion
        #region Public Outer methods

        /// <summary>
        /// Local start: stops with a popup when names or characters repeat; otherwise it builds the
        /// selected level with InitializeGame_Local on the thread pool.
        /// </summary>
        public void StartGame()
        {
            if (!this.ValidatePlayerConfiguration())
            {
                return;
            }

            this.InitializeLevel(InitializeGame_Local);
        }

        /// <summary>
        /// Shared by local and network starts. It commits the inline lists on the current menu.
        /// Then, when the selected map is not the level already built, it swaps to the level
        /// loading screen and runs backgroundInitializer off the game thread with the map's Param
        /// as the level path. UpdateLodingLevel then polls until that worker finishes.
        /// </summary>
        private void InitializeLevel(WaitCallback backgroundInitializer)
        {
            foreach (AMenuItem menuitem in this.MM[MM.ActualMenu].MenuItems)
            {
                if (menuitem is IInlineList)
                {
                    (menuitem as IInlineList).SettingsApplied();
                }
            }

            // On a rebuild this flag is cleared again below and raised by InitializeGame_Begin on
            // the worker, so UpdateLodingLevel switches only after that worker has run.
            this.gameInitializing = true;
            if (this.initializedLevel != (this.ListMaps.SelectedValue as ModelPreset).Param)
            {
                this.loadingPoints = 0;
                // Level loading runs at a 30 ms frame step; UpdateLodingLevel sets 333333 ticks
                // (about 33.3 ms) once the level is ready.
                this.TargetElapsedTime = TimeSpan.FromMilliseconds(30);
                this.gameInitializing = false;

                this.initializedLevel = String.Empty;

                this.updateCallback = this.UpdateLodingLevel;
                this.drawCallback = this.DrawLoadingScreen;
                // Both new callbacks run once straight away with null time, advancing the dot
                // counter and drawing the loading screen before the work is queued.
                this.updateCallback(null);
                this.drawCallback(null);

                ThreadPool.QueueUserWorkItem(backgroundInitializer, (this.ListMaps.SelectedValue as ModelPreset).Param);
            }
        }

        /// <summary>
        /// Compares each pair among the first PlayerCount rows and fails when two share a name or a
        /// character choice. For example, with three players, rows 0 and 2 on the same character
        /// fail and WarningPopup1 is shown.
        /// </summary>
        private Boolean ValidatePlayerConfiguration()
        {
            Boolean allPlayerNamesAreDifferent = true;
            Int32 actualPlayerCount = PlayerCount;
            for (int i = 0; i < actualPlayerCount - 1; i++)
            {
                for (int j = i + 1; allPlayerNamesAreDifferent && j < actualPlayerCount; j++)
                {
                    if (this.PlayerNames[i].Text == this.PlayerNames[j].Text
                        || this.ListCharacterModels[i].SelectedIndex == this.ListCharacterModels[j].SelectedIndex)
                    {
                        allPlayerNamesAreDifferent = false;
                        break;
                    }
                }
            }

            if (!allPlayerNamesAreDifferent)
            {
                this.MM.ShowPopup("WarningPopup1");
            }
            return allPlayerNamesAreDifferent;
        }

        /// <summary>
        /// Tears a game down and shows scores. The score list is built before
        /// DisposeAndCleanComponents runs, and initializedLevel is cleared so the next start
        /// reloads the level. The share text is composed from the first score row, then the session
        /// is closed and control returns to the menus.
        /// </summary>
        public void EndGame()
        {
            this.MM.HidePopup();
            MediaPlayer.Pause();
            EndGameMenu = new EndGameScoreList(this, MM.Menus["EndGame"]);
            EndGameMenu.Initialize();
            this.initializedLevel = String.Empty;
            this.MM.SetMenu("EndGame");

            DisposeAndCleanComponents();
            // Clearing components removed the scheduler's middle workers, so indices 1 to Length -
            // 2 go back in; worker 0 and the last are updated directly elsewhere.
            for (Int32 i = 1; i < scheduler.Workers.Length - 1; i++)
            {
                Components.Add(scheduler.Workers[i]);
            }

            // Sharing is offered only when the game manager reports GameOver.
            this.MM.Displayables["buttonShare"].Visible = this.GameManager.GameOver;
            this.MM.Displayables["imageItemSocial"].Visible = this.GameManager.GameOver;
            // A visible first icon selects the winner's wording; otherwise the first row's name
            // leads. Both texts end with the first row's kills label and say multi or single
            // player according to NewtworkGame.
            if (this.EndGameMenu.IconsImages[0].Visible)
                this.PlayerAchievementsStatus = String.Format("You won BrariTro's {0} {1}player game! Achievements:\n{2}",ListGameType.SelectedValue, NewtworkGame? "multi": "single", this.EndGameMenu.LabelKills[0].Text);
            else
                this.PlayerAchievementsStatus = String.Format("{0}'s BrariTro {1} {3}player game achievements:\n{2}",this.EndGameMenu.LabelNames[0].Text, ListGameType.SelectedValue, this.EndGameMenu.LabelKills[0].Text, NewtworkGame? "multi": "single");

            session.Close();

            this.GoToMenu();
        }

        /// <summary>
        /// Opens the phone's status-sharing task with the text EndGame composed; LeaveGame empties
        /// that text.
        /// </summary>
        public void ShareAchievements()
        {
            new ShareStatusTask { Status = this.PlayerAchievementsStatus }.Show();
        }

        /// <summary>
        /// Switches to the menu phase: each frame updates MM, the game components and the
        /// scheduler's last worker, and Draw hands over to MM.Draw. MM's input is reset before the
        /// callbacks change.
        /// </summary>
        private void GoToMenu()
        {
            this.MM.ResetInput();
            this.IsMouseVisible = true;
            this.updateCallback = (gt) =>
                {
                    this.MM.Update(gt);
                    base.Update(gt);
                    scheduler.LastWorker.Update(gt);
                };
            this.drawCallback = this.MM.Draw;
        }

        /// <summary>
        /// Marks the coming NewGame screen as creating a network session; CreateGame and
        /// MenuNewGame_Activated read this flag.
        /// </summary>
        public void CreateNetGame()
        {
                this.createNetGame = true;
                this.MM.NextMenu("NewGame"); 
        }

        /// <summary>
        /// For a network game, the chosen settings are committed and sent with the group index and
        /// name to CreateGameSession. The screen change then waits for
        /// session_CreateGameSessionSuccess, with a modal box shown meanwhile. A local game just
        /// commits and moves on.
        /// </summary>
        public void CreateGame(String nextScreen)
        {
            if (createNetGame)
            {
                this.ApplyOptions();
                this.PendingNextScreen = nextScreen;

                this.MM.ShowModalMessageBox("Creating a new game session ....\r\nPatience please", false);

                session.CreateGameSession(((InlineStringList)this.MM.Displayables["listChooseGroupNewGame"]).SelectedIndex, this.TextBoxMultiplayerName.Text,
                    ListMaps.SelectedValue.Param, ListPlayerCount.SelectedValue, this.ListGameType.SelectedValue, this.ListLivesCount.SelectedValue, this.ListLevelTime.SelectedValue, this.ListKillsCount.SelectedValue);
            }
            else
            {
                this.ApplySettingsAndNext(nextScreen);
            }
        }

        /// <summary>
        /// Toggles this player's ready flag only after the name and character checks pass; the
        /// Ready and Cancel items then swap.
        /// </summary>
        public void PlayerReady()
        {
            if (!ValidatePlayerConfiguration())
            {
                return;
            }

            this.session.Ready = !this.session.Ready;
            SetReadyButton();
        }

        /// <summary>
        /// Exactly one of Ready and Cancel is visible and enabled. While this player is ready, the
        /// character lists are locked, and the first name can be edited only by a master that is
        /// not ready.
        /// </summary>
        private void SetReadyButton()
        {
            this.MenuItemReady.Visible = !this.session.Ready;
            this.MenuItemReady.IsEnabled = !this.session.Ready;

            this.MenuItemCancel.Visible = this.session.Ready;
            this.MenuItemCancel.IsEnabled = this.session.Ready;

            this.PlayerNames[0].IsEnabled = !this.session.Ready && this.session.Connection == GameSession.ConnectionType.Master;

            for (Int32 i = 0; i < this.MaxPlayers; i++)
            {
                this.ListCharacterModels[i].IsEnabled = !this.session.Ready;
            }
        }

        /// <summary>
        /// Runs the full EndGame teardown, then empties the share text and hides the share button
        /// that EndGame may have shown.
        /// </summary>
        public void LeaveGame()
        {
            this.EndGame();
            this.PlayerAchievementsStatus = String.Empty;
            Button button = (Button)this.MM.Displayables["buttonShare"];
            button.Visible = false;
        }

        /// <summary>
        /// Reads a "WIDTHxHEIGHT" value from the resolution list; a width under 480 becomes 800 and
        /// a height under 480 becomes 480, so "640x400" gives 640x480. After the device changes are
        /// applied, MM is resized and the perspective and camera are rebuilt for the new buffer.
        /// </summary>
        public void ApplySettings()
        {
            var resolution = ListChangeResolution.SelectedValue.Split(new Char[] {'x'});
            int w = Int32.Parse(resolution[0]);
            int h = Int32.Parse(resolution[1]);
            this.graphics.PreferredBackBufferWidth = w >= 480 ? w : 800;
            this.graphics.PreferredBackBufferHeight = h >= 480 ? h : 480;

            this.graphics.IsFullScreen = ChboxFullscreen.IsChecked;
            this.graphics.SynchronizeWithVerticalRetrace = ChboxVsync.IsChecked;
            this.graphics.PreferMultiSampling = ChboxMultisampling.IsChecked;
            this.graphics.ApplyChanges();

            this.MM.Resizing(graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);

            ListChangeResolution.SettingsApplied();

            this.perspective = Perspective.Default(this.graphics);
            this.camera = new Camera();
        }

        public void ApplySettingsAndNext(String menu)
        {
            this.ApplyOptions();

            this.MM.NextMenu(menu);
        }

        /// <summary>
        /// Commits every inline list on the current menu, the same step InitializeLevel performs
        /// before building a level.
        /// </summary>
        public void ApplyOptions()
        {
            IEnumerable<IInlineList> iiList = MM[MM.ActualMenu].MenuItems.Where(mi => mi is IInlineList).Select(mi => mi as IInlineList);
            foreach (IInlineList iil in iiList)
            {
                iil.SettingsApplied();
            }
        }

        /// <summary>
        /// Asks the session to join the group picked in listChooseGroup under the multiplayer name.
        /// The modal box stays until session_GameInfoDownloadSuccess hides it or shows an error.
        /// </summary>
        public void JoinGroup()
        {
            this.MM.ShowModalMessageBox("Please wait until you are joined into game session.",false);
            var serversList = this.MM.Displayables["listChooseGroup"] as InlineStringList;
            session.JoinGameSession(serversList.SelectedIndex, this.TextBoxMultiplayerName.Text);
        }

        /// <summary>
        /// Joins the chosen group's address directly through the client on a fixed port, without a
        /// game session, using the multiplayer name as the client name.
        /// </summary>
        public void FindRemoteGamepad()
        {
            var serversList = this.MM.Displayables["listChooseGroup"] as InlineStringList;
            client.ClientName = this.TextBoxMultiplayerName.Text;
            client.JoinGroup(session.GetAddress(serversList.SelectedIndex), 56982);
        }

        public void LeaveGroup()
        {
            this.session.Close();
        }

        /// <summary>
        /// The master's Back action on NewGame, set in MenuNewGame_Activated: leave the group, then
        /// go back.
        /// </summary>
        public void LeaveAndBack()
        {
            this.LeaveGroup();
            this.MM.Back();
        }

        /// <summary>
        /// Uzależnia opcje od inline opcji gametype
        /// </summary>
        public void ReconfigureNewGameMenu()
        {
            // Shows only the limit controls for the selected game type; the other two modes'
            // labels and lists are hidden and disabled. Unknown types leave the menu as it is.
            switch (this.ListGameType.SelectedValue)
            {
                case "Frag limit":
                    this.NewGameFrags();
                    break;
                case "Time limit":
                    this.NewGameTime();
                    break;
                case "Live limit":
                    this.NewGameLives();
                    break;
                default:
                    break;
            }
        }


#endregion

#region Private Outer methods

        /// <summary>
        /// Hands Update and Draw to the level. The cursor is hidden while playing and shown again
        /// by GoToMenu.
        /// </summary>
        public void SwitchToLevel()
        {
            this.IsMouseVisible = false;
            this.drawCallback = this.DrawLevel;
            this.updateCallback = this.UpdateLevel;
        }

        public void SendMessage()
        {
            Textbox message = (Textbox)this.MM.Displayables["textBoxMessage"];
            // Sends only while the client is in a group and the box holds text; the box is cleared
            // after sending.
            if (this.client.InClub && message.Text != null && message.Text.Length > 0)
            {
                this.client.SendMessage(message.Text);
                message.Text = String.Empty;
            }
        }

        public void Ping()
        {
            // Registers the client's ProcessPing through AddUniquePacketProcessor.
            this.client.AddUniquePacketProcessor(this.client.ProcessPing);
        }

        public void PingTest()
        {
            this.client.PingTest();
        }

        /// <summary>
        /// Sends the ping test log from isolated storage. Any failure, including a missing file
        /// under FileMode.Open, is shown in a message box with the exception type and message.
        /// </summary>
        public void UploadLog()
        {
            try
            {
                using (var file = IsolatedStorageFile.GetUserStoreForApplication().OpenFile("pingtest.log", FileMode.Open))
                {
                    this.client.UploadFile(file, "pingtest.log");
                }
            }
            catch (Exception ex)
            {
                this.MM.ShowMessageBox(String.Format("Upload failed\r\n{0}\r\n{1}", ex.GetType().Name, ex.Message),true);
            }
        }

        private void MenuManager_NavigationFailed(string menuname, Exception exc)
        {
            // Quits only when a navigation with no target fails while MainMenu is showing.
            if (menuname == null && this.MM.ActualMenu == "MainMenu")
            {
                this.Exit();
            }
        }

        /// <summary>
        /// Final stage of a build on the worker thread: maps the game type to its limit, creates
        /// the game state manager, HUD and camera, and starts music. Only then does it store
        /// levelPath in initializedLevel, the signal UpdateLodingLevel waits for.
        /// </summary>
        private void InitializeGame_End(String levelPath)
        {
            // Worker 3 is added only when it is not the scheduler's last worker, which the update
            // callbacks drive themselves.
            if (3 < scheduler.Workers.Length - 1)
            {
                this.Components.Add(scheduler.Workers[3]);
            }
            GameType gameType;
            PositionFactors posFactor = PositionFactors.Kills;
            // Limits not used by the chosen mode keep these defaults: 99 frags, 99 lives and 5
            // minutes.
            Int32 fragLimit = 99;
            Int32 livesCount = 99;
            Int32 gameTime = 5;
            System.Console.WriteLine(" game type selected : "+this.ListGameType.SelectedValue);
            switch (this.ListGameType.SelectedValue)
            {
                case "Frag limit":
                    gameType = GameType.Frags;
                    fragLimit = Int32.Parse(this.ListKillsCount.SelectedValue);
                    break;
                case "Time limit":
                    gameType = GameType.Time;
                    // Only the first two characters of the time choice are parsed, so a value such
                    // as "10 min" gives 10 minutes; the value needs at least two characters.
                    gameTime = Int32.Parse(String.Empty + this.ListLevelTime.SelectedValue[0] + this.ListLevelTime.SelectedValue[1]);
                    break;
                case "Live limit":
                    gameType = GameType.Lives;
                    // Live-limit games rank players by lives instead of kills.
                    posFactor = PositionFactors.Lives;
                    livesCount = Int32.Parse(String.Empty + this.ListLivesCount.SelectedValue);
                    break;
                default:
                    // Any other game type falls back to a frag game with the default limit of 99.
                    gameType = GameType.Frags;
                    break;
            }

            // The HUD is created once and reused across games. It is added to Components again
            // below because each build clears them.
            if (this.Hud == null)
            {
                this.Hud = new HUD(this, MM.Menus["HUD"], MM);
            }

            this.GameManager = new GameStateManager(this, gameType, posFactor, new TimeSpan(0, gameTime, 00), fragLimit, livesCount);
            Components.Add(GameManager);

            // A level without its own view settings gets default ones. With the dynamic camera,
            // the camera's Z is pulled 5 percent toward the origin, so 20 becomes 19.
            if (this.ActualLevel.Config.ViewConfig == null)
            {
                this.ActualLevel.Config.ViewConfig = new CameraAndPerspective();
                if (this.DynamicCamera)
                {
                    this.ActualLevel.Config.ViewConfig.CameraConfig.Position.Z -= this.ActualLevel.Config.ViewConfig.CameraConfig.Position.Z / 20f;
                }
            }

            // Only the dynamic camera replaces the matrices that InitializeGame_Begin set from the
            // aspect ratio.
            if (this.DynamicCamera)
            {
                this.InitializeMatrices(this.ActualLevel.Config.ViewConfig.CameraConfig.CameraLookAt(), this.ActualLevel.Config.ViewConfig.PerspectiveConfig.PerspectiveFiledOfView());
            }

            Components.Add(Hud);
            // Level music from the config is preferred. Otherwise the media player carries on: it
            // starts the library without repeat when stopped, resumes when paused, and is left
            // alone while playing.
            if (BrariTroSettings.Current.StartBackgroundMusic)
            {
                //muzyka z pliku zdefiniowanego w konfiguracji
                if (this.ActualLevel.Config.MusicPath != null && this.ActualLevel.Config.MusicPath != String.Empty)
                {
                    MusicPlayer.Play(Content, ActualLevel.Config.MusicPath, true);
                }
                else //jeżeli nie ma w konfiguracji muzyki to muzyka z media player "domyślnego". 
                {
                    switch (MediaPlayer.State)
                    {
                        case MediaState.Stopped:
                            MusicPlayer.Repeating = false;
                            MusicPlayer.PlayLibrary();
                            break;
                        case MediaState.Paused:
                            MediaPlayer.Resume();
                            break;
                    }
                }
            }

            initializedLevel = levelPath;
        }

        /// <summary>
        /// First stage on the worker thread: disposes the previous game's characters and players,
        /// and clears all components. It then creates fresh dictionaries and a physics world with
        /// gravity (0, -10), sets the default matrices and loads the level. The matrices must come
        /// before LoadAndConfigureCharacter, which copies them into the character effect.
        /// </summary>
        private void InitializeGame_Begin(String levelPath)
        {
            // Raising the flag and clearing the path here keeps UpdateLodingLevel waiting until
            // InitializeGame_End stores the new path.
            this.gameInitializing = true;
            this.initializedLevel = String.Empty;
            // Both dictionaries are only ever created together below, so a non-null characters
            // means players exists too.
            if (this.characters != null)
            {
                foreach (PlayableCharacter pc in this.characters.Values)
                {
                    pc.Dispose();
                }

                foreach (APlayer player in this.players.Values)
                {
                    player.Dispose();
                }
            }

            this.DisposeAndCleanComponents();

            this.characters = new Dictionary<String, PlayableCharacter>(MaxPlayers);
            this.players = new Dictionary<String, APlayer>(MaxPlayers);

            this.PhysicsWorld = new World(new Vector2(0.0f, -10.0f));
            this.InitializeMatrices(this.GraphicsDevice.Viewport.AspectRatio);   

            this.ActualLevel = LevelConfig.LoadLevel(levelPath, this);
            this.Components.Add(this.ActualLevel);

            this.LoadAndConfigureCharacter();
            // Worker 2 is re-added unless it is the last worker.
            if (2 < scheduler.Workers.Length - 1)
            {
                this.Components.Add(scheduler.Workers[2]);
            }
        }

        /// <summary>
        /// Local build: loads the saved population and sets up touch controls when a touch panel or
        /// mouse touch is available. It then creates a character and player for each of the first
        /// PlayerCount rows, keyed by player name. Dictionary.Add relies on
        /// ValidatePlayerConfiguration having kept those names distinct.
        /// </summary>
        internal void InitializeGame_Local(Object levelPath)
        {
            this.InitializeGame_Begin(levelPath.ToString());
            
            // The population file in the GA folder supplies the genes that InitializeCharacter
            // gives AI rows by row index.
            using (var sr = new StreamReader(File.OpenRead(Path.Combine("GA", "population.base64"))))
            {
                GARunner.LoadPopulation(sr); 
            }

            // Shared across rows so each pad or keyboard player takes the next index.
            Int32 gamepadID = 0;

            IntelligentPlayer.IteratorPositions = 7;

            // With touch input available, every row goes through InitializeCharacterWP7 instead of
            // the gamepad path.
            if (TouchPanel.GetCapabilities().IsConnected || TouchPanel.EnableMouseTouchPoint)
            {
                this.Components.Add(new MouseTouch.MouseTouchPanel(this));
                this.touchController = new TouchController(this) { UseArrows = ((Checkbox)this.MM.Displayables["checkBoxTouch"]).IsChecked };
                this.Components.Add(new TouchGamePadDisplay(this, this.Content, this.touchController));
            }

            for (Int32 i = 0; i < PlayerCount; i++)
            {
                var name = this.PlayerNames[i].Text;

                var chPreset = this.ListCharacterModels[i].SelectedValue.ModelName;

                APlayer player;
                PlayableCharacter character;

                if (this.touchController != null)
                    this.InitializeCharacterWP7(name, chPreset, i, this.touchController, out character, out player);
                else
                    this.InitializeCharacter(name, chPreset, i, ref gamepadID, out character, out player);
                character.Initialize();

                characters.Add(name, character);
                Components.Add(character);

                players.Add(name, player);
                // The actions controller links each character to the player that drives it.
                character.Actions = new ActionsController(character, player);
            }

            this.InitializeGame_End(levelPath.ToString()); 
        }

        /// <summary>
        /// Network build: one character per group member, in ID order, with member i taking respawn
        /// i. Only this instance's member is driven locally, by a gamepad when pad 1 is connected
        /// and by the keyboard otherwise, wrapped in NetMasterPlayer. Other members get a NetPlayer
        /// around a DummyPlayer.
        /// </summary>
        internal void InitializeGame_Network(Object levelPath)
        {
            GroupMember[] members, rows;
            lock (client.SyncRoot)
            {
                // every instance adds the characters in the same order, so that their respawns agree
                members = client.Presence.OrderBy(gm => gm.ID).ToArray();
                // the Choose player rows: own first, then the others as the presence lists them
                rows = client.Presence.OrderBy(gm => gm.ID != client.MyID).ToArray();
            }
            // The count follows the group, so PlayerCount reads the member count from here on.
            this.ListPlayerCount.SelectedValue = members.Length.ToString();
            this.InitializeGame_Begin(levelPath.ToString());

            for (Int32 i = 0; i < members.Length; i++)
            {
                var name = members[i].Name;
                // The character choice comes from the member's menu row. With members 1, 2 and 3
                // listed in that order and own ID 2, the rows are 2, 1, 3, so member 1 takes row
                // 1's list and member 2 row 0's.
                var chPreset = this.ListCharacterModels[Array.IndexOf(rows, members[i])].SelectedValue.ModelName;
                // the HUD and the score screen name the players by these rows
                this.PlayerNames[i].Text = name;
                Boolean local = members[i].ID == client.MyID;

                PlayableCharacter character = new PlayableCharacter(this, this.ActualLevel.Config.Respawns[i], name, chPreset, local) { SessionID = members[i].ID };
                APlayer player;
                if (local)
                {
                    APlayer localPlayer = GamePad.GetState(PlayerIndex.One).IsConnected ? (APlayer)new LocalXboxPlayer(name, 0) : new LocalKeyboardPlayer(name, 0);
                    player = new NetMasterPlayer(name, members[i].ID, localPlayer, client, character);
                }
                else
                {
                    player = new NetPlayer(name, members[i].ID, new Controller.AI.DummyPlayer(name), client, character);
                }
                character.Initialize();

                characters.Add(name, character);
                Components.Add(character);

                players.Add(name, player);
                character.Actions = new ActionsController(character, player);
            }

            // Kept in a field so DisposeAndCleanComponents disposes it and clears the field at the
            // next teardown.
            this.multiplayer = new MultiplayerController(this, client, session);
            Components.Add(this.multiplayer);
            this.InitializeGame_End(levelPath.ToString());
        }

        /// <summary>
        /// Disposes and removes components from the front until none remain, then disposes the
        /// multiplayer controller when there is one.
        /// </summary>
        private void DisposeAndCleanComponents()
        {
            while (Components.Count > 0)
            {
                var component = Components[0] as GameComponent;
                component.Dispose();
                Components.Remove(component);
            }
            if (this.multiplayer != null)
            {
                this.multiplayer.Dispose();
                multiplayer = null;
            }
        }

        /// <summary>
        /// Builds one local-game row. An AI row (checkbox "CheckBoxAI" plus the row number) gets an
        /// IntelligentPlayer with the population gene at that row. A human row takes the next
        /// unused remote phone, then the next pad index: an Xbox pad if connected, otherwise the
        /// keyboard. For example, one phone and three human rows give phone, then pad or keyboard
        /// 0, then pad or keyboard 1.
        /// </summary>
        private void InitializeCharacter(String name, String chPreset, Int32 i, ref Int32 gamepadID, out PlayableCharacter character, out APlayer player)
        {
            Boolean isAI = ((Checkbox)this.MM.Displayables["CheckBoxAI" + i]).IsChecked;
            if (isAI)
            {
                character = new PlayableCharacter(this, this.ActualLevel.Config.Respawns[i], name, chPreset);

                BitGene gene = new DefaultGene();
                // The row's gene comes from the population that InitializeGame_Local loaded
                // through LoadPopulation.
                gene = GARunner.FilePopulation[i];

                player = new IntelligentPlayer(name, character, this, gene);                
            }
            else
            {
                // local player
                var phones = this.RemoteGamepads();
                // The number of phone players already created is the index of the next unused
                // phone.
                Int32 phone = this.players.Values.OfType<RemotePhonePlayer>().Count();
                if (phone < phones.Length)
                {
                    player = new RemotePhonePlayer(name, phones[phone].ID, client);
                }
                else if (GamePad.GetState((PlayerIndex)(gamepadID)).IsConnected)
                {
                    // The index advances only when a pad or keyboard is used, so AI and phone rows
                    // do not consume one.
                    player = new LocalXboxPlayer(name, gamepadID++);
                }
                else
                {
                    player = new LocalKeyboardPlayer(name, gamepadID++);
                }

                // Only row 0 passes true as the last character argument.
                character = new PlayableCharacter(this, this.ActualLevel.Config.Respawns[i], name, chPreset, i == 0);
            }
        }

        /// <summary>
        /// The other members of the group whose name says they are remote gamepads (phones).
        /// </summary>
        private GroupMember[] RemoteGamepads()
        {
            // Matches names containing "gamepad" in any letter case, skipping this instance's own
            // member.
            return client.Presence.Where(itm => itm.ID != client.MyID && itm.Name.ToLowerInvariant().Contains("gamepad")).ToArray();
        }

        /// <summary>
        /// Touch build for one row. The character built with index == 0 as its local argument, when
        /// it reports IsLocal, gets the touch player. Any other row gets an IntelligentPlayer with
        /// a fresh DefaultGene rather than the loaded population.
        /// </summary>
        private void InitializeCharacterWP7(String name, String chPreset, Int32 index, TouchController touchController, out PlayableCharacter character, out APlayer player)
        {
            character = new PlayableCharacter(this, this.ActualLevel.Config.Respawns[index], name, chPreset, index == 0);
            if (character.IsLocal)
            {
                player = new LocalTouchPlayer(name, touchController);
            }
            else
            {
                DefaultGene gene = new DefaultGene();
                player = new IntelligentPlayer(name, character, this, gene);                
            }
        }

        public void LoadAndConfigureCharacter()
        {
            // Loads the shared character model and gives its meshes one skinned effect with
            // default lighting, a dim directional light and strong ambient light.
            CharacterModel = Content.Load<Model>(@"characters\default\character");
            CharacterModelEffect = new SkinnedEffect(this.GraphicsDevice);

            CharacterModelEffect.DiffuseColor = new Vector3(1f, 1f, 1f);

            // Specyfikacja światła
            CharacterModelEffect.EnableDefaultLighting();
            CharacterModelEffect.PreferPerPixelLighting = true;

            CharacterModelEffect.DirectionalLight0.DiffuseColor = new Vector3(0.2f, 0.2f, 0.2f);
            CharacterModelEffect.DirectionalLight0.Direction = new Vector3(-5f, 10f, -10);
            CharacterModelEffect.AmbientLightColor = new Vector3(0.9f, 0.9f, 0.9f);  

            // The effect copies the matrices as they are now, so they must be set before this
            // call.
            CharacterModelEffect.Projection = this.ProjectionMatrix;
            CharacterModelEffect.View = this.ViewMatrix;

            ChangeEffect.ReplaceEffectsUsedByModel(CharacterModel, CharacterModelEffect);

        }
        
        /// <summary>
        /// Binds the menu controls, looked up by name in mm, to properties and wires their events.
        /// ModelPresets must be loaded first because the map and character lists take their options
        /// from it. InjectAndInitMenu also calls this.
        /// </summary>
        private void InitializeMenuItems(MenuManager mm)
        {
            this.ChboxFullscreen = (Checkbox)mm.Displayables["checkBoxFullscreen"];
            this.ChboxVsync = (Checkbox)mm.Displayables["checkBoxVsync"];
            this.ChboxMultisampling = (Checkbox)mm.Displayables["checkBoxMultisampling"];
            this.ListChangeResolution = (InlineStringList)mm.Displayables["listChangeResolution"];
            this.TextBoxMultiplayerName = (Textbox)mm.Displayables["textBoxMultiplayerName"];
            this.MenuItemReady = (MenuItem)mm.Displayables["menuItemReady"];
            this.MenuItemCancel = (MenuItem)mm.Displayables["menuItemCancel"];

            this.ChboxCamera = (Checkbox)mm.Displayables["checkBoxCamera"];
            this.ChboxCamera.CheckedChanged += ChboxCamera_CheckedChanged;
            this.ListLevelTime = (InlineStringList)mm.Displayables["listLevelTime"]; 
            this.ListGameType = (InlineStringList)mm.Displayables["listGameType"];

            this.ListKillsCount = (InlineStringList)mm.Displayables["listKillsCount"];
            this.ListLivesCount = (InlineStringList)mm.Displayables["listLivesCount"];

            this.LabelKillsCount = (Label)mm.Displayables["labelKillsCount"];
            this.LabelLivesCount = (Label)mm.Displayables["labelLivesCount"];
            this.LabelLevelTime = (Label)mm.Displayables["labelLevelTime"];           


            this.ListViewGroup = (ListView)mm.Displayables["ListViewGroup"];
            this.ListViewMessages = (ListView)mm.Displayables["ListViewMessages"];

            this.ListMaps = (InlineTextureList)mm.Displayables["listMaps"];

            // The maps list offers only Map presets.
            this.ListMaps.Options = this.ModelPresets.Where(mp => mp.PresetType == ModelPresetType.Map).ToList();

            this.ListCharacterModels = new InlineTextureList[MaxPlayers];
            this.PlayerNames = new Textbox[MaxPlayers];
            this.AIStatuses = new Checkbox[MaxPlayers];

            
            for (int i = 0; i < this.PlayerNames.Length; i++)
            {
                this.PlayerNames[i] = (Textbox)mm.Displayables["textBoxPlayer" + (i + 1)];
                this.AIStatuses[i] = (Checkbox)mm.Displayables["CheckBoxAI" + i];
                this.AIStatuses[i].CheckedChanged += AIStatus_CheckedChanged;
            }

            // Controller icons are the Choose player menu's inactive ImageItems whose names start
            // with "Controller", in menu order; rows index into this array.
            this.ControllerImages = mm["ChoosePlayer"].InactiveItems.Where(item => item.Name.StartsWith("Controller") && item is ImageItem).Select(item => item as ImageItem).ToArray();
            this.ListCharacterModels[0] = (InlineTextureList)mm.Displayables["listCharacter1"];
            this.ListCharacterModels[0].Options = this.ModelPresets.Where(mp => mp.PresetType == ModelPresetType.Character).ToList();

            this.ListCharacterModels[1] = (InlineTextureList)mm.Displayables["listCharacter2"];
            // All four character lists share one options list, so a selected index names the same
            // character in every row.
            this.ListCharacterModels[1].Options = this.ListCharacterModels[0].Options;

            this.ListCharacterModels[2] = (InlineTextureList)mm.Displayables["listCharacter3"];
            this.ListCharacterModels[2].Options = this.ListCharacterModels[0].Options;

            this.ListCharacterModels[3] = (InlineTextureList)mm.Displayables["listCharacter4"];
            this.ListCharacterModels[3].Options = this.ListCharacterModels[0].Options;


            this.ListPlayerCount = (InlineStringList)mm.Displayables["listPlayerCount"];

            this.MenuItemPause = (MenuItem)mm.Displayables["miPause"];
            this.MenuItemResume = (MenuItem)mm.Displayables["miResume"];
            this.LabelNowPlaying = (Label)mm.Displayables["labelNowPlaying"];

            ((Checkbox)mm.Displayables["checkBoxSoundEffects"]).CheckedChanged += SoundEffects_CheckChanged;

            ((Checkbox)mm.Displayables["checkBoxTouch"]).CheckedChanged += TouchController_CheckedChanged;


            ((Checkbox)mm.Displayables["checkBoxMusicPlayer"]).CheckedChanged += (chbox) =>
                {
                    // Unchecking also stops music that is playing now; either way, the flag is
                    // read by InitializeGame_End at the next game start.
                    BrariTroSettings.Current.StartBackgroundMusic = chbox.IsChecked;
                    if (MediaPlayer.State == MediaState.Playing && !BrariTroSettings.Current.StartBackgroundMusic)
                    {
                        MediaPlayer.Stop();
                    }
                };
        }

        private void AIStatus_CheckedChanged(Checkbox obj)
        {
            Int32 playerOrder = Int32.Parse(obj.Name.Substring(obj.Name.Length - 1));
        }

        private void TouchController_CheckedChanged(Checkbox chBox)
        {
            // Has an effect only after a touch game has created the controller.
            if (touchController != null)
            {
                touchController.UseArrows = chBox.IsChecked;
            }
        }

        private void SoundEffects_CheckChanged(Checkbox chBox)
        {
            // The checkbox means sound on, so the player is muted when it is unchecked.
            SoundPlayer.Muted = !chBox.IsChecked;
        }

        private void ChboxCamera_CheckedChanged(Checkbox chBox)
        {
            // Checking with a level loaded replaces its view with a fresh default pulled 5 percent
            // closer and uses its matrices. Unchecking, or checking with no level, returns to the
            // aspect-ratio matrices.
            if (chBox.IsChecked && this.ActualLevel != null)
            {
                this.ActualLevel.Config.ViewConfig = new CameraAndPerspective();
                this.ActualLevel.Config.ViewConfig.CameraConfig.Position.Z -= this.ActualLevel.Config.ViewConfig.CameraConfig.Position.Z / 20f;
                this.InitializeMatrices(this.ActualLevel.Config.ViewConfig.CameraConfig.CameraLookAt(), this.ActualLevel.Config.ViewConfig.PerspectiveConfig.PerspectiveFiledOfView());
            }
            else
            {
                this.InitializeMatrices(this.GraphicsDevice.Viewport.AspectRatio);
            }
        }


        /// <summary>
        /// Copies saved settings into the controls; full screen and the dynamic camera start
        /// unchecked whatever was saved. Runs at the end of InitializeApp, before
        /// UpdateLoadingApp's ApplySettings applies the resolution chosen here.
        /// </summary>
        private void LoadSettings()
        {
            this.ChboxFullscreen.IsChecked = false;
            this.ChboxVsync.IsChecked = BrariTroSettings.Current.Vsync;
            this.ChboxMultisampling.IsChecked = BrariTroSettings.Current.Multisampling;

            this.ListChangeResolution.SelectedValue = this.LoadScreenResolution();


            // Loops over the saved names, so there can be no more of them than name textboxes.
            for (Int32 i = 0; i < BrariTroSettings.Current.PlayerNames.Length; i++)
            {
                this.PlayerNames[i].Text = BrariTroSettings.Current.PlayerNames[i];
            }

            this.TextBoxMultiplayerName.Text = BrariTroSettings.Current.GroupName;

            ((Checkbox)this.MM.Displayables["checkBoxSoundEffects"]).IsChecked = BrariTroSettings.Current.PlaySoundEffects;
            ((Checkbox)this.MM.Displayables["checkBoxTouch"]).IsChecked = BrariTroSettings.Current.ArrowController;
            ((Checkbox)this.MM.Displayables["checkBoxMusicPlayer"]).IsChecked = BrariTroSettings.Current.StartBackgroundMusic;
            this.ChboxCamera.IsChecked = false;
        }

        /// <summary>
        /// Saved sizes below 800 wide or 480 high fall back to the current viewport's dimension; a
        /// saved 640x480 on an 800x480 viewport gives "800x480".
        /// </summary>
        private String LoadScreenResolution()
        {
            Int32 desiredWidth = BrariTroSettings.Current.PrefferedWidth >= 800 ? BrariTroSettings.Current.PrefferedWidth : this.GraphicsDevice.Viewport.Width;
            Int32 desiredHeight = BrariTroSettings.Current.PrefferedHeight >= 480 ? BrariTroSettings.Current.PrefferedHeight : this.GraphicsDevice.Viewport.Height;
            return String.Format("{0}x{1}", desiredWidth, desiredHeight);
        }

        /// <summary>
        /// Writes the controls back to the settings object and saves it. A resolution value that
        /// fails to parse is skipped, keeping the stored size, and the rest is still saved.
        /// </summary>
        private void SaveSettings()
        {
            BrariTroSettings.Current.Fullscreen = this.ChboxFullscreen.IsChecked;
            BrariTroSettings.Current.Vsync = this.ChboxVsync.IsChecked;
            BrariTroSettings.Current.Multisampling = this.ChboxMultisampling.IsChecked;
            BrariTroSettings.Current.DynamicCamera = this.ChboxCamera.IsChecked;
            BrariTroSettings.Current.GroupName = this.TextBoxMultiplayerName.Text;

            BrariTroSettings.Current.PlaySoundEffects = ((Checkbox)this.MM.Displayables["checkBoxSoundEffects"]).IsChecked;
            BrariTroSettings.Current.ArrowController = ((Checkbox)this.MM.Displayables["checkBoxTouch"]).IsChecked;

            for (Int32 i = 0; i < BrariTroSettings.Current.PlayerNames.Length; i++)
            {
                BrariTroSettings.Current.PlayerNames[i] = this.PlayerNames[i].Text;
            }

            try
            {
                var resolution = this.ListChangeResolution.SelectedValue.Split(new Char[] { 'x' });
                BrariTroSettings.Current.PrefferedWidth = Int32.Parse(resolution[0]);
                BrariTroSettings.Current.PrefferedHeight = Int32.Parse(resolution[1]);
            }
            catch
            {
            }

            BrariTroSettings.Current.Save();
        }

        private void NewGame_MenuDeactivated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Frag mode shows and enables only the kills label and list; the time and lives variants
        /// below follow the same pattern for their own controls.
        /// </summary>
        private void NewGameFrags()
        {
            this.LabelLevelTime.Visible = false;
            this.LabelLivesCount.Visible = false;
            this.LabelKillsCount.Visible = true;

            this.ListLevelTime.Visible = false;
            this.ListLevelTime.IsEnabled = false;
            this.ListLivesCount.Visible = false;
            this.ListLivesCount.IsEnabled = false;
            this.ListKillsCount.Visible = true;
            this.ListKillsCount.IsEnabled = true;
        }

        private void NewGameTime()
        {
            this.LabelLevelTime.Visible = true;
            this.LabelLivesCount.Visible = false;
            this.LabelKillsCount.Visible = false;

            this.ListLevelTime.Visible = true;
            this.ListLevelTime.IsEnabled = true;
            this.ListLivesCount.Visible = false;
            this.ListLivesCount.IsEnabled = false;
            this.ListKillsCount.Visible = false;
            this.ListKillsCount.IsEnabled = false;
        }

        private void NewGameLives()
        {
            this.LabelLevelTime.Visible = false;
            this.LabelLivesCount.Visible = true;
            this.LabelKillsCount.Visible = false;

            this.ListLevelTime.Visible = false;
            this.ListLevelTime.IsEnabled = false;
            this.ListLivesCount.Visible = true;
            this.ListLivesCount.IsEnabled = true;
            this.ListKillsCount.Visible = false;
            this.ListKillsCount.IsEnabled = false;
        }

        #endregion     
        #region Protected methods

        protected override void OnExiting(Object sender, EventArgs args)
        {
            try
            {
                // Errors while saving are written to the console, so music disposal and the base
                // exit still run.
                this.SaveSettings();
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0} {1}\n{2}", ex.GetType().Name, ex.Message, ex.StackTrace);
            }
            MusicPlayer.Dispose();
            base.OnExiting(sender, args);
        }
        #endregion

        #region Overriden Game behaviours

        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // Sets a 40 ms frame step for the app loading screen and loads its two textures
            // synchronously so DrawLoadingScreen can draw at once. InitializeApp is then started
            // on the thread pool while content is not yet loaded.
            this.TargetElapsedTime = TimeSpan.FromMilliseconds(40);
            this.SpriteBatch = new SpriteBatch(this.GraphicsDevice);
            this.loading = Content.Load<Texture2D>(@"menu\loading");
            this.loadingProgressPoint = Content.Load<Texture2D>(@"menu\progressPoint");
            if (!this.ContentLoaded)
            {
                ThreadPool.QueueUserWorkItem(InitializeApp);
            }
        }

        // załadowywanie piosenek, poziomów itd jednocześnie z menu.
        internal void InitializeApp(Object asyncArg)
        {
            // Runs on a thread-pool thread, and its order matters. The session is built before its
            // events are hooked, and MM before ModelPresets, which takes it. The presets come
            // before InitializeMenuItems, and the menu items before InitializeControllerMenu_Local
            // and LoadSettings. ContentLoaded is set last, and UpdateLoadingApp waits for it.
            session = new GameSession(this.client, this);
            this.session.CreateGameSessionSuccess += session_CreateGameSessionSuccess;
            this.session.GameInfoDownloadSuccess += session_GameInfoDownloadSuccess;
            this.session.GameInfoChanged += session_GameInfoChanged;
            this.session.ReadinessChanged += session_ReadinessChanged;
            this.session.GameSessionReady += session_GameSessionReady;
            // ProcessMessage joins the client's packet processors so chat messages reach
            // ListViewMessages.
            this.client.AddPacketProcessor(this.ProcessMessage);
            this.client.GroupMembershipChanged += client_GroupMembershipChanged;
            this.client.Presence.CollectionChanged += Presence_CollectionChanged;
            this.client.InitializationFailed += client_InitializationFailed;
            MusicPlayer.Interrupted = false;
            MediaPlayer.MediaStateChanged += new EventHandler<EventArgs>(MediaPlayer_MediaStateChanged);
            MediaPlayer.ActiveSongChanged += new EventHandler<EventArgs>(MediaPlayer_ActiveSongChanged);

            this.MM = MenuManager.Load(@"Menu\MenuManager.xml", this, this.GraphicsDevice, this.SpriteBatch, this.Content);
            this.MM.NavigationFailed += MenuManager_NavigationFailed;
            
            this.MM.Menus["ChoosePlayer"].MenuActivated += MenuChoosePlayer_Activated;
            this.MM["ChoosePlayer"].MenuItemDeactivated += ChoosePlayer_MenuItemDeactivated;
            this.MM.Menus["NewGame"].MenuActivated += MenuNewGame_Activated;
            this.MM["NewGame"].MenuDeactivated += NewGame_MenuDeactivated;

            this.ModelPresets = ModelCollector.Load(this.Content, this.MM, @"Configuration\ModelCollector.xml");

            this.InitializeMenuItems(this.MM);

            Defaults.Defaults.Deploy();
            this.InitializeControllerMenu_Local();

            AnimData = new Animations(this.Content);
            SoundEffectsData = new SoundEffectsCollection(this.Content);

            // Sound positions are taken relative to a point at the current camera distance on Z.
            SoundPlayer = new SoundEffectsPlayer(SoundEffectsData, new Vector3(0, 0, this.CameraDistance));

            this.PlayerAchievementsStatus = String.Empty;

            for (Int32 i = 1; i < this.scheduler.Workers.Length - 1; i++)//0 i last sa zarezerwowane do innych celew
            {
                Components.Add(this.scheduler.Workers[i]);
            }

            this.LoadSettings();

            // Physics runs without continuous collision and without diagnostics.
            Settings.ContinuousPhysics = false;
            Settings.EnableDiagnostics = false;

            this.ContentLoaded = true;
        }

        void MediaPlayer_ActiveSongChanged(object sender, EventArgs e)
        {
            try { 
            // Shows "artist - song", or the song name twice when no artist is known; any error
            // reading the queue leaves the label unchanged.
            var song = MediaPlayer.Queue.ActiveSong;
            this.LabelNowPlaying.Text = String.Format("{0} - {1}", song.Artist != null ? song.Artist.Name : song.Name, song.Name);
            }
            catch { }
        }

        void MediaPlayer_MediaStateChanged(object sender, EventArgs e)
        {
            // Pause is offered only while playing, and Resume in every other state.
            MenuItemPause.Visible = MenuItemPause.IsEnabled =  MediaPlayer.State == MediaState.Playing;
            MenuItemResume.Visible = MenuItemResume.IsEnabled =  !(MediaPlayer.State == MediaState.Playing);
        }

        void ChoosePlayer_MenuItemDeactivated(AMenuItem obj)
        {

            // Only a master may rename. When the first name box is deactivated, its text becomes
            // the client name, the ready flag clears, and a presence request is sent.
            if (session.Connection == GameSession.ConnectionType.Master)
            {
                var textbox = obj as Textbox;
                if (textbox == this.PlayerNames[0])
                {
                    this.client.ClientName = textbox.Text;
                    session.Ready = false;
                    this.client.SendPresenceRequest();
                }
            }
        }

        private void MenuNewGame_Activated(Object sender, System.EventArgs e)
        {
            // sender to menu
            this.ReconfigureNewGameMenu();

            // ustawienie domyslnego selected item
            Menu m = this.MM["NewGame"];
            // Selection starts on the maps list when it is enabled, otherwise on item 2.
            m.SelectedItem = this.ListMaps.IsEnabled ? 0 :
                2;

            MenuItem mi = m.MenuItems.First(mnItem => mnItem.Name == "newGameMenuBack") as MenuItem;

            foreach (AMenuItem item in m.MenuItems)
            {
                // Masters and local games get every item enabled. A slave gets only buttons and
                // menu items, and its settings arrive from the master through
                // session_GameInfoChanged.
                item.IsEnabled = !(session.Connection == GameSession.ConnectionType.Slave && !(item is Button)) || item is MenuItem;
            }

            // Slaves see the choose item instead of Create. The group list shows when creating a
            // network game or when already master.
            m.MenuItems.First(item => item.Name == "menuItemCreateGame").Visible = session.Connection != GameSession.ConnectionType.Slave;
            m.MenuItems.First(item => item.Name == "chooseFromNewGame").Visible = session.Connection == GameSession.ConnectionType.Slave;
            m.MenuItems.First(item => item.Name == "listChooseGroupNewGame").Visible = this.createNetGame || session.Connection == GameSession.ConnectionType.Master;

            // A master going back also leaves the group; everyone else just navigates back.
            if (session.Connection == GameSession.ConnectionType.Master)
            {
                mi.Action = new MenuItemAction { Method = "LeaveAndBack", Target = "Game" };
            }
            else
            {
                mi.Action = new MenuItemAction { Method = "Back", Target = "Manager" };
            }
        }

        private void MenuChoosePlayer_Activated(Object sender, System.EventArgs e)
        {

            // Starts on the first row and hides Start in network games, where
            // session_GameSessionReady begins the game.
            this.MM["ChoosePlayer"].SelectedItem = 0;
            ((AMenuItem)this.MM.Displayables["startNewGame"]).Visible = !this.NewtworkGame;
            if (NewtworkGame)
            {
                this.InitializeControllerMenu_Network();
            }
            else
            {
                this.InitializeControllerMenu_Local();
            }
        }

        private void DrawLoadingScreen(GameTime gt)
        {
            // Centres the loading image and draws loadingPoints / 2 dots along its bottom edge,
            // each a dot width plus 5 pixels apart, so loadingPoints 9 draws 4 dots. Until the
            // image is loaded, only the clear happens.
            GraphicsDevice.Clear(Color.Black);

            if (this.loading != null)
            {
                this.SpriteBatch.Begin();
                var dest = new Rectangle(GraphicsDevice.Viewport.Width / 2 - this.loading.Width / 2,
                    GraphicsDevice.Viewport.Height / 2 - this.loading.Height / 2,
                    this.loading.Width,
                    this.loading.Height);
                this.SpriteBatch.Draw(this.loading, dest, Color.Wheat);
                for (Int32 i = 0; i < this.loadingPoints / 2; i++)
                {
                    this.SpriteBatch.Draw(this.loadingProgressPoint, new Rectangle(dest.X + i * (this.loadingProgressPoint.Width + 5),
                    dest.Bottom, this.loadingProgressPoint.Width, this.loadingProgressPoint.Height),
                    new Color(200, 200, 200));
                }
                this.SpriteBatch.End();
            }
        }

        private void DrawLevel(GameTime gt)
        {
            base.Draw(gt);
        }

        private void UpdateLoadingApp(GameTime gt)
        {
            // Back on pad 1 quits during startup. Once InitializeApp has finished, the step
            // becomes 333333 ticks (about 33.3 ms), and the saved display settings are applied on
            // the game thread. The game then moves to the menus and runs their first update in
            // this same frame. The dot counter cycles 0 to 14.
            if (GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.Back))
            {
                this.Exit();
                return;
            }

            if (this.ContentLoaded)
            {
                this.TargetElapsedTime = TimeSpan.FromTicks(333333);

                this.ApplySettings();

                this.GoToMenu();
                this.updateCallback(gt);
            }

            this.loadingPoints++;
            if (this.loadingPoints > 14)
            {
                this.loadingPoints = 0;
            }
        }

        private void UpdateLodingLevel(GameTime gt)
        {
            // Switches to play only when the built level matches the selected map and the build
            // flag is raised. GamePaused is set first so that leaving the level lands there.
            // Otherwise the dots cycle 0 to 16.
            if (this.initializedLevel == (this.ListMaps.SelectedValue as ModelPreset).Param && this.gameInitializing)
            {
                this.gameInitializing = false;
                this.MM.SetMenu("GamePaused");
                this.TargetElapsedTime = TimeSpan.FromTicks(333333);
                this.SwitchToLevel();
                this.updateCallback(gt);
            }
            else
            {
                this.loadingPoints++;
                if (this.loadingPoints > 16)
                {
                    this.loadingPoints = 0;
                }
            }
        }

        private void UpdateLevel(GameTime gameTime)
        {
            // Escape, or Back or BigButton on pad 1, returns to the menus and runs their update
            // this frame. Otherwise players read input first, and physics steps by the fixed
            // target step (about 0.0333 s) rather than the measured time. Components and the last
            // worker update after that.
            if (keyboardState.IsKeyDown(Keys.Escape) ||
                       GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.Back) ||
                       GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.BigButton))
            {
                this.GoToMenu();
                this.updateCallback(gameTime);
            }
            else
            {
                foreach (var player in this.players.Values)
                {
                    player.Update();
                }

                this.PhysicsWorld.Step((float)this.TargetElapsedTime.TotalSeconds);

                base.Update(gameTime);
                scheduler.LastWorker.Update(gameTime);
            }
        }

        protected override void Update(GameTime gameTime)
        {
            // Worker 0 is updated in every phase, and the keyboard is sampled before the callback
            // so UpdateLevel reads this frame's state.
            scheduler.Workers[0].Update(gameTime);
            keyboardState = Keyboard.GetState();

            this.updateCallback(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            drawCallback(gameTime);
        }

        #endregion

        #region Private multiplayer Qaidrotajna related with controllers menu

        public void InitializeControllerMenu_Network()
        {
            // Fills the Choose player rows for a group. Row 0 is this instance, editable unless it
            // is a slave or ready. Rows from 1 onward are the other members in presence order, up
            // to PlayerCount, with names locked and ready icons shown. Unused rows are hidden, and
            // nothing changes when this instance's member cannot be found.
            try
            {
                this.SetReadyImage(client.GetMemberLocked(client.MyID), this.ControllerImages[0]);
            }
            catch
            {
                return;
            }

            this.PlayerNames[0].Text = this.client.ClientName;
            this.PlayerNames[0].IsEnabled = this.session.Connection != GameSession.ConnectionType.Slave && !this.session.Ready;
            this.AIStatuses[0].Visible = false;



            Int32 i = 1;
            lock (client.SyncRoot)
            {
                foreach (GroupMember gm in this.client.Presence)
                {
                    // Members beyond PlayerCount get no row.
                    if (this.client.MyID != gm.ID && i < PlayerCount)
                    {
                        this.PlayerNames[i].Text = gm.Name;
                        this.PlayerNames[i].IsEnabled = false;
                        this.PlayerNames[i].Visible = true;
                        this.AIStatuses[i].Visible = false;
                        this.ListCharacterModels[i].Visible = true;
                        this.ListCharacterModels[i].IsEnabled = !this.session.Ready;

                        this.SetReadyImage(gm, this.ControllerImages[i]);

                        i++;
                    }
                }
            }

            for (; i < this.MaxPlayers; i++)
            {
                this.AIStatuses[i].Visible = false;
                this.PlayerNames[i].Visible = false;
                this.ListCharacterModels[i].Visible = false;
                this.ControllerImages[i].Visible = false;
            }

            // The player 0 colour rectangle is hidden for network rows;
            // InitializeControllerMenu_Local shows it again.
            this.MM.Displayables["colorRectPLayer0"].Visible = false;


            this.SetReadyButton();
        }

        protected void InitializeControllerMenu_Local()
        {
            // Shows PlayerCount rows and hides the rest. Each row's controller icon is predicted
            // in the same order InitializeCharacter assigns devices: remote phones first, then pad
            // index gamepadID. A connected Xbox pad shows its icon; otherwise the row shows
            // "Keyboard1", "Keyboard2" and so on. AI checkboxes do not change the icons.
            this.MenuItemReady.Visible = false;
            this.MenuItemReady.IsEnabled = false;
            this.MenuItemCancel.Visible = false;
            this.MenuItemCancel.IsEnabled = false;

            this.MM.Displayables["listChooseGroupNewGame"].Visible = false; 

            for (int i = 0; i < this.PlayerCount; i++)
            {
                this.ListCharacterModels[i].Visible = true;
                this.ListCharacterModels[i].IsEnabled = true;
                this.PlayerNames[i].Visible = true;
                this.PlayerNames[i].IsEnabled = true;
                this.AIStatuses[i].Visible = true;
            }

            for (int i = this.PlayerCount; i < this.MaxPlayers; i++)
            {
                this.ListCharacterModels[i].Visible = false;
                this.PlayerNames[i].Visible = false;
                this.AIStatuses[i].Visible = false;
            }

            Int32 gamepadID = 0;
            var wp7 = this.RemoteGamepads();
            Int32 wp7Used = 0;
            var mp = this.ModelPresets["Controllers"];
            for (int i = 0; i < this.PlayerCount; i++)
            {
                this.ControllerImages[i].Visible = true;
                
                if (wp7.Length > wp7Used)
                {
                    this.ControllerImages[i].Texture = mp["WP7"].Texture;
                    wp7Used++;
                    continue;
                }

                if (GamePad.GetState((PlayerIndex)gamepadID).IsConnected)
                {
                    this.ControllerImages[i].Texture = mp["GamepadXBOX"].Texture;    
                }
                else
                {
                    try
                    {
                        // A lookup that throws for a missing numbered keyboard texture falls back
                        // to the plain "Keyboard" one.
                        this.ControllerImages[i].Texture = mp["Keyboard" + (gamepadID+1)].Texture;
                    }
                    catch
                    {
                        this.ControllerImages[i].Texture = mp["Keyboard"].Texture;
                    }
                }
                gamepadID++;
            }

            for (int i = this.PlayerCount; i < this.MaxPlayers; i++)
            {
                this.ControllerImages[i].Visible = false;
            }

            this.MM.Displayables["colorRectPLayer0"].Visible = true;
        }



        #endregion        
        #region Protected members

        protected override void UnloadContent()
        {
            base.UnloadContent();
            // Errors while disposing MM are ignored so unloading completes.
            try
            {
                MM.Dispose();
            }
            catch
            {
            }
        }

        #endregion
        #region Private Quadrotajna related with multiplayer

        /// <summary>
        /// called when a new received packet is about to process
        /// </summary>
        /// <param name="packet">processed packet</param>
        /// <returns>true if processing of ths packet should be stopped (message already processed)</returns>
        private Boolean ProcessMessage(IMulticastPacket packet)
        {
            // Other packet types return false and pass on to the next processor.
            if (packet.Type == PacketType.Message)
            {
                try
                {
                    var name = this.client.GetSender(packet).Name;
                    // Names over 10 characters are cut to 8 plus "...", so a 12-character name
                    // shows as 11 characters.
                    if (name.Length > 10)
                    {
                        name = name.Substring(0, 8) + "...";
                    }
                    // message
                    this.ListViewMessages.Options.Add(String.Format("{0}> {1}", name,
                    packet.GetText(RawPacket.HeaderLength, packet.ContentSize)));

                    // Moves the selection to the newly added last row; with 5 rows after the add
                    // and row 2 selected, it traverses 2 rows to index 4.
                    this.ListViewMessages.TraverseItems(this.ListViewMessages.Options.Count - 1 - this.ListViewMessages.SelectedIndex);
                    return true;
                }
                catch { }
            }

            // A packet whose sender or text cannot be read also ends up here with false.
            return false;
        }


        #endregion

        public void DrawComponents()
        {
            // Draws every drawable component once with a fresh GameTime, outside the normal Draw
            // cycle. Any exception is written to the error stream and stops the remaining draws.
            try
            {
                var gameTime = new GameTime();
                var drawables = this.Components.Where(c => c is DrawableGameComponent)
                    .Select(c => c as DrawableGameComponent);
                foreach (var d in drawables)
                {
                    d.Draw(gameTime); 
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
        }

        /// <summary>
        /// Forwards initalziation of game (GameBrariTro) from Level Editor tool.
        /// </summary>
        public void InjectAndInitMenu(Level actualLevel, ModelCollector mc, MenuManager mm)
        {
            // Takes the level and presets from the caller, then binds menu controls from the given
            // manager without storing it in MM.
            this.ActualLevel = actualLevel;
            this.ModelPresets = mc;

            this.InitializeMenuItems(mm);
        }
    }
}
