/*
 * Holds one character's match statistics as public fields, plus a PropertyChanged event that
 * callers raise by name through FirePropertyChanged. Writing a field does not raise the event by
 * itself, so code that updates a stat must call FirePropertyChanged for listeners to see the
 * change.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using System.ComponentModel;

namespace BrariTro.Episode1.Components
{
    public class PlayerStats : INotifyPropertyChanged
    {
        public HashSet<String> uniquePlatformsVisited = new HashSet<String>();

        public int Suicides;

        public float DistancePlatform;
        public int platformsVisited;
        /// <summary>
        /// The bounds start at the opposite infinities, so the first coordinate recorded replaces
        /// both the minimum and the maximum.
        /// </summary>
        public float maxX = Single.NegativeInfinity;
        public float maxY = Single.NegativeInfinity;
        public float minX = Single.PositiveInfinity;
        public float minY = Single.PositiveInfinity;
        public float DistanceAir;
        public int Lives;

        public int Kills;
        public int Deaths;

        public int BestKillStreak;

        public int PunchGotten;
        public int PunchGiven;

        public string lastPlatform;
        public int Position;

        public int KillStreak;

        public bool Eliminated;

        public bool Dead;
        public double RespawnTime;

        public Vector2 NextRespawn;
        public string Name;
        public PlayableCharacter Character;


        public PlayerStats(PlayableCharacter owner)
        {
            // A new entry starts dead with no respawn delay. NextRespawn copies the owner's
            // position at construction, so that position should already be set.
            Position = 1;
            Dead = true;
            RespawnTime = 0;
            KillStreak = 0;
            Character = owner;
            NextRespawn = Character.Position;
        }



        public event PropertyChangedEventHandler PropertyChanged;

        public void FirePropertyChanged(string propertyName)
        {
            // The event is null while nothing is subscribed, and then the call does nothing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
