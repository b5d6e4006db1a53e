/*
 * Runs a particle swarm search around a start point for places worth moving to. Each SwarmElement
 * wanders out from the start; any platform edge point or character within its visibility is scored
 * by Fitness and may replace the swarm's best and bestFitness. As a game component, Update steps
 * every element once per frame, and after maxSearchCycles steps it records best in history,
 * re-centres on it and respawns the elements there. FindTarget instead runs a whole search at once
 * from a given point. ImportGen copies tuning values from a gene; a new elementsCount takes effect
 * only at the next ResetElements.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BrariTro.Episode1.Levels;
using Microsoft.Xna.Framework.Input;
using BrariTro.GA;
using XNA = Microsoft.Xna.Framework;

namespace BrariTro.Episode1.Components.Swarms
{
    public class ParticleSwarm : DrawableGameComponent
    {
        private GameBrariTro game;
        public PlatformEdges edges;
        private Texture2D texture;

        List<SwarmElement> elements = new List<SwarmElement>();
        IEnumerable<PlayableCharacter> characters;
        public Vector2 start; // a starting point
        public Vector2 best;      // best solution founded 
        public double bestFitness;        // fitness of the best solution
        /// <summary>
        /// Past best points. Fitness scores a point found here ten times lower.
        /// </summary>
        List<Vector2> history = new List<Vector2>();
        Color color = Color.OrangeRed;

        public Random rnd = new Random();
        int searchCycles = 0;

        public float maxDistance = 5;
        public int elementsCount = 32;
        public int maxSearchCycles = 150;
        /// <summary>
        /// Number of steps an element keeps a heading before picking a random new one.
        /// </summary>
        public int redirection = 32;
        public float minSpeed = 0.02f;
        float maxSpeed = 0.12f;

        public ParticleSwarm(GameBrariTro game, Vector2 start, PlatformEdges edges, IEnumerable<PlayableCharacter> characters)
            : base(game)
        {
            this.game = game;
            this.characters = characters;
            this.edges = edges;
            this.start = start;
            // Loading the texture here means Draw has it from construction on.
            LoadContent();
            ResetElements();
        }

        public void ImportGen(BitGene gen)
        {
            maxDistance = gen.SwarmMaxDist;
            elementsCount = gen.SwarmElemCount;
            maxSearchCycles = gen.SwarmMaxCycles;
            redirection = gen.SwarmRedirection;
            minSpeed = gen.MinSpeed;
            maxSpeed = gen.MaxSpeed;
        }

        private void ResetElements()
        {
            elements.Clear();
            for (int i = 0; i < elementsCount; i++)
            {
                SwarmElement e = new SwarmElement().Reset(start, this);
                // Speed is drawn uniformly from [minSpeed, maxSpeed), and the element's visibility
                // is derived from that speed.
                e.Speed(GetRandomNumber(minSpeed, maxSpeed), 0.05f);
                elements.Add(e);
            }
        }

        public double Fitness(Vector2 pos)
        {
            // Fitness falls with squared distance from start. Example: at distance 2, 1/4 × 10 =
            // 2.5, or 25 if the point is not in history. At start itself the distance is 0, which
            // SwarmElement never passes here.
            double fitness = 1f / Vector2.DistanceSquared(pos, start) * 10;
            foreach (var visited in history)
            {
                // History match uses exact vector equality.
                if (visited == pos)
                {
                    return fitness;
                }
            }
            return fitness*10;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            texture = game.Content.Load<Texture2D>("dog14px");
        }

        public override void Update(GameTime gameTime)
        {
            // End of a search cycle: the best point becomes the new centre and bestFitness is
            // reset, so the next cycle can accept any scored point.
            if (searchCycles >= maxSearchCycles)
            {
                searchCycles = 0;
                history.Add(best);
                start = best;
                bestFitness = 0;
                ResetElements();
            }

            else
            {
                Step();
                searchCycles++;
            }
        }

        private void Step()
        {
            foreach (var e in elements)
            {
                e.Step(this, characters);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            Vector2 origin = new Vector2(texture.Bounds.Width / 2, texture.Bounds.Height / 2);
            game.SpriteBatch.Begin();
            foreach (var e in elements)
            {
                Vector2 screenPos = game.WorldToScreenPosition(new Vector3(e.Position, 0));
                game.SpriteBatch.Draw(texture, screenPos, null, color, e.Rotation, origin, 1, SpriteEffects.None, 1);
            }
            game.SpriteBatch.End();
        }


        public bool FindTarget(Vector2 current, out Vector2 target)
        {
            // A fresh generator for each search, shared with the elements through rnd.
            rnd = new Random();

            best = current;
            start = current;
            bestFitness = 0;
            history.Clear();

            foreach (var e in elements)
            {
                // Reuses the existing elements and their speeds; only position, personal best and
                // heading are reset.
                e.Reset(current, this);
            }

            int counter;
            for (counter = 0; counter < maxSearchCycles; counter++)
            {
                Step();
            }

            target = best;

            // best changes only when some visible point scores above 0, so false means nothing was
            // found.
            return best != current;
        }

        public float GetRandomNumber(float minimum, float maximum)
        {
            // Maps NextDouble's [0, 1) onto [minimum, maximum).
            return (float)(rnd.NextDouble() * (maximum - minimum) + minimum);
        }
    }
}
