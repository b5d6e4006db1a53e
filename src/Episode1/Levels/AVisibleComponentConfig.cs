/*
 * Base for serializable level item settings: a model content path, written as an XML attribute and
 * edited in a property grid with a path picker, plus the position transforms. Subclasses supply
 * Clone.
 */
using System;
using Microsoft.Xna.Framework;
using BrariTro.Util;
using System.Xml.Serialization;

namespace BrariTro.Episode1.Levels
{
    [Serializable]
    public abstract class AVisibleComponentConfig : ITransformable
    {
        [System.ComponentModel.Category("Path")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
        [System.ComponentModel.Editor(typeof(ContentPathEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [XmlAttribute]
        public string ModelPath { get; set; }        
        [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
        public MatrixTransforms Transforms { get; set; }
        public abstract object Clone();

        /// <summary>
        /// Formats as type name, translation and model path, e.g. "BackgroundItemConfig [1;0;2]
        /// Models\Rock"; Transforms must be set or this throws.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} [{1};{2};{3}] {4}",
                this.GetType().Name,
                Transforms.Translation.X,
                Transforms.Translation.Y,
                Transforms.Translation.Z,
                ModelPath);
        }
    }
}
