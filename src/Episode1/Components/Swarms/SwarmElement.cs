/*
 * One searching particle of a ParticleSwarm. Each Step scores what the element can see and, if the
 * swarm holds a better score than the element's own best, turns toward the swarm's best point. The
 * element then moves one speed-length along its heading and turns back when it reaches maxDistance
 * from the swarm's start. It also picks a random new heading every redirection steps. Angle 0
 * points to negative Y, and angles grow toward positive X.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace BrariTro.Episode1.Components.Swarms
{
    class SwarmElement
    {
        public float visibility = 0.05f;
        public Vector2 Position;
        public float Rotation;
        double bestf = 0;
        public float speed;

        int redirection;

        /// <summary>
        /// Visibility grows with speed: minVisibility × speed × 20. With minVisibility 0.05, speed
        /// 0.05 gives 0.05 and speed 0.12 gives 0.12, so visibility equals speed.
        /// </summary>
        public void Speed(float speed, float minVisibility)
        {
            this.speed = speed;
            this.visibility = 
                minVisibility * ((speed * 100f) / 5);
        }

        public void Step(ParticleSwarm swarm, IEnumerable<PlayableCharacter> characters)
        {
            //  1. Test the fitness value of current solution.
            // if this position is better than the best one (found so far), store it and the fitness!!
            TryFind(swarm, characters);

            // An element that set the current swarm best keeps its own heading; all others steer
            // toward that best.
            if (bestf < swarm.bestFitness)
            {
                Vector2 d = (swarm.best - Position);
                d.Normalize();
                Rotation = VectorToAngle(d);
            }

            Move(AngleToVector(Rotation));

            // Reversing and moving again undoes this step's move, leaving the element in place but
            // facing back toward the start.
            if (Vector2.Distance(Position, swarm.start) >= swarm.maxDistance)
            {
                Rotation += MathHelper.Pi;
                Move(AngleToVector(Rotation));
            }

            // The heading is re-randomised only when the counter reaches exactly 0.
            redirection--;
            if (redirection == 0)
            {
                RedirectionReset(swarm);
            }

        }

        private void TryFind(ParticleSwarm swarm, IEnumerable<PlayableCharacter> characters)
        {
            Vector2 epos;
            foreach (var e in swarm.edges)
            {
                // Each edge reports a distance and, through epos, the point that is scored.
                if (e.Distance(Position, out epos) <= visibility)
                {
                    Fitness(swarm, epos);
                }
            }

            foreach (var chr in characters)
            {
                epos = chr.Position;
                if (Vector2.Distance(Position, epos) <= visibility)
                {
                    Fitness(swarm, epos);
                }
            }
        }

        private void Fitness(ParticleSwarm swarm, Vector2 epos)
        {
            // The start point is skipped because its fitness would divide by a zero distance.
            if (epos != swarm.start)
            {
                double fitness = swarm.Fitness(epos);
                if (swarm.bestFitness < fitness)
                {
                    swarm.bestFitness = fitness;
                    swarm.best = epos;
                    // bestf changes only when this element raises the swarm's best.
                    this.bestf = fitness;
                }
            }
        }

        private void Move(Vector2 Direction)
        {
            Position += Direction * speed;
        }

        /// <summary>
        /// Returns the element itself so creation and reset can be chained, as ResetElements does.
        /// </summary>
        public SwarmElement Reset(Vector2 pos, ParticleSwarm swarm)
        {
            Position = pos;
            bestf = 0;
            RedirectionReset(swarm);
            return this;
        }

        private void RedirectionReset(ParticleSwarm swarm)
        {
            RandomRotation(swarm.rnd);
            redirection = swarm.redirection;
        }

        private void RandomRotation(Random rnd)
        {
            Rotation = (float)(rnd.NextDouble() * Math.PI * 2);
        }

        private Vector2 AngleToVector(float angle)
        {
            return new Vector2((float)Math.Sin(angle), -(float)Math.Cos(angle));
        }

        float VectorToAngle(Vector2 vector)
        {
            // Inverse of AngleToVector: atan2(x, -y) recovers the angle whose vector is (sin a,
            // -cos a).
            return (float)Math.Atan2(vector.X, -vector.Y);
        }

    }
}
