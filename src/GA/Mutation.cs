/*
 * Mutates a BitGene's bits in place at positions drawn from the caller's Random, taking every
 * index modulo the bit count so a run past the end continues at index 0.
 */
using System;

namespace BrariTro.GA
{
    class Mutation
    {

        public static void RandomSwap(BitGene gen, int length, Random rnd)
        {
            int i = rnd.Next(gen.bits.Length);
            int j = rnd.Next(gen.bits.Length);

            for (int x = 0; x < length; x++)
            {
                // With 8 bits, i = 6 and length 3, the run covers positions 6, 7 and 0.
                bool temp = gen.bits.Get((i + x) % gen.bits.Length);

                //swap 
                gen.bits.Set((i + x) % gen.bits.Length, gen.bits.Get((j + x) % gen.bits.Length));
                gen.bits.Set((j + x) % gen.bits.Length, temp);
            }
        }

        /** sets a run of bits of the BitSet with an or mask
         * @param gen
         */
        public static void LocalInversion(BitGene gen, Random rnd, int length = 4)
        {
            System.Collections.BitArray mask = new System.Collections.BitArray(gen.bits.Length);
            int i = rnd.Next(mask.Length);
            mask.SetAll(false);
            for (int j = i; j < i+length; j++)
            {
            mask.Set(j % mask.Length, true);
            }
            // Or only sets bits, so the run ends up all true and the other bits keep their values.
            gen.bits = gen.bits.Or(mask);
        }
    }
}
