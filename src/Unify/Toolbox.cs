using UnityEngine;

namespace Unify
{
    /// <summary>
    /// Holds global components on its own object, such as DeviceManager.
    /// </summary>
    public class Toolbox : Singleton<Toolbox>
    {
        /// <summary>
        /// Returns the T on the toolbox, adding one the first time it is asked for.
        /// </summary>
        public T ResolveComponent<T>() where T : Component
        {
            T component = GetComponent<T>();

            if (component == null)
            {
                component = gameObject.AddComponent<T>();
            }

            return component;
        }
    }
}
