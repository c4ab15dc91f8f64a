using UnityEngine;
using FENLEVIA.Util;

namespace FENLEVIA
{
    /// <summary>
    /// A data table, read once from the TextAsset Resources/Sdb/&lt;type name&gt; and shared after.
    /// </summary>
    public static class SdbInstance<T>
    {
        private static T instance;
        private static bool isLoaded;

        public static T Get()
        {
            if (!isLoaded)
            {
                instance = FastJson.Deserialize<T>(Resources.Load<TextAsset>("Sdb/" + typeof(T).Name).text);
                isLoaded = true;
            }
            return instance;
        }
    }
}
