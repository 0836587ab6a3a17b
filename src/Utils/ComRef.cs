using System;
using System.Runtime.InteropServices;

namespace MelroLor.Utils
{
    /// <summary>
    /// Owns one reference to an Outlook object and releases it on Dispose, so COM objects are not
    /// left for the finalizer. A wrapper of null is IsNull.
    /// </summary>
    public sealed class ComRef<T> : IDisposable where T : class
    {
        private T obj;

        public ComRef(T obj)
        {
            this.obj = obj;
        }

        public bool IsNull => obj == null;

        public T Get()
        {
            return obj;
        }

        public void Dispose()
        {
            if (obj != null && Marshal.IsComObject(obj))
            {
                Marshal.ReleaseComObject(obj);
            }
            obj = null;
        }
    }

    public static class ComCleanser
    {
        public static ComRef<T> AutoCleanup<T>(T obj) where T : class
        {
            return new ComRef<T>(obj);
        }
    }
}
