// Stand-in for the maker's CoreLib library (CoreLib.ObjectCloner), which can't be had here;
// written from its callers. Deep copies a [Serializable] object graph through BinaryFormatter.
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace CoreLib
{
    public static class ObjectCloner
    {
        /// <summary>
        /// Returns a deep copy of the object: it is serialized and read back, so the copy shares
        /// no reference with the original. Null gives null. Callable as obj.BinaryClone() too
        /// (FilterFunctionEditorVM imports CoreLib for that form).
        /// </summary>
        public static T BinaryClone<T>(this T obj)
        {
            if (obj == null)
                return default(T);

            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, obj);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
