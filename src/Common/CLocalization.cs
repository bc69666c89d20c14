using System.Globalization;
using System.Threading;

namespace Ixtelin.Daltevia.Common
{
    /// <summary>
    /// The culture the dialogs use. It is the UI culture of the thread that first created the
    /// instance, so dialogs on other threads (the loading dialog has its own) show the same
    /// language.
    /// </summary>
    public class CLocalization
    {
        private static readonly object instanceLock = new object();
        private static CLocalization instance;

        private readonly CultureInfo culture;

        private CLocalization()
        {
            culture = Thread.CurrentThread.CurrentUICulture;
        }

        public static CLocalization getInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                    instance = new CLocalization();
                return instance;
            }
        }

        public CultureInfo getCulture()
        {
            return culture;
        }
    }
}
