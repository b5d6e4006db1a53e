/*
 * Recombines two genes bit by bit. Each cut point flips which parent feeds the first child, and
 * the second child takes the other parent's bit. Random draws cut points and hands them to
 * Uniform.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrariTro.GA {
    public class Crossover {

        public static readonly HashSet<int> crossPoints = new HashSet<int>(new int[] {  4, 20, 37, 40, 50, 59, 67, 78, 94, 101 } );

        public static void Random(BitGene parent1, BitGene parent2, Random rnd, out BitGene child1, out BitGene child2) {
            HashSet<int> hset = new HashSet<int>();
            int length = parent1.bits.Length;
            // Draws 1 to 55 points within 1-110; duplicates collapse, and because 0 is never
            // drawn, child1 starts with parent1's bits.
            int count = rnd.Next(parent1.bits.Length / 2) + 1;
            while (count-- > 0) {
                hset.Add(rnd.Next(length - 1) + 1);
            }
            Uniform(parent1, parent2, hset, out child1, out child2);
        }

        public static void Uniform(BitGene parent1, BitGene parent2, HashSet<int> points, out BitGene child1, out BitGene child2) {
            child1 = new BitGene();
            child2 = new BitGene();

            for (int i = 0, c = parent1.bits.Length; i < c; i++) {
                // Swap exchanges only this method's parameter copies, so the caller's references
                // stay put; points {3} give child1 bits 0-2 from parent1 and the rest from
                // parent2.
                if (points.Contains(i)) { Swap(ref parent1, ref parent2); }
                child1.bits.Set(i, parent1.bits.Get(i));
                child2.bits.Set(i, parent2.bits.Get(i));
            }
        }

        public static void Swap(ref BitGene gen1, ref BitGene gen2) {
            BitGene tmp = gen1;
            gen1 = gen2;
            gen2 = tmp;
        }
    }
}
