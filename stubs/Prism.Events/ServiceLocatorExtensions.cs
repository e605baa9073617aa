// Stand-in for Prism's TryResolve extension on CommonServiceLocator's IServiceLocator (Prism.Core is not served here).
using System;

namespace CommonServiceLocator
{
    public static class ServiceLocatorExtensions
    {
        /// <summary>
        /// The registered instance of T, or null when T is not registered.
        /// </summary>
        public static T TryResolve<T>(this IServiceLocator locator) where T : class
        {
            try
            {
                return locator.GetInstance<T>();
            }
            catch (ActivationException)
            {
                return null;
            }
        }
    }
}
