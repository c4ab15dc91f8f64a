using System;

namespace FENLEVIA
{
    /// <summary>
    /// A saved value kept in a class, so a copied reference still changes the cached record.
    /// </summary>
    [Serializable]
    public class SaveType<T>
    {
        public T val;

        public SaveType()
        {

        }

        public SaveType(T val)
        {
            this.val = val;
        }
    }

    public interface ISaveData
    {
        /// <summary>
        /// Fills every field still null after loading from me, the default instance.
        /// </summary>
        void DefaultCheck(ISaveData me);
    }

    public static class SaveHelper
    {
        public static void CheckNullData<T>(ref T field, T fallback) where T : class
        {
            if (field == null)
            {
                field = fallback;
            }
        }
    }
}
