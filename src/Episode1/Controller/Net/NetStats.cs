/*
 * Links a networked player to its character, its byte ID and the last sequence number recorded for
 * it.
 */
namespace BrariTro.Episode1.Controller.Net
{
    public class NetStats
    {
        public BrariTro.Episode1.Components.PlayableCharacter Character { get; set; }
        public NetPlayer Player { get; set; }
        public int LastSequence { get; set; }
        public byte ID { get; set; }
    }
}
