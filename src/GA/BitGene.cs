/*
 * Packs a set of tuning parameters into one fixed 111-bit array, so genetic operators can work on
 * raw bits while the rest of the program reads typed values. Each property maps to a fixed bit
 * range. A getter reads that range as an unsigned integer and scales it as minimum plus raw times
 * step. A setter reverses the scaling, rounds, clamps to the range and writes the bits back. Write
 * and FromBase64String turn the array into one Base64 line and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using System.IO;

namespace BrariTro.GA {

    public class BitGene {
        public static readonly byte[] ZeroUint16 = { 0, 0 };
        public static readonly byte[] MaxUint16 = { 0xFF, 0xFF };
        /// <summary>
        /// Scratch buffer shared by every instance; IntegerValue copies each field through these
        /// same two bytes before converting it.
        /// </summary>
        private static readonly byte[] Tmp = { 0, 0 };
        /// <summary>
        /// Bit layout spans 0 to 110: path 0-8, fight 9-37, swarm 38-53, movement 54-59, platform
        /// 60-74 and 93-110, ducking 75-92. A new field needs bits outside these ranges or a longer
        /// array, and FromBase64String trims input to this length.
        /// </summary>
        public BitArray bits = new BitArray(111);

        /// <summary>
        /// Starts as the default struct with zero rounds, so genes made by parsing or crossover
        /// carry no fitness over.
        /// </summary>
        public Fitness fitness;

        // 1
        #region Поиск пути

        public float MaxXdist { get => SingleValue(0, 3, 0f, 0.056f); set => SetSingleValue(value, 0, 3, 0f, 0.056f); }
        /// <summary>
        /// Three bits give raw 0-7, so this reads 0 to 0.392 in steps of 0.056; setting 1.6 gives
        /// 28.57, rounds to 29 and clamps to 7.
        /// </summary>
        public float MaxYdist { get => SingleValue(3, 3, 0f, 0.056f); set => SetSingleValue(value, 3, 3, 0f, 0.056f); }
        /// <summary>
        /// The minimum 0.025 means raw 0 reads 0.025, so this field never reads zero.
        /// </summary>
        public float OverY { get => SingleValue(6, 3, 0.025f, 0.025f); set { SetSingleValue(value, 6, 3, 0.025f, 0.025f); } }

        #endregion

        // 2
        #region Бой

        /// <summary>
        /// Как далеко от врага можно нажимать
        /// </summary>
        public float FightMaxYdist { get => SingleValue(9, 3, 0.025f, 0.025f); set => SetSingleValue(value, 9, 3, 0.025f, 0.025f); }
        /// <summary>
        /// Частота нажимания
        /// </summary>
        public int FightFP {
            // Four bits hold 0-15, and the offset of 5 makes the getter return 5-20; the setter
            // subtracts the same offset before storing.
            get => IntegerValue(14, 4) + 5;
            set => SetIntegerValue((ushort)(value - 5), 14, 4);
        }
        /// <summary>
        /// Диапазон времени между нажиманиями
        /// </summary>
        public int FightFPmul {
            // Two bits plus the offset 2 give 2 to 5.
            get => IntegerValue(18, 2) + 2;
            set => SetIntegerValue((ushort)(value - 2), 18, 2);
        }
        /// <summary>
        /// Начальный момент нажимания
        /// </summary>
        public int FightFPfirst {
            get => IntegerValue(20, 2) + 2;
            set => SetIntegerValue((ushort)(value - 2), 20, 2);
        }
        /// <summary>
        /// Оборонительное поведение
        /// </summary>
        public bool Defence { get { return bits[22]; } set { bits[22] = value; } }
        /// <summary>
        /// Дальность обнаружения врагов слева
        /// </summary>
        public float FightDist0 { get => SingleValue(23, 5, 0.025f, 0.025f); set { SetSingleValue(value, 23, 5, 0.025f, 0.025f); } }
        /// <summary>
        /// Дальность обнаружения врагов справа
        /// </summary>
        public float FightDist1 { get => SingleValue(28, 5, 0.025f, 0.025f); set { SetSingleValue(value, 28, 5, 0.025f, 0.025f); } }
        /// <summary>
        /// Дальность внешнего обнаружения врагов
        /// </summary>
        public float FightDist2 { get => SingleValue(33, 5, 0.025f, 0.025f); set { SetSingleValue(value, 33, 5, 0.025f, 0.025f); } }

        #endregion

        // 3
        #region Искусственный интеллект роя
        /// <summary>
        /// Расстояние до самого дальнего элемента роя
        /// </summary>
        public float SwarmMaxDist { get => SingleValue(38, 4, 1f, .5f); set { SetSingleValue(value, 38, 4, 1f, .5f); } }
        /// <summary>
        /// Количество элементов роя
        /// </summary>
        public int SwarmElemCount {
            // Reads 16 + raw * 16 for a 4-bit raw value, so 16 to 256; the setter divides (value -
            // 16) by 16 with integer division, so 40 stores 1 and reads back 32.
            get => IntegerValue(42, 4, 16, 16);
            set { SetIntegerValue((ushort)value, 42, 4, 16, 16); }
        }
        /// <summary>
        /// Максимальное количество циклов
        /// </summary>
        public int SwarmMaxCycles {
            // Five bits with minimum 16 and step 8 cover 16 to 264.
            get => IntegerValue(46, 5, 16, 8);
            set { SetIntegerValue((ushort)value, 46, 5, 16, 8); }
        }
        public int SwarmRedirection {
            // Three bits with minimum and step both 8 read 8 to 64.
            get => IntegerValue(51, 3, 8, 8);
            set { SetIntegerValue((ushort)value, 51, 3, 8, 8); }
        }

        #endregion

        // 4
        #region Движение
        public float MinSpeed { get => SingleValue(54, 2, 0.02f, 0.02f); set { SetSingleValue(value, 54, 2, 0.02f, 0.02f); } }
        /// <summary>
        /// Four bits from 0.04 in steps of 0.04 cover 0.04-0.64, while MinSpeed covers 0.02-0.08;
        /// the ranges overlap and each value is stored on its own.
        /// </summary>
        public float MaxSpeed { get => SingleValue(56, 4, 0.04f, 0.04f); set { SetSingleValue(value, 56, 4, 0.04f, 0.04f); } }
        #endregion



        #region Настройки платформера

        /// <summary>
        /// Two bits give raw 0-3, so this chance reads 0.2 to 0.8.
        /// </summary>
        public float ChanceToFallDown { get => SingleValue(60, 2, 0.2f, 0.2f); set { SetSingleValue(value, 60, 2, 0.2f, 0.2f); } }
        /// <summary>
        /// Capped at 0.86: setting 1 gives (1 - 0.5) / 0.12 = 4.17, which rounds to 4 and clamps to
        /// 3.
        /// </summary>
        public float PlatformChance0 { get => SingleValue(62, 2, 0.5f, 0.12f); set { SetSingleValue(value, 62, 2, 0.5f, 0.12f); } }
        public float PlatformChance1 { get => SingleValue(64, 2, 0.5f, 0.12f); set { SetSingleValue(value, 64, 2, 0.5f, 0.12f); } }
        public float PlatformDistance0 { get => SingleValue(66, 3, 0.025f, 0.025f); set { SetSingleValue(value, 66, 3, 0.025f, 0.025f); } }
        public float PlatformDistance1 { get => SingleValue(69, 3, 0.025f, 0.025f); set { SetSingleValue(value, 69, 3, 0.025f, 0.025f); } }
        public float PlatformDistance2 { get => SingleValue(72, 3, 0.025f, 0.025f); set { SetSingleValue(value, 72, 3, 0.025f, 0.025f); } }

        /// <summary>
        /// Side-jump fields sit after the ducking fields at bits 93-110, not next to the other
        /// platform settings.
        /// </summary>
        public float SideJumpChance0 { get => SingleValue(93, 3, 0.2f, 0.12f); set { SetSingleValue(value, 93, 3, 0.2f, 0.12f); } }
        public float SideJumpChance1 { get => SingleValue(96, 3, 0.2f, 0.12f); set { SetSingleValue(value, 96, 3, 0.2f, 0.12f); } }
        /// <summary>
        /// Reads 0.1 to 0.45 in steps of 0.05.
        /// </summary>
        public float SideJumpDist0 { get => SingleValue(99, 3, 0.1f, 0.05f); set { SetSingleValue(value, 99, 3, 0.1f, 0.05f); } }
        public float SideJumpDist1 { get => SingleValue(102, 3, 0.1f, 0.05f); set { SetSingleValue(value, 102, 3, 0.1f, 0.05f); } }
        public float SideJumpDist2 { get => SingleValue(105, 3, 0.1f, 0.05f); set { SetSingleValue(value, 105, 3, 0.1f, 0.05f); } }
        public float SideJumpDist3 { get => SingleValue(108, 3, 0.1f, 0.05f); set { SetSingleValue(value, 108, 3, 0.1f, 0.05f); } }

        #endregion

        #region Настройки подкатов

        /// <summary>
        /// Three bits in steps of 0.25 give 0 to 1.75; DuckChance2 alone starts at 0.25 instead.
        /// </summary>
        public float DuckChance0 { get => SingleValue(75, 3, 0.0f, 0.25f); set { SetSingleValue(value, 75, 3, 0.0f, 0.25f); } }
        public float DuckChance1 { get => SingleValue(78, 3, 0.0f, 0.25f); set { SetSingleValue(value, 78, 3, 0.0f, 0.25f); } }
        public float DuckChance2 { get => SingleValue(81, 3, 0.25f, 0.25f); set { SetSingleValue(value, 81, 3, 0.25f, 0.25f); } }
        public float DuckChance3 { get => SingleValue(84, 3, 0.0f, 0.25f); set { SetSingleValue(value, 84, 3, 0.0f, 0.25f); } }
        /// <summary>
        /// Two-bit counters: DuckFP reads 2-5, DuckNo and DuckPartial read 1-4.
        /// </summary>
        public int DuckFP { get => IntegerValue(87, 2, 2, 1); set { SetIntegerValue((ushort)value, 87, 2, 2, 1); } }
        public int DuckNo { get => IntegerValue(89, 2, 1, 1); set { SetIntegerValue((ushort)value, 89, 2, 1, 1); } }
        public int DuckPartial { get => IntegerValue(91, 2, 1, 1); set { SetIntegerValue((ushort)value, 91, 2, 1, 1); } }
        #endregion

        /// <summary>
        /// Scales the raw field to a float; with minimum 0.025 and step 0.025, raw 3 reads 0.1.
        /// </summary>
        private float SingleValue(ushort pos, ushort length, float minimum, float step) { return minimum + IntegerValue(pos, length) * step; }
        /// <summary>
        /// The int sum is cast back to ushort; with the minimums and steps used here the largest
        /// result is 264.
        /// </summary>
        private ushort IntegerValue(ushort pos, ushort length, ushort minimum, ushort step) { return (ushort)(minimum + IntegerValue(pos, length) * step); }
        /// <summary>
        /// Copies length bits from pos into the low end of a 16-bit array and reads them through
        /// Tmp as a ushort, so bit pos is the least significant bit on a little-endian machine;
        /// length must not exceed 16.
        /// </summary>
        private ushort IntegerValue(ushort pos, ushort length) {
            var arr = new BitArray(ZeroUint16);
            for (int i = 0; i < length; i++) { arr.Set(i, bits.Get(i + pos)); }
            arr.CopyTo(Tmp,0);
            return BitConverter.ToUInt16(Tmp, 0);
        }
        /// <summary>
        /// Subtracts the minimum, divides by the step and rounds to the nearest raw step:
        /// FightDist1 given 0.47687 yields 18.07, stored as 18 and read back as 0.475.
        /// </summary>
        private void SetSingleValue(float value, ushort pos, ushort length, float minimum, float step) { SetIntegerValue((ushort)Math.Round((value - minimum) / step), pos, length); }
        /// <summary>
        /// Integer division drops any remainder, so a value between steps falls to the lower step.
        /// </summary>
        private void SetIntegerValue(ushort value, ushort pos, ushort length, ushort minimum, ushort step) { SetIntegerValue((ushort)((value - minimum) / step), pos, length); }
        /// <summary>
        /// Writes the low length bits of the clamped value to pos..pos+length-1 and leaves all
        /// other bits untouched.
        /// </summary>
        private void SetIntegerValue(ushort value, ushort pos, ushort length) {
            value = (ushort)Math.Min(value, (1 << length) - 1); // the field's largest step, not its low bits
            BitArray valueBits = new BitArray(BitConverter.GetBytes(value));
            for (int i = 0; i < length; i++) { bits.Set(i + pos, valueBits.Get(i)); }
        }

        public static BitGene FromBase64String(string line) {
            byte[] bytes = Convert.FromBase64String(line);
            var result = new BitGene();
            // Bytes expand lowest bit first; setting Length cuts extra bits from the last byte, or
            // pads short input with false bits.
            result.bits = new BitArray(bytes) { Length = result.bits.Length };
            return result;
        }

        public void Write(TextWriter tw) {
            // 111 bits round up to 14 bytes; FromBase64String trims the padding bits off again on
            // reading.
            byte[] bytes = new byte[(int)Math.Ceiling(bits.Length / 8f)];
            bits.CopyTo(bytes, 0);
            tw.WriteLine(Convert.ToBase64String(bytes));
        }

        public override string ToString() {
            var sb = new StringBuilder(bits.Length * 2 + 10);
            sb.Append("G{");
            int i = 0;
            foreach (var item in bits) {
                if (i % 4 == 0) sb.Append(" ");
                // A boxed bool hashes to 1 for true and 0 for false, so this prints the bits as
                // digits in groups of four, lowest index first.
                sb.Append(item.GetHashCode()); i++;
            }
            sb.Append(" }");
            return sb.ToString();
        }
    }
}
