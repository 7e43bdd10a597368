/*
 * Gives each type T one shared instance, created with new T() the first time Instance is read.
 */
using UnityEngine;

namespace IxbeLor.Core.Common
{
    public class LazySingleton<T> where T : class, new()
    {
        private static T instance;
        public static T Instance => instance ?? (instance = CreateInstance());

        private static T CreateInstance()
        {
            return new T();
        }
    }
}
