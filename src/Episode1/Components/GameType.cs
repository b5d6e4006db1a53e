/*
 * Enumerations for match settings: the game type (time, frags or lives) and, going by their names,
 * the factor, kills or lives, used to rank positions.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using ExternalClasses;

namespace BrariTro.Episode1.Components
{
    public enum GameType
    {
        Time,
        Frags,
        Lives
    }
    
    public enum PositionFactors
    {
        Kills,
        Lives
    }
}
