using System.Collections.Generic;

namespace Nes3D.Utils
{
    /// <summary>
    /// Reuses instances: Get hands back a returned one, or a new one when none is left.
    /// </summary>
    public static class Pool<T> where T : new()
    {
        private static readonly Stack<T> items = new Stack<T>();

        public static T Get()
        {
            lock (items)
                return items.Count > 0 ? items.Pop() : new T();
        }

        public static void Return(T item)
        {
            lock (items)
                items.Push(item);
        }
    }
}
