/*
 * Runs a power-up spawn point that cycles between a hidden wait and a timed visible phase.
 * ResetNext starts each hidden phase with a random wait, a fresh show time and a random type, and
 * Update counts the phase down. When the wait ends, the power-up shows only while the static
 * PowerUpsOnScreen count is below the config cap. When physics is loaded, a sensor circle hands
 * the current type to a touching character and ends the visible phase early. LoadContent must run
 * before Draw, because it loads the model and bone transforms that Draw uses.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics;
using Microsoft.Xna.Framework.Content;
using BrariTro.Episode1.Components;

namespace BrariTro.Episode1.Levels
{
    public class PowerUp : DrawableGameComponent, IConfigComponent
    {
        Matrix[] transforms;
        Matrix worldMatrix;

        public PowerUpConfig Config { get; set; }
        public Model PowerUpModel { get; private set; }
        bool loadPhysics;
        private float Angle = 0;
        private Vector3 Rotation = Vector3.Zero;
        private float Speed = 30;
        public GameBrariTro Game { get; private set; }
        /// <summary>
        /// Shared by all instances: the number of power-ups currently visible, checked against
        /// MaxPowerUpsOnScreen. Every path that ends a visible phase decrements it before calling
        /// ResetNext.
        /// </summary>
        public static int PowerUpsOnScreen = 0;

        public event Action<PowerUp> Reset;

        /// <summary>
        /// TimeToVisible is the wait for the current hidden phase and is compared against
        /// InvisibleTime, the seconds spent hidden so far; VisibilityTime counts down while the
        /// power-up is shown.
        /// </summary>
        public float TimeToVisible = 0;
        private double InvisibleTime = 0;
        public double VisibilityTime = 0;

        public Body Sensor;

        public PowerUpType NextType { get; set; }

        Random random = new Random(DateTime.Now.Millisecond + DateTime.Now.Second * DateTime.Now.Hour);

        public PowerUp(GameBrariTro game, PowerUpConfig config, bool loadPhysics, int index)
            : base(game)
        {
            this.loadPhysics = loadPhysics;
            this.Config = config;
            Game = game;
            Visible = false;
            // Each new instance resets the shared visible count to zero.
            PowerUpsOnScreen = 0;
            this.index = index;
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            if (loadPhysics)
            {
                // Circle of radius 0.15 and density 1, placed at the config's X and Y; as a sensor
                // it reports contacts without colliding.
                Sensor = BodyFactory.CreateCircle(Game.PhysicsWorld, 0.15f, 1, "powerup");
                Sensor.SetTransform(new Vector2(Config.Transforms.Translation.X, Config.Transforms.Translation.Y), 0);
                Sensor.IsSensor = true;
                Sensor.OnCollision += SensorOnCollision;
            }

            // Loads the model and bone transforms, then starts the first hidden phase, which keeps
            // the sensor disabled until the power-up shows.
            ReloadConfig(Game.Content);
            ResetNext();
        }

        public bool SensorOnCollision(Fixture f1, Fixture f2, Contact contact)
        {
            // Any body with UserData is treated as a PlayableCharacter, which receives NextType
            // before the phase ends.
            if (f2.Body.UserData != null)
            {
                (f2.Body.UserData as PlayableCharacter).SetPowerUp(NextType);
                Game.SoundPlayer.PlaySoundEffect("PowerUpTake", (f2.Body.UserData as PlayableCharacter).Position);

                // The power-up was visible, so it gives back its slot in the shared count before
                // hiding.
                PowerUpsOnScreen--;
                ResetNext();
            }
            // Returning true lets the contact go ahead; as a sensor, the body still pushes
            // nothing.
            return true;
        }

        public float GetRandomNumber(float minimum, float maximum)
        {
            // Uniform in [minimum, maximum): NextDouble 0.25 with 5 and 15 gives 7.5.
            return (float)(random.NextDouble() * (maximum - minimum) + minimum);
        }

        public void ResetNext()
        {
            Visible = false;
            InvisibleTime = 0;
            if (loadPhysics)
                Sensor.Enabled = false;
            // Leaves PowerUpsOnScreen unchanged; callers decrement it first when the power-up was
            // counted as visible.
            TimeToVisible = GetRandomNumber((float)Config.MinTimeBeforeShow, (float)Config.MaxTimeBeforeShow);
            VisibilityTime = Config.ShowTime;
            // Next(6) returns 0 to 5, so the type is 1 to 6 and never None.
            NextType = (PowerUpType)(random.Next(6) + 1);

            if (Reset != null)
            {
                Reset(this);
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (Visible)
            {
                // Spins about Y by Speed per second of game time and writes the result back into
                // Config, where Draw's UpdateWorld picks it up; at 60 frames per second this adds
                // about 0.5 each frame.
                Config.Transforms.Rotation = new Vector3(Config.Transforms.Rotation.X, Config.Transforms.Rotation.Y + Speed * (float)gameTime.ElapsedGameTime.TotalSeconds, Config.Transforms.Rotation.Z);
                VisibilityTime -= gameTime.ElapsedGameTime.TotalSeconds;
                if (VisibilityTime <= 0)
                {
                    PowerUpsOnScreen--;
                    ResetNext();
                }
            }
            else
            {
                // Counts hidden time; once it reaches the random wait, the power-up tries to show.
                InvisibleTime += gameTime.ElapsedGameTime.TotalSeconds;
                if (TimeToVisible <= InvisibleTime)
                {
                    // With the default cap of 2 and two already showing, this one does not show;
                    // it rolls a new wait and type and restarts its hidden time.
                    if (PowerUpsOnScreen < Config.MaxPowerUpsOnScreen)
                    {
                        PowerUpsOnScreen++;
                        Visible = true;
                        if (loadPhysics)
                            Sensor.Enabled = true;
                    }
                    else
                    {
                        ResetNext();
                    }
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Rebuilds the world matrix every frame because Update changes the rotation; XNA calls
            // Draw only while Visible is true.
            UpdateWorld();
            foreach (ModelMesh mesh in PowerUpModel.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.TextureEnabled = false;
                    effect.EnableDefaultLighting();

                    effect.PreferPerPixelLighting = true;
                    // Each mesh is placed first by its bone's absolute transform from
                    // ReloadConfig, then by the power-up's world matrix.
                    effect.World = transforms[mesh.ParentBone.Index] * worldMatrix;
                    effect.View = Game.ViewMatrix;
                    effect.Projection = Game.ProjectionMatrix;
                }
                mesh.Draw();
            }
        }

        public void UpdateWorld()
        {
            worldMatrix = Config.Transforms.CreateTransform();
        }

        public void ReloadConfig(ContentManager content)
        {
            UpdateWorld();
            PowerUpModel = content.Load<Model>(Config.ModelPath);

            transforms = new Matrix[PowerUpModel.Bones.Count];
            PowerUpModel.CopyAbsoluteBoneTransformsTo(transforms);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        internal void NextPowerUp(PowerUpType nextType, float timeToVisible, int seq)
        {
            // Applies an externally chosen type and wait only when the sequence is newer than the
            // last one applied. Since lastSequence starts at 0, the first accepted seq must be
            // positive; with lastSequence at 7, a seq of 5 is ignored.
            if (seq > lastSequence)
            {
                lastSequence = seq;
                NextType = nextType;
                TimeToVisible = timeToVisible;
            }
        }

        int index;
        int lastSequence;

        public int Index
        {
            get { return index; }
        }
    }
}
