using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.Episode1.Configuration
{
    public enum ModelPresetType
    {
        Map,
        Character,
        Textures
    }

    /// <summary>
    /// A texture of a preset or of a level, named and found by its content path.
    /// </summary>
    public class TextureItem
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Path { get; set; }

        [XmlIgnore]
        public Texture2D Texture { get; set; }
    }

    /// <summary>
    /// A map, a character or a set of textures the menus and the game choose from.
    /// </summary>
    public class ModelPreset
    {
        public ModelPreset()
        {
            Textures = new List<TextureItem>();
        }

        [XmlAttribute]
        public string ModelName { get; set; }

        [XmlAttribute]
        public string Param { get; set; }

        [XmlAttribute]
        public ModelPresetType PresetType { get; set; }

        [XmlAttribute("Preview")]
        public string PreviewPath { get; set; }

        [XmlIgnore]
        public Texture2D Preview { get; set; }

        [XmlElement("Texture")]
        public List<TextureItem> Textures { get; set; }

        public TextureItem this[int index]
        {
            get { return Textures[index]; }
        }

        /// <summary>
        /// The texture of that name; throws when there is none.
        /// </summary>
        public TextureItem this[string name]
        {
            get { return Textures.First(t => t.Name == name); }
        }
    }
}
