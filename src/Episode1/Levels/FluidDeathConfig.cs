/*
 * Settings for a level's fluid: the model path, edited with a content path picker; the textures to
 * cycle; the switch period, which FluidDeath counts in milliseconds; and the world position, whose
 * Y also serves as the level's fluid top.
 */
using System.Collections.Generic;
using BrariTro.Episode1.Configuration;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using System.Drawing.Design;
using System.ComponentModel;

namespace BrariTro.Episode1.Levels
{
    public class FluidDeathConfig
    {
        private string waterPath;
        [Category("Path")]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Editor(typeof(ContentPathEditor), typeof(UITypeEditor))]        
        public string WaterPath
        {
            get { return waterPath; }
            set { this.waterPath = value; }
        }

        public List<TextureItem> TexturePaths { get; set; }

        public double Period { get; set; }

        public Vector3 Position
        {
            get;
            set;
        }

        public override string ToString()
        {
            return string.Format("{0} [{1};{2};{3}] {4}",WaterPath,Position.X,Position.Y,Position.Z,Period);
        }
    }
}
