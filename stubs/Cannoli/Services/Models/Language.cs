// Stand-in for Cannoli's language model (the Cannoli UI framework, which no registry serves).
using System.Globalization;

namespace Cannoli.Services.Models
{
    /// <summary>
    /// A UI language by culture code, e.g. "en" or "de".
    /// </summary>
    public class Language
    {
        public Language(string i_Code)
        {
            Code = i_Code;
            CultureInfo = CultureInfo.GetCultureInfo(i_Code);
        }

        public string Code { get; }

        public CultureInfo CultureInfo { get; }
    }
}
