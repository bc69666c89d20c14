using System;

namespace Ixtelin.Daltevia.Common
{
    /// <summary>
    /// One shared instance per type, created on first use. Lazy makes the creation safe when
    /// several threads ask for it at once.
    /// </summary>
    public static class Singleton<T> where T : new()
    {
        private static readonly Lazy<T> instance = new Lazy<T>(() => new T(), true);

        public static T Instance
        {
            get { return instance.Value; }
        }
    }
}
