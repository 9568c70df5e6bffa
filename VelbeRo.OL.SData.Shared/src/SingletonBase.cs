/*
 * Gives each derived type T one lazily created shared instance. It is built on first Instance
 * access through Activator with nonpublic constructors allowed, so T may keep its parameterless
 * constructor private.
 */
using System;

// ReSharper disable CheckNamespace
namespace VelbeRo.OL.SData.Shared
// ReSharper restore CheckNamespace
{
    public abstract class SingletonBase<T> where T : class
    {
        #region Instance

        public static T Instance
        {
            get
            {
                return SInstance.Value;
            }
        }

        private static readonly Lazy<T> SInstance =
            new Lazy<T>(() => CreateInstanceOfT());

        private static T CreateInstanceOfT()
        {
            return Activator.CreateInstance(typeof(T), true) as T;
        }

        #endregion
    }
}
