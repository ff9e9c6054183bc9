/*
 * Holds a language name and code; ToString yields the name.
 */
namespace EZSetup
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
