/*
 * Marks a spawn location with a static circular sensor of radius 0.5 and tracks whether anything
 * occupies it. Circle fixtures entering the sensor are recorded and set Free to false, except
 * those on bodies tagged "powerup" or "fist". Free becomes true again when the last recorded
 * contact separates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Collision.Shapes;
using Microsoft.Xna.Framework.Graphics;
using BrariTro.Episode1.Levels;
using BrariTro.Episode1.Components.Physics;

namespace BrariTro.Episode1.Components
{
    public class RespawnPoint
    {
        public Body Sensor;
        public List<Contact> Contacts;
        public Vector2 Position;
        public bool Free { get; private set; }
       
        public RespawnPoint(GameBrariTro game, Vector2 position)
        {
            Contacts = new List<Contact>();
            // The "respawn" tag lets MotorSphere skip this sensor, so standing on a spawn point is
            // not counted as ground contact.
            Sensor = BodyFactory.CreateCircle(game.PhysicsWorld, 0.5f, 1.0f, "respawn");
            Sensor.SetTransform(position, 0);
            Sensor.BodyType = BodyType.Static;
            Sensor.IsSensor = true;
            Sensor.OnCollision += SensorOnCollision;
            Sensor.OnSeparation += SensorOnSeparation;
            Sensor.Enabled = true;
            Free = true;
            Position = position;
        }

        public bool SensorOnCollision(Fixture f1, Fixture f2, Contact contact)
        {
            // Only circle fixtures can occupy the point; fixtures of other shapes never change
            // Free.
            if (f2.Shape.ShapeType == ShapeType.Circle)
            {
                if (f2.Body.UserData != null)
                {
                    if ((f2.Body.UserData as String) == "powerup" || (f2.Body.UserData as String) == "fist")
                        return true;
                }
                Contacts.Add(contact);
                Free = false;
            }
            
            // Always keeps the contact; as a sensor it produces no physical response.
            return true;
        }

        public void SensorOnSeparation(Fixture f1, Fixture f2)
        {
            // Returning right after Remove avoids continuing an enumeration of a changed list.
            // Only one entry is removed per separation.
            foreach (var c in Contacts)
            {
                if ((c.FixtureA == f1 && c.FixtureB == f2) || (c.FixtureA == f2 && c.FixtureB == f1))
                {
                    Contacts.Remove(c);
                    if (Contacts.Count <= 0)
                        Free = true;
                    return;
                }
            }
        }
    }
}
