/*
 * Builds the wheel that carries a character: a dynamic circle body joined to the torso by a
 * motorised revolute joint, with offset and radius scaled by the character's physics scale. The
 * collision handlers keep two lists in step, the character's shared contacts and this wheel's own
 * Contacts. They also set or clear Character.Platform when a platform tile is touched or left.
 * Draw renders the character's sphere model at the wheel's offset, turned by the wheel body's
 * angle. The constructor reads Character.CharPhysx and its Torso, so both must exist before the
 * wheel is built.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using BrariTro.Episode1.Levels;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.Episode1.Components.Physics
{
    public class MotorSphere
    {
        public float R;
        /// <summary>
        /// Position of the wheel relative to the torso, already multiplied by the physics scale.
        /// </summary>
        public Vector2 Offset;
        public Matrix World;

        public PlayableCharacter Character;
        public FarseerPhysics.Dynamics.Fixture Fix;
        /// <summary>
        /// Contacts seen by this wheel only; the same entries are also added to Character.contacts.
        /// </summary>
        public List<Contact> Contacts = new List<Contact>();

        public Body MotorWheel;
        public FarseerPhysics.Dynamics.Joints.RevoluteJoint Motor;
        public MotorSphere(PlayableCharacter Character, Vector2 Offset, float R, float Density)
        {
            this.Character = Character;
            // Offset and radius are scaled up front. For example, Offset (0, -1) and R 0.2 at
            // scale 0.5 become (0, -0.5) and 0.1.
            this.Offset = Offset*Character.CharPhysx.Scale;
            this.R = R * Character.CharPhysx.Scale;
            MotorWheel = new Body(Character.game.PhysicsWorld);

            MotorWheel.BodyType = BodyType.Dynamic;
            // Starting the wheel at the torso position plus the offset puts it where the joint
            // anchors expect it.
            MotorWheel.Position = Character.CharPhysx.GetPosition() + this.Offset;
            // Tagging the body with the character lets CharacterSensor treat a fist touching the
            // wheel as a hit on this character.
            MotorWheel.UserData = Character;

            Fix = FarseerPhysics.Factories.FixtureFactory.AttachCircle(this.R, Density, MotorWheel, Vector2.Zero);
            // High friction lets the motor's torque push the character along the ground.
            Fix.Friction = 0.9f;
            Fix.OnCollision += MotorSphereOnCollision;
            Fix.OnSeparation += MotorSphereOnSeparation;

            // Anchors are local: the wheel's centre and Offset on the torso. CollideConnected
            // false stops the wheel colliding with its own torso.
            Motor = new FarseerPhysics.Dynamics.Joints.RevoluteJoint(MotorWheel, Character.CharPhysx.Torso, Vector2.Zero, this.Offset);
            Motor.CollideConnected = false;
            Motor.MotorEnabled = true;
            // Motor speed 0 with 1000 torque holds the wheel still until a speed is set.
            Motor.MaxMotorTorque = 1000.0f;
            Motor.MotorSpeed = 0;

            this.Character.game.PhysicsWorld.AddJoint(Motor);

            // Scales the unit model to the wheel's diameter and moves it to the offset. Draw adds
            // the rotation before this and the character position after it.
            World = Matrix.CreateScale(this.R*2) * Matrix.CreateTranslation(this.Offset.X, this.Offset.Y, 0);
        }


        /// <summary>
        /// Always returns true, so no contact is cancelled. Fixtures carrying user data are
        /// recorded only if they are platform tiles or "head". Otherwise a body tagged "respawn" is
        /// skipped and every other body is recorded, including bodies with no user data.
        /// </summary>
        public bool MotorSphereOnCollision(Fixture f1, Fixture f2, Contact contact)
        {
            if (f2.UserData != null)
            {
                PlatformTile pt = f2.UserData as PlatformTile;
                if (pt != null)
                {
                    Character.Platform = pt;
                    AddContact(contact);
                    return true;
                }
                else 
                {
                    if (f2.UserData.ToString() == "head")
                    {
                        AddContact(contact);
                    }   
                    return true;
                }
            }

            if (f2.Body.UserData != null)
            {
                // Non-string body user data gives null here, which is not "respawn", so such
                // contacts are recorded.
                if ((f2.Body.UserData as String) != "respawn")
                {
                    AddContact(contact);
                }

            }
            else
            {
                AddContact(contact);
            }
            return true;
        }
        private void AddContact(Contact contact)
        {
            Character.contacts.Add(contact);
            Contacts.Add(contact);
        }



        /// <summary>
        /// Removes one matching entry, with the fixture pair in either order, from each list.
        /// Breaking right after Remove is required, because continuing to enumerate a modified List
        /// throws.
        /// </summary>
        public void MotorSphereOnSeparation(Fixture f1, Fixture f2)
        {

            foreach (Contact c in Character.contacts)
            {
                if ((c.FixtureA == f1 && c.FixtureB == f2) || (c.FixtureA == f2 && c.FixtureB == f1))
                {
                    Character.contacts.Remove(c);
                    break;
                }
            }

            foreach (Contact c in Contacts)
            {
                if ((c.FixtureA == f1 && c.FixtureB == f2) || (c.FixtureA == f2 && c.FixtureB == f1))
                {
                    Contacts.Remove(c);
                    break;
                }
            }

            // Platform is cleared whenever any platform tile fixture separates.
            if (f2.UserData is PlatformTile)
            {
                Character.Platform = null;
            }



        }

        public void Draw()
        {
            // Rotating first spins the sphere about its own centre before it is scaled, offset and
            // moved to the character's position.
            Matrix model = Matrix.CreateRotationZ(MotorWheel.Rotation) *  World * Matrix.CreateTranslation(new Vector3(Character.Position, 0));

            foreach (ModelMesh mesh in Character.CharPhysx.SphereModel.Meshes)
            {
                foreach (BasicEffect beffect in mesh.Effects)
                {
                    // Effect settings are reapplied on every draw, and each mesh is drawn yellow
                    // with per-pixel default lighting.
                    beffect.DiffuseColor = new Vector3(1, 1, 0);
                    beffect.EnableDefaultLighting();
                    beffect.PreferPerPixelLighting = true;
                    beffect.World =  model;
                    beffect.View = Character.game.ViewMatrix;
                    beffect.Projection = Character.game.ProjectionMatrix;
                }
                mesh.Draw();
            }

        }
    }
}
