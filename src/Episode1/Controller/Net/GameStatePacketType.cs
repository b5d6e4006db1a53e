
/*
 * Byte tags for the kinds of game-state packets: respawn, two character-state kinds, power-up
 * reset and statistics.
 */
namespace BrariTro.Episode1.Controller.Net
{
    public enum GameStatePacketType : byte
    {
        NextCharacterRespawn = 0x01,
        CharacterStateL = 0x02,
        CharacterStateR = 0x03,
        PowerupReset = 0x04,
        CharacterStatistics = 0x05
    }
}
