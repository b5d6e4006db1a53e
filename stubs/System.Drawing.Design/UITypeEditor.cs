// Stand-in for System.Drawing.Design.UITypeEditor, the Windows design-time base class that .NET on Linux lacks.
// The level configuration names it in [Editor] attributes only; here it has no behaviour.
namespace System.Drawing.Design
{
    public class UITypeEditor
    {
    }
}
