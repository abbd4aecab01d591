/*
 * Keeps one instance per requested type in a static dictionary and creates it with the
 * parameterless constructor on the first request.
 */
using System;
using System.Collections.Generic;

namespace JalriZa
{
    /// <summary>
    /// One shared instance per type, made on first request.
    /// </summary>
    public static class IocContainer
    {
        private static readonly Dictionary<Type, object> singletons = new Dictionary<Type, object>();

        public static T GetSingleton<T>() where T : new()
        {
            // The lock makes check-and-create atomic, so concurrent first calls for the same T
            // still share one instance.
            lock (singletons)
            {
                object instance;
                if (!singletons.TryGetValue(typeof(T), out instance))
                {
                    instance = new T();
                    singletons[typeof(T)] = instance;
                }
                return (T)instance;
            }
        }
    }
}
