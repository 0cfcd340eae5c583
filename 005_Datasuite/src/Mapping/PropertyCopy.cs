using System.Linq;

namespace Datasuite.Mapping
{
    internal static class PropertyCopy
    {
        /// <summary>
        /// Copies every public read-write property that type T declares or inherits. Properties that
        /// a derived type hides with "new" are copied in their T form.
        /// </summary>
        public static TTarget Copy<T, TTarget>(T source, TTarget target) where TTarget : T
        {
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                property.SetValue(target, property.GetValue(source));
            }
            return target;
        }
    }
}
