/*
 * Lazily creates one instance per closed T on first access to Instance; Lazy's default mode makes
 * that creation thread-safe.
 */
using System;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper
{
    public abstract class SingletonBase<T> where T : class
    {
        private static readonly Lazy<T> sInstance = new Lazy<T>(() => CreateInstanceOfT());
      
        public static T Instance
        {
            get
            {
                return sInstance.Value;
            }
        }

        private static T CreateInstanceOfT()
        {
            // With nonPublic set to true, T may hide its constructor behind a private or protected
            // one.
            return Activator.CreateInstance(typeof(T), nonPublic: true) as T;
        }

        protected SingletonBase() { }
    }
}
