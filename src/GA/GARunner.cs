using System.Collections.Generic;
using System.IO;

namespace BrariTro.GA
{
    public static class GARunner
    {
        static GARunner()
        {
            FilePopulation = new List<BitGene>();
        }

        /// <summary>
        /// The genes last read by LoadPopulation.
        /// </summary>
        public static List<BitGene> FilePopulation { get; private set; }

        /// <summary>
        /// Reads one gene a line, each as BitGene.Write writes it.
        /// </summary>
        public static void LoadPopulation(TextReader reader)
        {
            List<BitGene> population = new List<BitGene>();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Blank lines are skipped. A line that is not valid Base64 throws, and
                // FilePopulation then keeps its previous list, because it is replaced only after
                // the whole read.
                if (line.Trim().Length > 0)
                {
                    population.Add(BitGene.FromBase64String(line.Trim()));
                }
            }
            FilePopulation = population;
        }
    }
}
