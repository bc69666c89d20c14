/*
 * Checks that CLocalization keeps the UI culture of the thread that first asks for it, and gives
 * that culture to every later caller whatever that caller's own culture is.
 */
using System.Globalization;
using System.Threading;
using Ixtelin.Daltevia.Common;
using Xunit;

namespace Ixtelin.Daltevia.Settings.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void Localization_CultureOfCreatingThreadOnEveryThread()
        {
            CultureInfo original = Thread.CurrentThread.CurrentUICulture;
            // Set before the first getInstance call so that the new instance captures fr-FR; had
            // an earlier call in the process already created it, the instance would keep that
            // earlier culture.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
            try
            {
                CLocalization.getInstance();
                CultureInfo seen = null;
                Thread other = new Thread(() => seen = CLocalization.getInstance().getCulture());
                // Giving the second thread de-DE makes the assertion fail if the culture were read
                // from the calling thread.
                other.CurrentUICulture = new CultureInfo("de-DE");
                other.Start();
                other.Join();

                Assert.Equal("fr-FR", seen.Name);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = original;
            }
        }
    }
}
