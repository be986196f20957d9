using System;
using System.IO;

namespace Welneza.Common.Utility.Helpers
{
    /// <summary>
    /// An application's folder under the common application data folder, made when first asked.
    /// </summary>
    public class CommonApplicationDataFolderHandler
    {
        private readonly string _path;

        public CommonApplicationDataFolderHandler(string companyName, string applicationName)
        {
            _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), companyName, applicationName);
        }

        public override string ToString()
        {
            Directory.CreateDirectory(_path);
            return _path;
        }
    }
}
