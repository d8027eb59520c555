using System.Data.SqlServerCe;

namespace TorvoTor.PerfectIt.Styles
{
    public static class SqlCeUpgrade
    {
        /// <summary>
        /// Lets a style file of an older engine open with the current one. The stand-in engine has
        /// a single file format, so there is nothing to convert.
        /// </summary>
        public static void EnsureVersion40(SqlCeEngine engine, string filePath)
        {
        }
    }
}
