/*
 * Builds and drives a character's physics rig: a fixed-rotation dynamic torso body, two collision
 * spheres for head and body, a motor-driven wheel for the legs, and two fist sensors. The
 * constructor creates only the torso. Init must run before any movement, update or draw call,
 * because it creates the spheres, the wheel and the fists those calls use. Movement drives the
 * wheel's motor while the wheel has contacts and pushes the torso with impulses when it has none.
 * Duck and StandUp move the wheel's anchor, and Draw renders the spheres additively before the
 * fists.
 */
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;


using FarseerPhysics.Dynamics.Contacts;

namespace BrariTro.Episode1.Components.Physics
{
    public class CharacterPhysics
    {
        public PlayableCharacter Player;

        // Theses are the physical bodies
        public Body Torso;
        public CharacterSensor RFist;
        public CharacterSensor LFist;
        public BoundingSphere[] BoundingSpheres;
        public MotorSphere Motor;
        public Model SphereModel;
        /// <summary>
        /// Computed once from Scale in the constructor, so changing Scale later does not move this
        /// offset.
        /// </summary>
        public Matrix DrawOffset;

        public float Scale = 1.0f;

        /// <summary>
        /// The current wheel speed, copied from one of the three presets below and read by
        /// MotorMoveLeft and MotorMoveRight.
        /// </summary>
        public float MotorSpeed = 6.0f;
        public float NormalMotorSpeed = 6.0f;
        public float SlowMotorSpeed = 3.0f;
        public float FastMotorSpeed = 12.0f;
        public float MaximumAirStrafeSpeed = 0.5f;
        public float AirStrafeSpeed = 0.2f;

        public CharacterPhysics(PlayableCharacter Player)
        {
            this.Player = Player;
            DrawOffset = Matrix.CreateTranslation(0, -0.1f * Scale, 0);

            Torso = new Body(Player.game.PhysicsWorld);
            Torso.BodyType = BodyType.Dynamic;
            Torso.Position = new Vector2(0, 0);
            Torso.FixedRotation = true;
            // The owning player is stored on the body so code that holds only the body can get
            // back to the character.
            Torso.UserData = Player;
        }

        public void Init()
        {
            //--- Head (non moving part) ---
            BoundingSpheres = new BoundingSphere[2];
            // Offsets are relative to the torso: the head sits 0.28 above its centre, the body
            // sphere on it, and the wheel 0.3 below.
            BoundingSpheres[0] = new BoundingSphere(Player, new Vector2(0.0f, 0.28f), 0.1f, 1.0f, "head");

            //--- Body (non moving part) ---
            BoundingSpheres[1] = new BoundingSphere(Player, new Vector2(0.0f, 0.0f), 0.18f, 1.0f, null);

            //--- Legs ---
            Motor = new MotorSphere(Player, new Vector2(0.0f, -0.3f), 0.19f, 1.0f);

            //--- Left & Right Fists ---
            RFist = new CharacterSensor(this, "Hand_R_0");
            LFist = new CharacterSensor(this, "Hand_L_0");
        }

        // =============================================
        // Motor actions
        // =============================================

        public void Duck()
        {
            // At Scale 1 the wheel anchor rises from -0.3 to -0.11, which shortens the character
            // by 0.19. The joint anchor and the draw matrix are both updated so the drawn wheel
            // matches the physical one.
            Motor.Offset = new Vector2(0.0f, -0.11f) * Scale;
            Motor.Motor.LocalAnchorB = Motor.Offset;
            // The sphere mesh is scaled to the diameter 2R and then moved to the offset.
            Motor.World = Matrix.CreateScale(Motor.R*2) * Matrix.CreateTranslation(Motor.Offset.X, Motor.Offset.Y, 0.0f);

            // Both bodies are woken because a sleeping body is not simulated and would not respond
            // to the moved anchor.
            Motor.MotorWheel.Awake = true;
            Torso.Awake = true;
        }

        public void StandUp()
        {
            // Restores the standing offset; at Scale 1 it equals the offset set in Init.
            Motor.Offset = new Vector2(0.0f, -0.3f) * Scale;
            Motor.Motor.LocalAnchorB = Motor.Offset;
            Motor.World = Matrix.CreateScale(Motor.R * 2) * Matrix.CreateTranslation(Motor.Offset.X, Motor.Offset.Y, 0.0f);

            Motor.MotorWheel.Awake = true;
            Torso.Awake = true;
        }

        public void TinyJump()
        {
            // Both bodies' vertical speed is zeroed first, so the 0.45 impulse gives the same
            // small hop whether the character was rising or falling.
            Torso.LinearVelocity = new Vector2(Torso.LinearVelocity.X, 0.0f);
            Motor.MotorWheel.LinearVelocity = new Vector2(Motor.MotorWheel.LinearVelocity.X, 0.0f);
            Torso.ApplyLinearImpulse(new Vector2(0.0f, 0.45f));
        }

        public void Jump()
        {
            // This adds to the current velocity, unlike TinyJump; SuperJump does the same with
            // 2.5.
            Torso.ApplyLinearImpulse(new Vector2(0.0f, 1.5f));
        }

        public void SuperJump()
        {
            Torso.ApplyLinearImpulse(new Vector2(0.0f, 2.5f));
        }

        public void MoveLeft()
        {
            // Any contact on the wheel counts as being on the ground. With no contacts the
            // character only strafes in the air.
            if (Motor.Contacts.Count > 0) 
            { 
                // Moving left sets Direction to +1, and moving right sets it to -1.
                Player.Direction = 1.0f;
                MotorMoveLeft();
            }
            else AirMovementLeft();
        }

        public void AirMovementLeft()
        {
            // The wheel motor is stopped so the wheel does not keep spinning while airborne.
            MotorStop();
            Player.Direction = 1.0f;
            // The speed is checked before the push, so a speed just above -0.5 still gets the full
            // impulse and can end past the limit.
            if (Motor.Contacts.Count == 0 && Torso.LinearVelocity.X > -MaximumAirStrafeSpeed)
            {
                Torso.ApplyLinearImpulse(new Vector2(-AirStrafeSpeed, 0.0f));
            }
        }

        public void MoveRight()
        {
            if (Motor.Contacts.Count > 0)
            {
                Player.Direction = -1.0f;
                MotorMoveRight();
            }
            else AirMovementRight();
        }

        public void AirMovementRight()
        {
            MotorStop();
            Player.Direction = -1.0f;
            if (Motor.Contacts.Count == 0 && Torso.LinearVelocity.X < MaximumAirStrafeSpeed)
            {
                Torso.ApplyLinearImpulse(new Vector2(AirStrafeSpeed, 0.0f));
            }
        }

        /// <summary>
        /// A new speed takes effect only at the next MotorMoveLeft or MotorMoveRight call, not on a
        /// motor that is already running.
        /// </summary>
        public void SetNormalSpeed()
        {
            MotorSpeed = NormalMotorSpeed;
        }
        public void SetSlowSpeed()
        {
            MotorSpeed = SlowMotorSpeed;
        }
        public void SetFastSpeed()
        {
            MotorSpeed = FastMotorSpeed;
        }

        public void MotorMoveLeft()
        {
            // A negative joint speed moves the character left; with the fast preset it becomes
            // -12.
            Motor.Motor.MotorSpeed = -MotorSpeed;
        }

        public void MotorMoveRight()
        {
            Motor.Motor.MotorSpeed = MotorSpeed;
        }

        public void MotorStop()
        {
            Motor.Motor.MotorSpeed = 0.0f;
        }
        // =============================================
        // Velocity actions
        // =============================================
        public void Update()
        {
            RFist.Update();
            LFist.Update();
        }

        public void SetPosition(Vector2 Position, float Angle)
        {
            // Rotation and velocities are cleared and contacts are ignored, so the character
            // reappears at rest at the new point.
            Torso.Rotation = 0.0f;
            Torso.FixedRotation = true;
            Torso.ResetDynamics();
            Torso.SetTransformIgnoreContacts(ref Position, Angle);
            Torso.Awake = true;

            // Motor is null before Init, so this overload can also be called on a rig that is not
            // yet complete.
            if (Motor != null)
            {
                Motor.MotorWheel.ResetDynamics();
                Motor.MotorWheel.SetTransformIgnoreContacts(ref Position, Angle);
                Motor.MotorWheel.Awake = true;
            }
        }
        /// <summary>
        /// This overload keeps the current velocities and rotation, and it needs Init to have run.
        /// </summary>
        public void SetPosition(ref Vector2 position)
        {
            Torso.SetTransformIgnoreContacts(ref position, Torso.Rotation);
            Motor.MotorWheel.SetTransformIgnoreContacts(ref position, Torso.Rotation);
        }

        public Vector2 GetPosition()
        {
            return Torso.Position;
        }

        // =============================================
        // Draw methods
        // =============================================
        public void Draw()
        {
            // The spheres and the wheel are drawn additively. Blend and depth-stencil state are
            // then reset so the fists and anything drawn afterwards render opaquely.
            Player.game.GraphicsDevice.BlendState = BlendState.Additive;
            for (int i = 0; i < BoundingSpheres.Length; ++i) BoundingSpheres[i].Draw();
            Motor.Draw();
            Player.game.GraphicsDevice.BlendState = BlendState.Opaque;
            Player.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            RFist.Draw();
            LFist.Draw();
        }


    }
}
