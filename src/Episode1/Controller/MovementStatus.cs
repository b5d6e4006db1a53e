/*
 * Movement states of a character, from still through slow, normal and fast to jumping and ducking.
 */
namespace BrariTro.Episode1.Controller
{
    public enum MovementStatus
    {
        Still,
        Slow,
        Normal,
        Fast,
        Jump,
        Duck
    }
}
