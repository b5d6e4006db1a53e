/*
 * Deserializes the preset list from an XML file opened through TitleContainer. It then loads each
 * preset's optional preview and all of its textures through the given ContentManager. The returned
 * list is ready for lookup by model name, and its textures can be drawn straight away.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BrariTro.TextureMenu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.Episode1.Configuration
{
    /// <summary>
    /// The presets of Configuration/ModelCollector.xml with their textures loaded.
    /// </summary>
    [XmlRoot("ModelCollector")]
    public class ModelCollector : List<ModelPreset>
    {
        /// <summary>
        /// The preset of that model name; throws when there is none.
        /// </summary>
        public ModelPreset this[string modelName]
        {
            get { return this.First(mp => mp.ModelName == modelName); }
        }

        public static ModelCollector Load(ContentManager content, MenuManager menuManager, string path)
        {
            ModelCollector collector;
            using (var stream = TitleContainer.OpenStream(path))
            {
                // XmlSerializer fills the list from the root element, which must be named
                // ModelCollector.
                collector = (ModelCollector)new XmlSerializer(typeof(ModelCollector)).Deserialize(stream);
            }
            foreach (ModelPreset preset in collector)
            {
                // A preset without a Preview attribute keeps a null Preview, and drawing code has
                // to allow for that.
                if (preset.PreviewPath != null)
                {
                    preset.Preview = content.Load<Texture2D>(preset.PreviewPath);
                }
                foreach (TextureItem item in preset.Textures)
                {
                    // Every texture path must name an existing content asset, otherwise the load
                    // throws and no collector is returned.
                    item.Texture = content.Load<Texture2D>(item.Path);
                }
            }
            return collector;
        }
    }
}
