/*
 * Describes a level as XML-serializable data: content paths for music, background and waypoints,
 * along with lists of platform, background-item and power-up configs, respawn points, fluid
 * settings, HUD colours and camera setup. LoadLevel deserializes a file with XmlSerializer and
 * hands the result to ConstructLevel, which builds a Level from it, and SaveLevel writes the
 * current values back. The Category, Editor and TypeConverter attributes shape how the properties
 * appear in a property-grid editor.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using BrariTro.Util;
using BrariTro.Episode1.Components;
using System.ComponentModel;
using System.Drawing.Design;
using Microsoft.Xna.Framework.Content;




namespace BrariTro.Episode1.Levels
{
    /// <summary>
    /// XmlInclude registers these config types with the serializer, so instances of them found
    /// where a base type is declared can be written and read back.
    /// </summary>
    [XmlInclude(typeof(PowerUpConfig))]
    [XmlInclude(typeof(FluidDeathConfig))]
    [XmlInclude(typeof(BackgroundItemConfig))]
    [XmlInclude(typeof(PlatformConfig))]
    public class LevelConfig
    {
        #region Fields
        private string music;

        /// <summary>
        /// XmlAttribute stores the path as an attribute of the root element instead of as a child
        /// element.
        /// </summary>
        [Category("Path")]
        [XmlAttribute]
        [Editor(typeof(ContentPathEditor), typeof(UITypeEditor))]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public string MusicPath
        {
            get { return music; }
            set { music = value; }
        }


        private string background;

        [XmlAttribute]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Category("Path")]
        [Editor(typeof(ContentPathEditor), typeof(UITypeEditor))]
        public string BackgroundPath
        {
            get { return background; }
            set { background = value; }
        }
        private List<PlatformConfig> platforms;

        public List<PlatformConfig> Platforms
        {
            get { return platforms; }
            set { platforms = value; }
        }
        private List<BackgroundItemConfig> backgrounditems;

        public List<BackgroundItemConfig> BackgroundItems
        {
            get { return backgrounditems; }
            set { backgrounditems = value; }
        }
        private List<PowerUpConfig> powerups;

        public List<PowerUpConfig> PowerUpConfigs
        {
            get { return powerups; }
            set { powerups = value; }
        }

        private List<Vector2> respawns;
        /// <summary>
        /// Each respawn point is written as its own Point element inside the Respawns array.
        /// </summary>
        [XmlArrayItem("Point")]
        public List<Vector2> Respawns
        {
            get { return respawns; }
            set { respawns = value; }
        }

       

        private FluidDeathConfig fluid;
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public FluidDeathConfig Fluid
        {
            get { return fluid; }
            set { fluid = value; }
        }


        private List<Color> hudColors;

        public List<Color> HudTextColors
        {
            get { return hudColors; }
            set { hudColors = value; }
        }


        private CameraAndPerspective viewConfig;
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public CameraAndPerspective ViewConfig
        {
            get { return viewConfig; }
            set { viewConfig = value; }
        }

        private string waypoints;
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Category("Path")]
        [Editor(typeof(ContentPathEditor), typeof(UITypeEditor))]
        public string WaypointsPath
        {
            get { return waypoints; }
            set { waypoints = value; }
        }
        #endregion

        /// <summary>
        /// Only the HUD colour list is created here; the other references keep their defaults
        /// unless the XML fills them.
        /// </summary>
        public LevelConfig()
        {
            HudTextColors = new List<Color>();
        }

        public Level ConstructLevel(GameBrariTro game, bool physics)
        {
            return new Level(game,this, physics);
        }

        public static Level LoadLevel(string path, GameBrariTro game)
        {
           // Defaults to building the level with physics enabled.
           return LoadLevel(path,game,true);
        }

        public static Level LoadLevel(string path,GameBrariTro game, bool physics)
        {
            using (Stream stream = File.OpenRead(path))
            using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(LevelConfig));
                LevelConfig levelConfig = serializer.Deserialize(reader) as LevelConfig;
                return levelConfig.ConstructLevel(game,physics);
            }
        }


        public void SaveLevel(string path)
        {
            // FileMode.Create replaces any existing file at path.
            using (FileStream stream = new FileStream(path,FileMode.Create,FileAccess.Write))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(LevelConfig));
                serializer.Serialize(stream, this);

            }
            
        }
    }
}
