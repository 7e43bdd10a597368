/*
 * Exposes a MonoBehaviour type's instance through a static Instance set in Awake; a second
 * instance logs an error and then replaces the first.
 */
using UnityEngine;

namespace IxbeLor.Core.Common
{
    public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        public static T Instance { get; private set; }

        protected virtual void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError("Singleton '" + typeof(T).Name + "' multiple instances!");
            }

            Instance = this as T;
        }
    }
}
