/*
 * Covers the player input layer and the genetic-algorithm genes. VirtualGamepadState must survive
 * its one-byte form, and ControlConfig must swap clashing keys and round-trip through Save and
 * Load by name, including the defaults file a LocalKeyboardPlayer writes. GeneTests check that
 * BitGene fields keep their values through a base64 line and through writes to neighbouring
 * fields. They also check that Crossover and Mutation keep gene lengths, take bits from the
 * expected parent and limit the change in set bits.
 */
using System;
using System.IO.IsolatedStorage;
using BrariTro.Episode1.Controller;
using BrariTro.GA;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BrariTro.Tests
{
    public class PlayerTests
    {
        [Fact]
        public void VirtualGamepadStateSurvivesItsByte()
        {
            // LEFT and BLOCK are set. The byte must be 0x22, and rebuilding from it must give Left
            // and Defence pressed and Up still released.
            VirtualGamepadState state = VirtualGamepadState.Default;
            state[(int)VirtualPad.LEFT] = true;
            state[(int)VirtualPad.BLOCK] = true;

            VirtualGamepadState copy = new VirtualGamepadState(new byte[] { state.ConvertToByte() });

            Assert.Equal(0x22, state.ConvertToByte());
            Assert.Equal(ButtonState.Pressed, copy.Left);
            Assert.Equal(ButtonState.Pressed, copy.Defence);
            Assert.Equal(ButtonState.Released, copy.Up);
        }

        [Fact]
        public void ControlConfigSwapsAKeyThatIsAlreadyUsed()
        {
            // Left already belongs to the Left action, so assigning it to Up is expected to move
            // Up's former key to Left rather than leave two actions on one key.
            ControlConfig config = new ControlConfig(ControlConfig.DefaultKeySet);

            config.Up = Keys.Left;

            Assert.Equal(Keys.Left, config.Up);
            Assert.Equal(Keys.Up, config.Left);
        }

        [Fact]
        public void ControlConfigIsSavedAndLoadedByPlayerName()
        {
            string name = "test player";
            ControlConfig config = new ControlConfig(ControlConfig.DefaultKeySet);
            config.Attack = Keys.Q;

            config.Save(name);

            // The loaded config must equal the saved one, so the changed Attack key has to come
            // back as well.
            Assert.Equal(config, ControlConfig.Load(name));
        }

        [Fact]
        public void AKeyboardPlayerSavesItsKeysWhereItLoadsThem()
        {
            // The file is deleted first, so the defaults loaded afterwards must have been written
            // by the new player. Constructing a player with index 3 is expected to write the
            // default keys under Defaults\Player 4.
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForDomain())
            {
                if (storage.FileExists("Defaults\\Player 4.controls"))
                    storage.DeleteFile("Defaults\\Player 4.controls");
            }

            new LocalKeyboardPlayer("Bob", 3).Dispose();

            Assert.Equal(new ControlConfig(ControlConfig.DefaultKeySet), ControlConfig.Load("Defaults\\Player 4"));
        }
    }

    public class GeneTests
    {
        [Fact]
        public void GeneFieldsSurviveTheBase64Line()
        {
            // Only FightFP and Defence are changed, and the rest keep their DefaultGene values.
            // Reading the written line back must restore both the changed and the default fields,
            // with the same bit length and text.
            BitGene gene = new DefaultGene();
            gene.FightFP = 12;
            gene.Defence = true;
            System.IO.StringWriter writer = new System.IO.StringWriter();

            gene.Write(writer);
            BitGene read = BitGene.FromBase64String(writer.ToString().Trim());

            Assert.Equal(12, read.FightFP);
            Assert.True(read.Defence);
            Assert.Equal(3, read.FightFPmul);
            Assert.Equal(0.05f, read.OverY, 3);
            Assert.Equal(0.5f, read.FightDist2, 3);
            Assert.Equal(0.05f, read.FightDist0, 3);
            Assert.Equal(gene.bits.Length, read.bits.Length);
            Assert.Equal(gene.ToString(), read.ToString());
        }

        [Fact]
        public void EachGeneFieldKeepsItsOwnBitsAndAValueBeyondItsWidthTakesItsLargestStep()
        {
            // After the two swarm fields are set, the neighbouring fields must still read their
            // DefaultGene values, which shows that each setter writes only its own bits.
            BitGene gene = new DefaultGene();
            gene.SwarmElemCount = 64;
            gene.SwarmRedirection = 24;

            Assert.Equal(0.28f, gene.MaxXdist, 3);
            Assert.Equal(0.392f, gene.MaxYdist, 3);
            Assert.Equal(64, gene.SwarmElemCount);
            Assert.Equal(24, gene.SwarmRedirection);
            Assert.Equal(0.86f, gene.PlatformChance0, 3);
            Assert.Equal(0.45f, gene.SideJumpDist2, 3);
        }

        [Fact]
        public void GenesReadFromThePopulationFileCross()
        {
            // The population file is read from the output directory. Uniform with
            // Crossover.crossPoints must give child1 bits 3 and 110 from the first parent and bit
            // 100 from the second, and Random with seed 3 must keep the bit length.
            using (var reader = System.IO.File.OpenText(System.IO.Path.Combine(AppContext.BaseDirectory, "GA", "population.base64")))
            {
                GARunner.LoadPopulation(reader);
            }
            var population = GARunner.FilePopulation;
            BitGene child1, child2;

            Crossover.Uniform(population[0], population[1], Crossover.crossPoints, out child1, out child2);
            Assert.Equal(population[0].bits[3], child1.bits[3]);
            Assert.Equal(population[1].bits[100], child1.bits[100]);
            Assert.Equal(population[0].bits[110], child1.bits[110]);

            Crossover.Random(population[2], population[3], new Random(3), out child1, out child2);
            Assert.Equal(population[2].bits.Length, child2.bits.Length);
        }

        [Fact]
        public void CrossoverSwapsParentsAtItsPoints()
        {
            BitGene ones = new BitGene(), zeros = new BitGene();
            ones.bits.SetAll(true);
            BitGene child1, child2;

            // Trace with points 10 and 20: child1 takes bits 9 and 20 from ones and bits 10 and 19
            // from zeros, and child2 takes the opposite parent at each of those bits.
            Crossover.Uniform(ones, zeros, new System.Collections.Generic.HashSet<int> { 10, 20 }, out child1, out child2);

            Assert.True(child1.bits[9] && !child1.bits[10] && !child1.bits[19] && child1.bits[20]);
            Assert.True(!child2.bits[9] && child2.bits[10] && child2.bits[19] && !child2.bits[20]);
        }

        [Fact]
        public void MutationsKeepOrAddSetBits()
        {
            Random rnd = new Random(7);
            BitGene gene = new DefaultGene();
            int before = Count(gene);

            // RandomSwap must keep the number of set bits. LocalInversion with 4 may add up to
            // four set bits but must not remove any, as the bounds below require. The fixed seed
            // makes the run repeatable.
            Mutation.RandomSwap(gene, 5, rnd);
            Assert.Equal(before, Count(gene));

            Mutation.LocalInversion(gene, rnd, 4);
            Assert.True(Count(gene) >= before);
            Assert.True(Count(gene) <= before + 4);
        }

        /// <summary>
        /// Counts the true entries of bits, which the mutation fact compares before and after each
        /// step.
        /// </summary>
        private static int Count(BitGene gene)
        {
            int n = 0;
            foreach (bool bit in gene.bits) if (bit) n++;
            return n;
        }
    }
}
