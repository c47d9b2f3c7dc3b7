// Stand-in for the maker's client updater program: it takes the download manager's config
// file path, says what it was given and ends with 0 (nothing to update).
using System;

namespace SyteVia.ClientUpdater
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("SyteVia.ClientUpdater: no update to install for " + string.Join(" ", args));
            return 0;
        }
    }
}
