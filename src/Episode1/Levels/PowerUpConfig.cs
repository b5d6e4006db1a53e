/*
 * Serializable settings for a power-up: the random wait window before it shows, its show time and
 * the cap on power-ups visible at once, added to the model path and transforms of the base config.
 * Default places one at a given position with a 0.3 scale, and Clone copies through ObjectCopier.
 */
using System;
using Microsoft.Xna.Framework;
using BrariTro.Util;

namespace BrariTro.Episode1.Levels
{
    [Serializable]
    public class PowerUpConfig :AVisibleComponentConfig
    {
        public double MinTimeBeforeShow { get; set; }
        public double MaxTimeBeforeShow { get; set; }
        public double ShowTime { get; set; }
        public int MaxPowerUpsOnScreen { get; set; }

        public static PowerUpConfig Default(Vector3 position)
        {
            return Default(position, "powerUps\\powerUp");
        }

        public static PowerUpConfig Default(Vector3 position, string modelPath)
        {
            // With these defaults, a power-up waits a random 5 to 15 seconds, stays for 10
            // seconds, and at most two show at once.
            return new PowerUpConfig()
            {
                ModelPath = modelPath,
                MaxPowerUpsOnScreen = 2,
                MinTimeBeforeShow = 5,
                MaxTimeBeforeShow = 15,
                ShowTime = 10,
                Transforms = new MatrixTransforms()
                {
                    Scale = new Vector3(0.3f, 0.3f, 0.3f),
                    Translation = position,
                    Rotation = Vector3.Zero
                }
            };
        }

        public override object Clone()
        {
            return ObjectCopier.Clone(this);
        }
    }
}
