using System.ComponentModel;
using BrariTro.Util;

namespace BrariTro.Episode1.Levels
{
    /// <summary>
    /// Interfejs reprezentuj¹cy obiekty, które maj¹ macierze transformacji
    /// </summary>
    public interface ITransformable
    {
        string ModelPath { get; set; }
        /// <summary>
        /// ExpandableObjectConverter lets a property grid expand Transforms into its own editable
        /// fields.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        MatrixTransforms Transforms { get; set; }
    }
}
