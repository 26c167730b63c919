/*
 * Lazy singleton holder: the first read of Instance builds one T through Activator with nonPublic
 * set, so T may keep its constructor private, and later reads return that same object.
 */
using System;

namespace MiviVan {
    public abstract class SingletonBase<T> where T : class {

        private static T CreateInstanceOfT() {
            return Activator.CreateInstance( typeof( T ), true ) as T; // true - для использования приватного конструктора
        }

        protected SingletonBase() { }

        private static readonly Lazy<T> SInstance = new Lazy<T>( CreateInstanceOfT );

        public static T Instance {
            get { return SInstance.Value; }
        }
    } // class SingletonBase<T>
} // namespace MiviVan
