/*
 * Keeps a running score per gene: Add folds each new fight and movement value into the previous
 * means and caches their Euclidean length, which CompareTo and ToString use.
 */
using System;

namespace BrariTro.GA {
    public struct Fitness : IComparable<Fitness> {
        public double MeanFight;
        public double MeanMovement;
        public int Rounds;

        private double length;

        public void Add(double fight, double movement) {
            ++Rounds;
            if (Rounds == 1) { MeanFight = fight; MeanMovement = movement; length = this.Length; return; }
            MeanFight += fight;
            MeanMovement += movement;
            // Halving weights later rounds more: fight values 4, 2, 0 give 4, 3, then 1.5.
            MeanFight /= 2;
            MeanMovement /= 2;

            length = this.Length;
        }

        public double Length { get { return Math.Sqrt(Math.Pow(this.MeanFight, 2) + Math.Pow(this.MeanMovement, 2)); } }

        public override string ToString() {
            return String.Format("Fitness,length={0}", length);
        }

        public int CompareTo(Fitness other) { return length.CompareTo(other.length); }
    }
}
