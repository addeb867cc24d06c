/*
 * Provides a lazily loaded value holder: CacheAttr<T> calls its func on first access and keeps the
 * result, and the non-generic base lets callers clear holders of any type.
 */
using System;

namespace Core.Data
{
    /// <summary>
    /// CacheAttr Object
    /// </summary>
    public abstract class CacheAttr
    {
        public abstract void clear();
    }

    /// <summary>
    /// CacheAttr Template
    /// </summary>
    public class CacheAttr<T> : CacheAttr
    {
        public delegate T LoadFunc();
        private T data;

        public LoadFunc func;
        public BaseData object_;

        public T value()
        {
            // object_ must be set before value is called, and a non-cacheable owner forces a
            // reload each time.
            if (!this.object_.cacheable)
            {
                clear();
            }

            if (this.data == null)
            {
                this.data = this.func();
            }
            return this.data;
        }

        public override void clear()
        {
            this.data = default(T);
        }
    }
}
