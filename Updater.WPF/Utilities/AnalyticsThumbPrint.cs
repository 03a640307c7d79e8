using System;
using System.Security.Cryptography;
using System.Text;

namespace Updater.WPF.Utilities
{
    /// <summary>
    /// A stable, anonymous id of this machine and user: a hash of their names.
    /// </summary>
    public static class AnalyticsThumbPrint
    {
        public static string Value()
        {
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "\\" + Environment.UserName))).Replace("-", "");
        }
    }
}
