using AForge;
using AForge.Fuzzy;
using System;

namespace BrariTro.Controller.AI
{
    /// <summary>
    /// This class controls the throws.
    /// It helps defuzzificate, calculate or random values.
    /// The Throw method returns true if the random number if lower than the percentage.
    /// </summary>
    public class Dice
    {
        private Random rnd = new Random();
        /// <summary>
        /// Each loop test draws a fresh rnd.Next(32), so the constructor consumes a varying number
        /// of values before the first throw.
        /// </summary>
        public Dice() { int x = 0; while (x < rnd.Next(32)) { x++;  } }

        public bool Defuzzify(IMembershipFunction fuzzyFunc, float member)
        {
            return Throw(fuzzyFunc.GetMembership(member));
        }

        public bool Throw(float percentage)
        {
            double val = rnd.NextDouble();
            // NextDouble lies in [0, 1), so 1 or more always succeeds, while zero or less never
            // does.
            return percentage > 0 && percentage >= val;
        }
    }
}
