using System.IO;
using System.Xml.Serialization;

namespace BrariTro.Util
{
    public static class ObjectCopier
    {
        /// <summary>
        /// Deep copy of a configuration through the XML serializer (the one the level files are written with).
        /// </summary>
        public static T Clone<T>(T source)
        {
            XmlSerializer serializer = new XmlSerializer(source.GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.Serialize(stream, source);
                stream.Position = 0;
                return (T)serializer.Deserialize(stream);
            }
        }
    }
}
