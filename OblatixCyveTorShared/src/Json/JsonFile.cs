using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.Json
{
    /// <summary>
    /// Reads and writes a data file as a whole with <see cref="JsonSettings.Default"/>.
    /// </summary>
    public static class JsonFile
    {
        /// <summary>
        /// A missing file gives null.
        /// </summary>
        public static T? Read<T>(string path)
        {
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path), JsonSettings.Default)
                : default;
        }

        public static void Write<T>(string path, T value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, JsonConvert.SerializeObject(value, JsonSettings.Default));
        }
    }
}
