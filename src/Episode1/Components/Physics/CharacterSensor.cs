/*
 * Attaches a small circular Farseer sensor to one animated bone of a character and turns its
 * contacts with other characters into punches. The constructor creates the sensor disabled. Update
 * must run each frame to move the body to the bone's current position, because the physics body
 * does not follow the skeleton by itself. SensorOnCollision chooses between a blocked hit and a
 * full hit, applies an impulse and fires the punch events on both characters. The sensor disables
 * itself on any character contact the head rule does not skip, so it has to be enabled again
 * before it can land another punch.
 */
using AForge.Fuzzy;
using Microsoft.Xna.Framework;
using BrariTro.Episode1.Primitives3D;
using BrariTro.Episode1.Controller;
using BrariTro.Episode1.Levels;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.Episode1.Components.Physics
{
   public class CharacterSensor
    {
        public Body Sensor;

        /// <summary>
        /// Index of the tracked bone in the skinning data, looked up once by bone name in the
        /// constructor.
        /// </summary>
        public int BoneIndex;
        public PlayableCharacter Character;
        public CharacterPhysics Physx;
        /// <summary>
        /// Bone transform combined with the character matrix. Update recomputes it, and both Update
        /// and Draw use it.
        /// </summary>
        public Matrix World;
        /// <summary>
        /// Only read when the circle body is created, so changing it afterwards does not resize the
        /// sensor.
        /// </summary>
        public float Radius = 0.05f;
        public SpherePrimitive spherePrimitive;

        public CharacterSensor(CharacterPhysics physx, string bone)
        {
            this.Physx = physx;
            this.Character = physx.Player;

            BoneIndex = (Character.AnimPlayer.AnimData.skinningData.BoneIndices[bone]);


            // The "fist" user data tag lets other handlers recognise the sensor; RespawnPoint, for
            // one, ignores circle bodies tagged "fist".
            Sensor = BodyFactory.CreateCircle(Character.game.PhysicsWorld, Radius, 1.0f, "fist");
            Sensor.IsSensor = true;
            Sensor.OnCollision += SensorOnCollision;
            Sensor.OnSeparation += SensorOnSeparation;
            // Keeps the sensor from registering hits on its owner's own torso and wheel.
            Sensor.IgnoreCollisionWith(Physx.Torso);
            Sensor.IgnoreCollisionWith(Physx.Motor.MotorWheel);

            // Visual sphere used only by Draw. Its size argument is separate from the physics
            // Radius.
            this.spherePrimitive = new SpherePrimitive(this.Character.GraphicsDevice, 0.7f, 12);
            Sensor.Enabled = false;
        }
        public void Update()
        {

            // Farseer is 2D, so only the X and Y of the bone's world translation are used, and the
            // rotation is forced to 0.
            World = Character.AnimPlayer.GetWorldTransforms()[BoneIndex] * Character.CharacterMatrix;
            Vector3 pos = World.Translation;

            Sensor.SetTransform(new Vector2(pos.X, pos.Y), 0);
        }

        public void Draw()
        {
            spherePrimitive.Draw(World, Character.game.ViewMatrix, Character.game.ProjectionMatrix, Color.Red);
        }

        /// <summary>
        /// Farseer collision callback: f2 is the touched fixture. Returning false cancels the
        /// contact, and returning true keeps it.
        /// </summary>
        public bool SensorOnCollision(Fixture f1, Fixture f2, Contact contact)
        {
            // chara stays null when the touched body is not a PlayableCharacter. Such contacts
            // skip every hit effect but still reach the events at the end.
            PlayableCharacter chara = f2.Body.UserData as PlayableCharacter;
            if (chara != null)
            {
                // A grounded, ducking target whose "head" fixture is touched by a standing
                // attacker (not ducking, jumping or flying) is not hit. Returning here also leaves
                // the sensor enabled.
                if (((chara.Actions.Status.Movement == MovementStatus.Duck) && !chara.Actions.Status.Flying)
                  && (f2.UserData != null)
                  && (Character.Actions.Status.Movement != MovementStatus.Duck)
                  && (Character.Actions.Status.Movement != MovementStatus.Jump)
                  && (!Character.Actions.Status.Flying)
                  && (f2.UserData.ToString() == "head"))
                {
                    return false;
                }

                Sensor.Enabled = false;
                // Block case: the target is blocking, faces the opposite way (Direction ==
                // -attacker's Direction), and both are standing or both are ducking.
                if (chara.Actions.Status.Blocking && (chara.Direction == -Character.Direction)
                    && (((Character.Actions.Status.Movement != MovementStatus.Duck) && (chara.Actions.Status.Movement != MovementStatus.Duck))
                    || ((Character.Actions.Status.Movement == MovementStatus.Duck) && (chara.Actions.Status.Movement == MovementStatus.Duck)))
                    )
                {
                    // SuperPunch breaks through a block and gives the full knockdown, but with a
                    // weaker vertical push (0.15 against 0.3 for an unblocked hit).
                    if (Character.Actions.Status.PowerUpEffect == PowerUpType.SuperPunch)
                    {
                        f2.Body.FixedRotation = false;
                        Character.CharPhysx.Torso.ResetDynamics();
                        chara.CharPhysx.Motor.MotorWheel.FixedRotation = false;
                        chara.Actions.Status.Stunned = true; chara.Actions.Status.ResetStunnedTime();
                        chara.LastContactWith = this.Character;
                        // With attacker Direction 1 the impulse is (-0.2, 0.15); with Direction -1
                        // it is (0.2, 0.15).
                        f2.Body.ApplyLinearImpulse(new Vector2(Character.Direction * -0.2f, 0.15f), contact.Manifold.Points[0].LocalPoint);
                        chara.contacts.Clear();
                        chara.CharPhysx.RFist.Sensor.Enabled = false; chara.CharPhysx.LFist.Sensor.Enabled = false;
                        chara.CharPhysx.MotorStop();
                        chara.CharPhysx.StandUp();
                        chara.Actions.Status.Movement = MovementStatus.Still;
                        chara.AnimPlayer.StopAllTakes();
                        chara.AnimPlayer.StartTake("Get_Hit_Bottom");

                        Character.game.SoundPlayer.PlaySoundEffect("Punch", Character.CharPhysx.GetPosition());
                    }
                    else
                    {
                        // A normal punch into a block only nudges the target by (-0.1 × Direction,
                        // 0.15). It causes no stun, animation or sound.
                        f2.Body.ApplyLinearImpulse(new Vector2(Character.Direction * -0.1f, 0.15f), contact.Manifold.Points[0].LocalPoint);
                    }
                }
                else
                {
                    // Unblocked hit: unlocking rotation on the touched body and on the target's
                    // wheel lets the target tip over under the impulse.
                    f2.Body.FixedRotation = false;
                    Character.CharPhysx.Torso.ResetDynamics();
                    chara.CharPhysx.Motor.MotorWheel.FixedRotation = false;

                    chara.Actions.Status.Stunned = true;
                    chara.Actions.Status.ResetStunnedTime();
                    chara.LastContactWith = this.Character;
                    // SuperPunch scales the horizontal push from 0.2 to 0.3. For example,
                    // Direction 1 gives (-0.3, 0.3) instead of (-0.2, 0.3).
                    if (Character.Actions.Status.PowerUpEffect == PowerUpType.SuperPunch)
                    {
                        f2.Body.ApplyLinearImpulse(new Vector2(Character.Direction * -0.3f, 0.3f), contact.Manifold.Points[0].LocalPoint);
                    }
                    else
                    {
                        f2.Body.ApplyLinearImpulse(new Vector2(Character.Direction * -0.2f, 0.3f), contact.Manifold.Points[0].LocalPoint);
                    }
                    // Clears the target's ground contacts, cancels both of its fists and stops its
                    // motor, so the target cannot move or strike while the hit plays.
                    chara.contacts.Clear();
                    chara.Actions.Status.Movement = MovementStatus.Still;
                    chara.CharPhysx.RFist.Sensor.Enabled = false; chara.CharPhysx.LFist.Sensor.Enabled = false;
                    chara.CharPhysx.MotorStop();
                    chara.CharPhysx.StandUp();
                    chara.AnimPlayer.StopAllTakes();
                    chara.AnimPlayer.StartTake("Get_Hit_Bottom");

                    Character.game.SoundPlayer.PlaySoundEffect("Punch", Character.CharPhysx.GetPosition());
                }

            }
            // Fires for every contact not skipped above, including non-character bodies, where
            // null is passed as the target.
            Character.FireGavePunch(chara);
            if (chara != null)
                chara.FireGotPunch(Character);
            return true;
        }

        /// <summary>
        /// No handling on separation; the sensor's state changes only in SensorOnCollision.
        /// </summary>
        public void SensorOnSeparation(Fixture f1, Fixture f2)
        {
        }


    }
}
