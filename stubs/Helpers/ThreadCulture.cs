// Stand-in for the Em2s platform's scoped culture switch: sets the current thread's culture and UI culture
// until disposed, then puts the previous ones back.
using System.Globalization;

namespace FendaVia.Em2s
{
    public sealed partial class ThreadCulture : IDisposable
    {
        private readonly CultureInfo previousCulture;
        private readonly CultureInfo previousUICulture;
        private bool disposed;

        public ThreadCulture(string culture, string uiCulture)
            : this(CultureInfo.GetCultureInfo(culture), CultureInfo.GetCultureInfo(uiCulture))
        {
        }

        public ThreadCulture(CultureInfo culture, CultureInfo uiCulture)
        {
            previousCulture = CultureInfo.CurrentCulture;
            previousUICulture = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentCulture = culture ?? previousCulture;
            CultureInfo.CurrentUICulture = uiCulture ?? previousUICulture;
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            CultureInfo.CurrentCulture = previousCulture;
            CultureInfo.CurrentUICulture = previousUICulture;
        }
    }
}
