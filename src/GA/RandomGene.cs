using System;
using BrariTro.Controller.AI;

namespace BrariTro.GA
{
    /**
     * class generates genotype which contains random bits thrown by the dice.
     */
    class RandomGene : BitGene
    {

        public RandomGene(Dice dice, Random rnd)
            : base()
        {
            for (int j = 0; j < bits.Length; j++)
            {
                // Each bit is decided by a separate dice throw on a fresh value in [0, 1).
                bits.Set(j, dice.Throw((float)rnd.NextDouble()));
            }
        }
    }
}
