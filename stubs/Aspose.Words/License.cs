// Stands for Aspose.Words: the licence (every licence is refused) and the load options.
using System;
using System.IO;

namespace Aspose.Words
{
    /// <summary>The licence check: no licence is ever accepted, so it stays in force.</summary>
    public class License
    {
        public void SetLicense(Stream stream)
        {
            throw new InvalidOperationException("Aspose.Words: the licence was refused.");
        }
    }

    public class LoadOptions
    {
        internal string Password;
        public LoadOptions() { }
        public LoadOptions(string password) => Password = password;
    }
}
