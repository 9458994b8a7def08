using UnityEngine;


namespace BellaRo
{
    /// <summary>
    /// Base for objects the engine registers and updates each tick.
    /// </summary>
    public abstract class Agent : MonoBehaviour
    {
        /// <summary>
        /// Set by the engine on registration.
        /// </summary>
        internal int Id;
        internal bool Registered = false;

        public virtual void OnUpdate(float deltaTime)
        {
        }

        /// <summary>
        /// Called when agent has been registered into BellaRoEngine.
        /// </summary>
        public virtual void OnRegister()
        {
            
        }

        /// <summary>
        /// Called when agent has been unregistered from BellaRoEngine.
        /// </summary>
        public virtual void OnUnregister()
        {
        }


    }
}
