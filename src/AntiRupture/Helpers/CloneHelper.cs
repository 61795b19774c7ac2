using Newtonsoft.Json;

namespace AntiRupture
{
    public static class CloneHelper
    {
        /// <summary>
        /// Makes a deep copy of the object by serializing it to JSON and back.
        /// </summary>
        /// <param name="source">Object to be copied.</param>
        /// <returns>The copy, or the default value when the source is null.</returns>
        public static T CloneWithJSON<T>(T source)
        {
            if (source == null)
            {
                return default(T);
            }

            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }
    }
}
