/*
 * Loads UI strings for one locale from an XML resource embedded in the assembly and answers
 * lookups by key. Initialize normalises the two-letter language and country, maps them to a locale
 * name, and selects that locale's element from the resource, falling back to en-US.
 * GetTranslationFromKey then reads child elements of that node and returns the key itself when
 * nothing matches. Language and Country are static and shared by all instances, and IsRTL and
 * SetRTLMode read Language to mirror forms for Arabic and Hebrew.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace SolutionsFrameworkService.ELRITRA.Utils
{
    internal class Localization
    {
        #region Declaration 
        /// <summary>
        /// Holds the normalised code from the last Initialize; for example "ca" stays "ca" even
        /// though es-ES strings are loaded.
        /// </summary>
        public static string Language;
        public static string Country;
        public static bool Initialized = false;

        /// <summary>
        /// Shared instance; transNode belongs to each instance, so lookups through any other
        /// instance return keys until that instance is initialised.
        /// </summary>
        public static Localization Instance = new Localization();

        private XmlNode transNode;
        #endregion

        public void Initialize(string lang = "", string country = "")
        {
            // Null arguments throw here; the defaults are empty strings.
            Language = lang.ToLower();
            Country = country.ToLower();
            Regex TextStandard = new Regex(@"^[a-zA-Z]{2}$");
            // An invalid language, or a non-empty country that is not two letters, resets both to
            // en/us; an empty country is accepted.
            if (!TextStandard.IsMatch(Language) || (Country != string.Empty && !TextStandard.IsMatch(Country)))
            {
                Language = "en";
                Country = "us";
            }
            string locale = string.Empty;
            // Unlisted languages fall to en-US. Example: ("PT","BR") lowercases to pt/br and picks
            // pt-BR, while ("pt","") gives pt-PT; zh gives zh-CN unless the country is hk or tw.
            switch (Language)
            {
                case "ar":
                    locale = "ar-SA";
                    break;
                case "bg":
                    locale = "bg-BG";
                    break;
                case "es":
                // Catalan, Galician and Basque share the Spanish strings.
                case "ca":
                case "gl":
                case "eu":
                    locale = "es-ES";
                    break;
                case "pt":
                    locale = Country == "br" ? "pt-BR" : "pt-PT";
                    break;
                case "cs":
                    locale = "cs-CZ";
                    break;
                case "da":
                    locale = "da-DK";
                    break;
                case "et":
                    locale = "et-EE";
                    break;
                case "nl":
                    locale = "nl-NL";
                    break;
                case "fi":
                    locale = "fi-FI";
                    break;
                case "fr":
                    locale = "fr-FR";
                    break;
                case "de":
                    locale = "de-DE";
                    break;
                case "el":
                    locale = "el-GR";
                    break;
                case "he":
                    locale = "he-IL";
                    break;
                case "hr":
                    locale = "hr-HR";
                    break;
                case "hu":
                    locale = "hu-HU";
                    break;
                case "it":
                    locale = "it-IT";
                    break;
                case "ja":
                    locale = "ja-JP";
                    break;
                case "ko":
                    locale = "ko-KR";
                    break;
                case "lt":
                    locale = "lt-LT";
                    break;
                case "lv":
                    locale = "lv-LV";
                    break;
                case "nb":
                // All three Norwegian codes share nb-NO.
                case "no":
                case "nn":
                    locale = "nb-NO";
                    break;
                case "pl":
                    locale = "pl-PL";
                    break;
                case "ro":
                    locale = "ro-RO";
                    break;
                case "ru":
                    locale = "ru-RU";
                    break;
                case "sk":
                    locale = "sk-SK";
                    break;
                case "sl":
                    locale = "sl-SI";
                    break;
                case "sr":
                    locale = "sr-BA";
                    break;
                case "zh":
                    switch (Country)
                    {
                        case "hk":
                            locale = "zh-HK";
                            break;
                        case "tw":
                            locale = "zh-TW";
                            break;
                        default:
                            locale = "zh-CN";
                            break;
                    }
                    break;
                case "sv":
                    locale = "sv-SE";
                    break;
                case "th":
                    locale = "th-TH";
                    break;
                case "tr":
                    locale = "tr-TR";
                    break;
                case "uk":
                    locale = "uk-UA";
                    break;
                case "zz":
                    locale = "zz-ZZ";
                    break;
                default:
                    locale = "en-US";
                    break;
            }

            SetTranslationNode(locale);
        }

        public string GetTranslationFromKey(string key)
        {
            try
            {
                // The key is used as an XPath expression relative to the locale element; a key
                // with no match is returned unchanged, so missing strings show as their key.
                XmlNode childNode = transNode.SelectSingleNode(key);
                if (childNode == null)
                {
                    return key;
                }

                return childNode.InnerText;
            }
            catch (Exception)
            {
            }

            // Also reached after exceptions, such as an invalid XPath key or a null transNode
            // before Initialize or when neither locale nor en-US exists.
            return key;
        }

        private void SetTranslationNode(string locale)
        {
            // Reads and parses the whole resource on every call; only the chosen node is kept.
            using (Stream manifestResourceStream = this.GetType().Assembly.GetManifestResourceStream("SolutionsFrameworkService.ELRITRA.Resources.Strings.ELRITRA_Trans.xml"))
            {
                XmlDocument document = new XmlDocument();
                document.Load(manifestResourceStream);
                this.transNode = document.DocumentElement.SelectSingleNode(locale);
                if (this.transNode == null)
                {
                    this.transNode = document.DocumentElement.SelectSingleNode("en-US");
                }

                // Set even when transNode is still null, so Initialized alone does not mean
                // translations are available.
                Initialized = true;
            }
        }

        public bool IsRTL()
        {
            // Depends on the language code only; the country plays no part.
            return Localization.Language == "ar" || Localization.Language == "he";
        }

        public void SetRTLMode(Form targetWin)
        {
            if (IsRTL())
            {
                // Suspending layout applies both property changes in one relayout; for
                // left-to-right languages the form is left as it is, including any earlier
                // right-to-left setting.
                targetWin.SuspendLayout();
                targetWin.RightToLeft = RightToLeft.Yes;
                targetWin.RightToLeftLayout = true;
                targetWin.ResumeLayout();
            }
        }
    }
}
