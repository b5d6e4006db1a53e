/*
 * Unit of work that is run by calling Perform.
 */
namespace BrariTro.Episode1.Components
{
    public interface IWorkItem
    {
        void Perform();
    }
}
