using System.Drawing.Design;

namespace BrariTro.Episode1.Levels
{
    /// <summary>
    /// The level editor's property-grid editor for content paths.
    /// </summary>
    public class ContentPathEditor : UITypeEditor
    {
    }
}
