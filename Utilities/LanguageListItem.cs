/*
 * Pairs a language name with its code; list controls display the name through ToString.
 */
namespace Utilities
{
    public class LanguageListItem
    {
        public string Language = "";
        public string Language_Code = "";

        public override string ToString()
        {
            return Language;
        }
    }
}
