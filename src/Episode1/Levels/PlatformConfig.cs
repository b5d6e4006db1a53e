/*
 * Holds the data for one platform, namely width, height and a display name, on top of the
 * transforms and model path from its base config. ToString gives a one-line summary, and Clone
 * delegates to ObjectCopier.
 */
using System;
using Microsoft.Xna.Framework;
using BrariTro.Util;
using System.ComponentModel;
namespace BrariTro.Episode1.Levels
{
    [Serializable]
    public class PlatformConfig : AVisibleComponentConfig
    {

        private float width;

        [Category("Size")]
        public float Width
        {
            get { return width; }
            set { width = value; }
        }

        private float height;

        [Category("Size")]
        public float Height
        {
            get { return height; }
            set { height = value; }
        }

        private string name;

        [Category("Design")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public PlatformConfig()
        {
        }

        public PlatformConfig(MatrixTransforms transforms)
        {
            this.Transforms = transforms;
        }

        public override string ToString()
        {
            // The name comes first, then the translation, the size and the model path; name A at
            // (2,3) with width 4, height 1 and model m gives "A [2;3] w=4 h=1 m".
            return string.Format("{5} [{0};{1}] w={2} h={3} {4}", Transforms.Translation.X, Transforms.Translation.Y, Width, Height, this.ModelPath, this.Name);
        }

        public override object Clone()
        {
            return ObjectCopier.Clone(this);
        }

    }
}
