// Stand-in for the maker's shared library SyteVia.Common.Serialization: XML files through
// the framework's XmlSerializer.
using System.IO;
using System.Xml.Serialization;

namespace SyteVia.Common.Serialization
{
    public static class SerializationBase
    {
        public static T Load<T>(string path)
        {
            using (FileStream stream = File.OpenRead(path))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        public static void Save<T>(T value, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream stream = File.Create(path))
                new XmlSerializer(typeof(T)).Serialize(stream, value);
        }
    }
}
