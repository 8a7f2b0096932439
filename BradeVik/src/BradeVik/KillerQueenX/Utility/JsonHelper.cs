using Newtonsoft.Json;

namespace BradeVik.KillerQueenX.Utility
{
    /// <summary>
    /// Reads a JSON array kept in an object's "Items" field, e.g. {"Items": [...]}.
    /// </summary>
    public static class JsonHelper
    {
        private class Wrapper<T>
        {
            public T[] Items;
        }

        public static T[] FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<Wrapper<T>>(json).Items;
        }
    }
}
