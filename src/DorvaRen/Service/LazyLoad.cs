/*
 * Builds a value once on first read and caches it, with a lock so that concurrent first readers
 * run the factory only once. Readers take the cached box without locking; only when it is absent
 * do they lock and check again. A factory result of null is still cached, so Value keeps returning
 * null until Reset runs the factory again under the same lock.
 */
using System;
using System.Security.Permissions;

namespace DorvaRen
{
    [HostProtection(Synchronization = true, SharedState = true), ZoneIdentityPermission(SecurityAction.LinkDemand, Zone = System.Security.SecurityZone.MyComputer)]
    internal class LazyLoad<T>
    {
        /// <summary>
        /// Wrapping the value lets a null result count as already computed, which a bare null field
        /// could not express.
        /// </summary>
        [Serializable]
        private class Boxed
        {
            public readonly T Value;
            internal Boxed(T value)
            {
                this.Value = value;
            }
        }

        private object syncLock = new object();
        private Func<T> valueFactory;
        private LazyLoad<T>.Boxed box;

        internal LazyLoad(Func<T> valueFactory)
        {
            this.valueFactory = valueFactory ?? throw new ArgumentNullException("valueFactory");
        }

        internal T Value
        {
            get
            {
                LazyLoad<T>.Boxed current = this.box;
                if (current != null)
                    return current.Value;
                lock (this.syncLock)
                {
                    LazyLoad<T>.Boxed existing = this.box;
                    if (existing != null)
                        return existing.Value;
                    T created = this.valueFactory();
                    this.box = new LazyLoad<T>.Boxed(created);
                    return this.box.Value;
                }
            }
        }

        internal void Reset()
        {
            lock (this.syncLock)
            {
                this.box = null;
                T value = this.valueFactory();
                this.box = new LazyLoad<T>.Boxed(value);
            }
        }
    }
}
