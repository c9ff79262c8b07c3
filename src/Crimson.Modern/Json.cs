using System;
using System.IO;
using System.Runtime.Serialization.Json;

namespace Crimson.Core
{
    /// <summary>[DataContract] objects to and from JSON files.</summary>
    public static class Json
    {
        /// <summary>The object in the file; null when it's missing, or when it can't be read (then err says why).</summary>
        public static T Load<T>(string path, out string err) where T : class
        {
            err = null;
            if (!File.Exists(path)) return null;
            try
            {
                using (var f = File.OpenRead(path)) return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(f);
            }
            catch (Exception e) { err = e.Message; return null; }
        }

        public static void Save<T>(string path, T value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var f = File.Create(path)) new DataContractJsonSerializer(typeof(T)).WriteObject(f, value);
        }
    }
}
