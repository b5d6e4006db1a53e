/*
 * Represents one character in play by tying a physics body, a multi-animation player and an
 * actions controller to a drawable game component. Each frame, Update runs the controller, steps
 * physics, copies the physics position back and can move the camera to follow. Draw then advances
 * the animation and renders the skinned model, with an optional fade and a motion-blur trail.
 * SetState and NextRespawn apply externally supplied updates and share one sequence counter, so
 * they ignore any call whose number is not above the last accepted one. Actions is never assigned
 * in this class and must be set before Update or Draw run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ExternalClasses.Animations;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics.Contacts;
using BrariTro.Episode1.Configuration;
using BrariTro.Episode1.Components.Physics;
using BrariTro.Episode1.Controller;
using BrariTro.Episode1.Levels;

namespace BrariTro.Episode1.Components
{
    public class PlayableCharacter : DrawableGameComponent
    {

        #region Events
        private Action<PlayableCharacter, PlayableCharacter> _GotPunch;
        /// <summary>
        /// Handlers receive the character raising the event first and the character passed to
        /// FireGotPunch second.
        /// </summary>
        public event Action<PlayableCharacter, PlayableCharacter> GotPunch
        {
            add
            {
                Action<PlayableCharacter, PlayableCharacter> prevHandler;
                Action<PlayableCharacter, PlayableCharacter> newHandler;

                do
                {
                    prevHandler = this._GotPunch;
                    newHandler = (Action<PlayableCharacter, PlayableCharacter>)Delegate.Combine(prevHandler, value);
                }
                // Compare-and-swap retry: the combined delegate is stored only if the field still
                // holds the value read, otherwise another add or remove got in first and the loop
                // rebuilds from the fresh value, so no concurrent subscription is lost.
                while (Interlocked.CompareExchange(ref this._GotPunch, newHandler, prevHandler) !=
                    prevHandler);
            }

            remove
            {
                Action<PlayableCharacter, PlayableCharacter> prevHandler;
                Action<PlayableCharacter, PlayableCharacter> newHandler;

                do
                {
                    prevHandler = this._GotPunch;
                    // Delegate.Remove yields null once the last handler is gone, which is why
                    // every Fire method and Respawn test the field for null before invoking.
                    newHandler = (Action<PlayableCharacter, PlayableCharacter>)Delegate.Remove(prevHandler, value);
                }
                while (Interlocked.CompareExchange(ref this._GotPunch, newHandler, prevHandler) !=
                    prevHandler);
            }
        }

        private Action<PlayableCharacter, PlayableCharacter> _GavePunch;
        /// <summary>
        /// Raised through FireGavePunch with this character first and the punched character second.
        /// </summary>
        public event Action<PlayableCharacter, PlayableCharacter> GavePunch
        {
            add
            {
                Action<PlayableCharacter, PlayableCharacter> prevHandler;
                Action<PlayableCharacter, PlayableCharacter> newHandler;

                do
                {
                    prevHandler = this._GavePunch;
                    newHandler = (Action<PlayableCharacter, PlayableCharacter>)Delegate.Combine(prevHandler, value);
                }
                while (Interlocked.CompareExchange(ref this._GavePunch, newHandler, prevHandler) !=
                    prevHandler);
            }

            remove
            {
                Action<PlayableCharacter, PlayableCharacter> prevHandler;
                Action<PlayableCharacter, PlayableCharacter> newHandler;

                do
                {
                    prevHandler = this._GavePunch;
                    newHandler = (Action<PlayableCharacter, PlayableCharacter>)Delegate.Remove(prevHandler, value);
                }
                while (Interlocked.CompareExchange(ref this._GavePunch, newHandler, prevHandler) !=
                    prevHandler);
            }
        }

        private Action<PlayableCharacter> _Killed;
        public event Action<PlayableCharacter> Killed
        {
            add
            {
                Action<PlayableCharacter> prevHandler;
                Action<PlayableCharacter> newHandler;

                do
                {
                    prevHandler = this._Killed;
                    newHandler = (Action<PlayableCharacter>)Delegate.Combine(prevHandler, value);
                }
                while (Interlocked.CompareExchange(ref this._Killed, newHandler, prevHandler) !=
                    prevHandler);
            }

            remove
            {
                Action<PlayableCharacter> prevHandler;
                Action<PlayableCharacter> newHandler;

                do
                {
                    prevHandler = this._Killed;
                    newHandler = (Action<PlayableCharacter>)Delegate.Remove(prevHandler, value);
                }
                while (Interlocked.CompareExchange(ref this._Killed, newHandler, prevHandler) !=
                    prevHandler);
            }
        }

        private Action<PlayableCharacter> _Respawned;
        public event Action<PlayableCharacter> Respawned
        {
            add
            {
                Action<PlayableCharacter> prevHandler;
                Action<PlayableCharacter> newHandler;

                do
                {
                    prevHandler = this._Respawned;
                    newHandler = (Action<PlayableCharacter>)Delegate.Combine(prevHandler, value);
                }
                while (Interlocked.CompareExchange(ref this._Respawned, newHandler, prevHandler) !=
                    prevHandler);
            }

            remove
            {
                Action<PlayableCharacter> prevHandler;
                Action<PlayableCharacter> newHandler;

                do
                {
                    prevHandler = this._Respawned;
                    newHandler = (Action<PlayableCharacter>)Delegate.Remove(prevHandler, value);
                }
                while (Interlocked.CompareExchange(ref this._Respawned, newHandler, prevHandler) !=
                    prevHandler);
            }
        }
        #endregion

        public GameBrariTro game;

        /// <summary>
        /// World matrix rebuilt on every draw by ConstructMatrix and reused as the newest entry of
        /// the blur trail.
        /// </summary>
        public Matrix CharacterMatrix;
        public MultiAnimationPlayer AnimPlayer;
        public Physics.CharacterPhysics CharPhysx;
        public ModelPreset preset;
        public IActionsController Actions;

        public PopUpText PopUp;

        public PlayableCharacter LastContactWith;

        public PlayerStats Statistics;

        /// <summary>
        /// Recent world matrices for the blur trail; DrawCharacterModel trims it to at most five
        /// entries and clears it whenever Blurred is false.
        /// </summary>
        public List<Matrix> OldCharacterMatrices;

        /// <summary>
        /// Skin transforms filled by SetBones, which DrawCharacterModel calls before any
        /// DrawModelItself so the effect never gets stale or null bones.
        /// </summary>
        Matrix[] bones;
        /// <summary>
        /// Multiplied by -90 degrees for the Y rotation in ConstructMatrix, so 1 turns the model by
        /// -90 degrees and -1 by +90 degrees.
        /// </summary>
        public float Direction = 1;

        public bool boundaryVisible = false;

        public List<Contact> contacts = new List<Contact>();

        public bool Blurred;
        /// <summary>
        /// Alpha used for the non-blurred draw; while Fade is true Draw lowers it toward 0, and
        /// while Fade is false it is put back to 0.5 each frame.
        /// </summary>
        public float FadeOut = 0.5f;
        public bool Fade = false;

        public PlatformTile Platform;

        private string name;
        public string Name
        {
            get { return name; }
            private set { name = value; }
        }

        private Vector2 position;

        public Vector2 Position
        {
            get { return position; }
            private set { position = value; }
        }

        private Vector2 previousPosition;

        public Vector2 PreviousPosition
        {
            get { return previousPosition; }
            private set { previousPosition = value; }
        }

        public bool Flying
        {
            get
            {
                return Actions.Status.Flying;
            }
        }


        /// <summary>
        /// Highest sequence number accepted so far by SetState or NextRespawn; starting at 0 means
        /// the first accepted number must be at least 1.
        /// </summary>
        private int lastSequence = 0;
        
        private bool isLocal;

        public bool IsLocal
        {
            get { return isLocal; }
            private set { isLocal = value; }
        }

        private byte sessionID;
        public byte SessionID
        {
            get { return sessionID; }
            set { sessionID = value; }
        }



        /// <summary>
        /// Physics is created before SetPosition uses it, and the component starts disabled and
        /// invisible until Enable is called.
        /// </summary>
        public PlayableCharacter(GameBrariTro game, Vector2 pos, string name, string modelTextures)
            : base(game)
        {
            this.preset = game.ModelPresets[modelTextures];
            this.Name = name;
            this.game = game;
            CharPhysx = new Physics.CharacterPhysics(this);
            CharPhysx.SetPosition(pos, 0f);
            this.Position = pos;

            AnimPlayer = new MultiAnimationPlayer(game.AnimData);
            this.Enabled = false;
            this.Visible = false;

            this.OldCharacterMatrices = new List<Matrix>();
            this.Statistics = new PlayerStats(this);
            
        }

        public PlayableCharacter(GameBrariTro game, Vector2 pos, string name, string modelTextures, bool islocal)
            : this(game, pos, name, modelTextures)
        {
            this.IsLocal = islocal;
        }

        /// <summary>
        /// This overload builds only the preset, name and animation player; CharPhysx, Statistics
        /// and OldCharacterMatrices stay null, and LoadContent, Update and Draw all use CharPhysx.
        /// </summary>
        public PlayableCharacter(GameBrariTro game,string name, ModelPreset preset, ContentManager content)
            : base(game)
        {
            this.preset = preset;
            this.Name = name;
            this.game = game;
            this.AnimPlayer = new MultiAnimationPlayer(new global::ExternalClasses.Animations.Animations(content));
        }

        /// <summary>
        /// The sphere model must be assigned before CharPhysx.Init runs, and PopUp is created only
        /// here, so Respawn and Draw depend on LoadContent having run.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();
            CharPhysx.SphereModel = game.Content.Load<Model>("sphere");
            CharPhysx.Init();

            // The pop-up text colour follows the model name, and any name not listed falls back to
            // black.
            if (preset.ModelName == "character_default")
                PopUp = new PopUpText(this, Color.Orange, game.MM.NormalFont);
            else if (preset.ModelName == "character_green")
                PopUp = new PopUpText(this, Color.Green, game.MM.NormalFont);
            else if (preset.ModelName == "character_lila")
                PopUp = new PopUpText(this, Color.Purple, game.MM.NormalFont);
            else if (preset.ModelName == "character_yellow")
                PopUp = new PopUpText(this, Color.Yellow, game.MM.NormalFont);
            else
                PopUp = new PopUpText(this, Color.Black, game.MM.NormalFont);
        }

        public void SetPowerUp(PowerUpType type)
        {
            this.Actions.SetPowerUp(type);
        }

        public void Enable()
        {
            this.Enabled = true;
            this.Visible = true;
        }

        public void Disable()
        {
            this.Enabled = false;
            this.Visible = false;
        }

        /// <summary>
        /// Makes the character visible but leaves Enabled unchanged, clears the last contact and
        /// stands the body up before moving it, then runs Respawned handlers before resetting the
        /// pop-up text to the name.
        /// </summary>
        public void Respawn(Vector2 position)
        {
            this.Visible = true;
            this.LastContactWith = null;
            this.CharPhysx.StandUp();
            this.CharPhysx.SetPosition(position, 0f);
            if (_Respawned != null)
               _Respawned(this);
            this.PopUp.SetText(Name);
        }


        public override void Update(GameTime gameTime)
        {
            // Saved before the controller and physics run, so PreviousPosition holds last frame's
            // position for the rest of this frame.
            PreviousPosition = Position;
            this.Actions.Update(gameTime);
            
            CharPhysx.Update();
            this.Position = CharPhysx.GetPosition();

            // Blur starts once squared speed exceeds 9, that is speed above 3: a velocity of (2,2)
            // gives 8 and no blur, while (3,1) gives 10 and blur, and fading suppresses it either
            // way.
            Blurred = CharPhysx.Torso.LinearVelocity.LengthSquared() > 9 && !Fade;

            // Only the local, visible character drives the dynamic camera: the target and camera
            // take its X and Y and keep their own Z, and the camera sits one unit higher, after
            // which the matrices are rebuilt.
            if (this.IsLocal && this.game.DynamicCamera && this.Visible)
            {
                Vector3 target = this.game.ActualLevel.Config.ViewConfig.CameraConfig.Target;
                target = new Vector3(Position, target.Z);
                this.game.ActualLevel.Config.ViewConfig.CameraConfig.Target = target;
                
                Vector3 position = this.game.ActualLevel.Config.ViewConfig.CameraConfig.Position;
                position = new Vector3(Position, position.Z);
                position.Y += 1;
                this.game.ActualLevel.Config.ViewConfig.CameraConfig.Position = position;

                game.InitializeMatrices(game.ActualLevel.Config.ViewConfig.CameraConfig.CameraLookAt(), game.ActualLevel.Config.ViewConfig.PerspectiveConfig.PerspectiveFiledOfView());
            }
            // The shared effect receives the current projection and view on every update, whether
            // or not the camera moved.
            this.game.CharacterModelEffect.Projection = this.game.ProjectionMatrix;
            this.game.CharacterModelEffect.View = this.game.ViewMatrix;
            
            base.Update(gameTime);
        }



        public override void Draw(GameTime gameTime)
        {
            if (this.Actions.Status.PowerUpEffect != PowerUpType.SuperSpeed)
                AnimPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.Identity);
            else
            {
                // Under the SuperSpeed power-up the animation runs 1.5 times faster: a 16 ms frame
                // advances it by 24 ms.
                AnimPlayer.Update(new TimeSpan((long)(gameTime.ElapsedGameTime.Ticks * 1.5)), true, Matrix.Identity);
            }

            if (FadeOut > 0 && Fade)
                FadeOut -= (float)(gameTime.ElapsedGameTime.TotalSeconds*0.5f);//speed of fade
            if (FadeOut < 0)
                FadeOut = 0;

            this.DrawCharacterModel();

            if (FadeOut == 0 && !Fade)
                FadeOut = 0.5f;

            if(!Fade)
                FadeOut = 0.5f; //clear after potential client-side fade

            PopUp.Draw(gameTime);
            base.Draw(gameTime);
        }

        /// <summary>
        /// The model is scaled to 0.15, tipped -90 degrees about X, turned about Y by direction,
        /// rolled by the physics rotation, placed at position on the z = 0 plane and then shifted
        /// by drawOffset, applied in that left-to-right order under XNA's row-vector convention.
        /// </summary>
        public Matrix ConstructMatrix(Vector2 position, float direction, float rotation, Matrix drawOffset)
        {
            return Matrix.CreateScale(0.15f) *
            Matrix.CreateRotationX(MathHelper.ToRadians(-90))
            * Matrix.CreateRotationY(MathHelper.ToRadians(-direction * 90))
            * Matrix.CreateRotationZ(rotation)
            * Matrix.CreateTranslation(position.X, position.Y, 0)
            * drawOffset;
        }

        public void DrawCharacterModel()
        {

            // Alpha blending is needed only while fading, and depth testing is restored on each
            // draw because other drawing may change it.
            this.GraphicsDevice.BlendState = Fade ? BlendState.AlphaBlend : BlendState.Opaque;
            this.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            CharacterMatrix =
                ConstructMatrix(this.Position, this.Direction, this.CharPhysx.Torso.Rotation, CharPhysx.DrawOffset);
               


            SetBones();
            
            if (Blurred)
            {
                // The current matrix is appended before trimming, so the list ends with this
                // frame's matrix and holds at most five entries.
                OldCharacterMatrices.Add(CharacterMatrix);
                while (OldCharacterMatrices.Count >= 6 )
                    OldCharacterMatrices.RemoveAt(0);
            }
            else
            {
                OldCharacterMatrices.Clear();
            }

            //set the Blur
            if (!Blurred)
            {
                DrawModelItself(CharacterMatrix, FadeOut);
            }
            else
            {
                // The current pose is drawn first with opaque blending, then the older entries are
                // drawn alpha-blended from newest to oldest; the last entry is skipped because it
                // is the current matrix already drawn.
                this.GraphicsDevice.BlendState = BlendState.Opaque;
                DrawModelItself(CharacterMatrix, 0.5f);
                this.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                for (int i = OldCharacterMatrices.Count - 2; i >= 0; i--)
                {
                    // Trail alpha is i times 0.1 plus 0.05, so with five entries the ghosts get
                    // 0.35, 0.25, 0.15 and 0.05, the oldest being faintest.
                    DrawModelItself(OldCharacterMatrices[i], i * 0.1f + 0.05f);
                }

                this.GraphicsDevice.BlendState = BlendState.Opaque;
            }
            
        }

        public void SetBones()
        {
            bones = AnimPlayer.GetSkinTransforms();
        }

        /// <summary>
        /// Draws up to five ghost copies stepped back 0.05 units apiece along the last movement;
        /// the count comes from ceil(speed squared minus 9), so a squared speed of 11 gives 2 and a
        /// single ghost.
        /// </summary>
        private void DrawCharacterBlur()
        {
            Vector2 direction = Position - PreviousPosition;
            direction.Normalize();
            int blurSize = (int)Math.Ceiling(CharPhysx.Torso.LinearVelocity.LengthSquared() - 9);
            int i = 1;
            for (; i < 6 && i < blurSize; i++)
            {
                Vector2 position = Position - ((i * 0.05f) * direction);
                DrawModelItself(
                    ConstructMatrix(position, Direction, CharPhysx.Torso.Rotation, CharPhysx.DrawOffset),
                    i * 0.05f + 0.05f
                );
            }
        }

        /// <summary>
        /// Each mesh of the shared character model gets the texture at the same index in the
        /// preset, so the preset must supply at least one entry per mesh.
        /// </summary>
        public void DrawModelItself(Matrix characterMatrix, float alpha)
        {
            game.CharacterModelEffect.SetBoneTransforms(bones);
            game.CharacterModelEffect.Alpha = alpha;
            game.CharacterModelEffect.World = characterMatrix;

            int i = 0;
            foreach (ModelMesh mesh in game.CharacterModel.Meshes)
            {
                game.CharacterModelEffect.Texture = preset[i++].Texture;
                mesh.Draw();
            }
        }

        internal void FireGavePunch(PlayableCharacter character)
        {
            if (_GavePunch != null)
               _GavePunch(this, character);
        }

        internal void FireGotPunch(PlayableCharacter character)
        {
            if (_GotPunch != null)
               _GotPunch(this, character);
        }

        internal void FireKilled()
        {
            if (_Killed != null)
              _Killed(this);
        }

        internal void NextRespawn(Vector2 pos, PlayableCharacter killedBy, int seq)
        {

            // The sequence check drops stale or repeated respawn messages, and because
            // lastSequence is shared, a later SetState with a lower number is ignored too.
            if (seq > lastSequence)
            {
                this.lastSequence = seq; 
                // A character already marked dead is not killed a second time, but its next
                // respawn point is still updated.
                if (!Statistics.Dead)
                {
                    game.GameManager.Kill(this.Statistics, killedBy);
                }
                
                Statistics.NextRespawn = pos;
            }
        }

        internal void SetState(Vector2 position, float direction, int seq)
        {
            if (seq > lastSequence)
            {
                this.lastSequence = seq;
                // Direction is applied for every newer sequence, but the position is snapped only
                // when it differs by more than 0.5: at (1,0), a reported (1.3,0) is ignored while
                // (1.6,0) resets the body.
                this.Direction = direction;
                
                if(Vector2.Distance(position, Position) > 0.5)
                {
                   CharPhysx.SetPosition(position, 0);
                   this.Position = position;
                }
            }
        }

        /// <summary>
        /// Same sequence and 0.5-distance rules as the other overload, but the direction is left
        /// unchanged and the by-reference SetPosition overload is used.
        /// </summary>
        internal void SetState(Vector2 position, int seq)
        {
            if (seq > lastSequence)
            {
                this.lastSequence = seq;
                if (Vector2.Distance(position, Position) > 0.5)
                {
                    CharPhysx.SetPosition(ref position);
                    this.Position = position;
                }
            }
        }
    }
}
