/*
 * Holds per-language single-character regexes and a table of ids built from the Codepages enum.
 * CreateRegex wraps each language string into one bracketed character class. That gives a matcher
 * for allowed characters and an inverted matcher for anything outside them, and GetRegexByLanguage
 * picks from those pairs by Codepages value. The static constructor runs after every static field
 * initializer above it, walks all Codepages values once and fills dict_fill, dict_indexes and
 * LanguageIds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

class Locale
{
    Dictionary<int, string>[] dict;
    /// <summary>
    /// Every Codepages value in enum order, repeated when several names share a value; filled only
    /// by the static constructor.
    /// </summary>
    public static List<int> dict_fill;
    /// <summary>
    /// Array copy of dict_fill taken at the end of the static constructor, so later changes to the
    /// list don't reach it.
    /// </summary>
    public static int[] dict_indexes;
    /// <summary>
    /// One entry per distinct Codepages value; the static constructor replaces the null initializer
    /// before any outside code can read it.
    /// </summary>
    public static Dictionary<int, int> LanguageIds = null;


    // Russian
    public static readonly Regex reRus = new Regex(@"[а-яА-Я]");    // look for russian
    // Other
    public static readonly Regex reOther = new Regex(@"[a-zA-ZäößüÄÖÜ]");  // look for not russian
    // Int
    public static readonly Regex regInt = new Regex(@"^ *\d+ *$");  // look for int
    // Symbols
    public static readonly string sSymbols = @"!-/ :-@ [-` {-¿";
    /// <summary>
    /// CreateRegex adds ASCII letters, underscore and whitespace to every class, so this one
    /// matches those as well as the punctuation ranges in sSymbols.
    /// </summary>
    public static readonly Regex reSymbols = CreateRegex(sSymbols, false);
    // Russian
    public static readonly string sRussian = @"а-яёА-ЯЁ0-9";
    /// <summary>
    /// The pattern is unanchored, so IsMatch is true as soon as any one character of the set
    /// appears, and the inverted twin is true as soon as any one character outside it appears; for
    /// example reNotRussian matches "abc!" only because of the '!'.
    /// </summary>
    public static readonly Regex reRussian = CreateRegex(sRussian, false);
    public static readonly Regex reNotRussian = CreateRegex(sRussian, true);
    // German
    public static readonly string sGerman = @"aäbcdefghijklmnoöpqrsßtuüvwxyzAÄBCDEFGHIJKLMNOÖPQRSTUÜVWXYZ0-9";
    public static readonly Regex reGerman = CreateRegex(sGerman, false);
    public static readonly Regex reNotGerman = CreateRegex(sGerman, true);
    // Chinese
    public static readonly string sChinese = "一-龥\uD840-\uD869\uDC00-\uDFFF";   // U+20000-U+2A6D6 lie in the surrogates D840-D869 + DC00-DFFF
    /// <summary>
    /// .NET regexes compare UTF-16 code units, so the surrogate ranges let each half of a
    /// supplementary character match on its own.
    /// </summary>
    public static readonly Regex reChinese = CreateRegex(sChinese, false);
    public static readonly Regex reNotChinese = CreateRegex(sChinese, true);
    // English
    public static readonly string sEnglish = @"a-zA-Z0-9";
    /// <summary>
    /// sEnglish repeats the a-zA-Z prefix, so the effective class is ASCII letters, digits,
    /// underscore and whitespace.
    /// </summary>
    public static readonly Regex reEnglish = CreateRegex(sEnglish, false);
    public static readonly Regex reNotEnglish = CreateRegex(sEnglish, true);
    // Japanese
    public static readonly string sJapanese = "一-龿゠-ヿ\u3040-ゟ";
    public static readonly Regex reJapanese = CreateRegex(sJapanese, false);
    public static readonly Regex reNotJapanese = CreateRegex(sJapanese, true);
    // Español 
    public static readonly string sSpanish = @"aábcdeéfghiíjklmnñoópqrstuúüvwxyzAÁBCDEÉFGHIÍJKLMNÑOÓPQRSTUÚÜVWXYZ0-9";
    public static readonly Regex reSpanish = CreateRegex(sSpanish, false);
    public static readonly Regex reNotSpanish = CreateRegex(sSpanish, true);
    // Polish
    public static readonly string sPolish = @"aąbcćdeęfghijklłmnńoóprsśtuwyzźżAĄBCĆDEĘFGHIJKLŁMNŃOÓPRSŚTUWYZŹŻ0-9";
    public static readonly Regex rePolish = CreateRegex(sPolish, false);
    public static readonly Regex reNotPolish = CreateRegex(sPolish, true);
    // French
    public static readonly string sFrench = @"aàâbcçdeéèêëfghiîïjklmnoôpqrstuùûüvxyÿzwœæAÀÂBCÇDEÉÈÊËFGHIÎÏJKLMNOÔPQRSTUÙÛÜVXYŸZWŒÆ0-9";
    public static readonly Regex reFrench = CreateRegex(sFrench, false);
    public static readonly Regex reNotFrench = CreateRegex(sFrench, true);
    // Portuguese
    public static readonly string sPortuguese = @"aáàâãbcçdeéêfghiíjklmnoóôõpqrstuúüvwxyzAÁÀÂÃBCÇDEÉÊFGHIÍJKLMNOÓÔÕPQRSTUÚÜVWXYZ0-9";
    public static readonly Regex rePortuguese = CreateRegex(sPortuguese, false);
    public static readonly Regex reNotPortuguese = CreateRegex(sPortuguese, true);

    // Korean
    public static readonly string sKorean = @"";
    public static readonly Regex reKorean = CreateRegex(sKorean, false);
    public static readonly Regex reNotKorean = CreateRegex(sKorean, true);
    // Lithuanian
    public static readonly string sLithuanian = @"AaĄąBbCcČčDdEeĘęĖėFfGgHhIiĮįYyJjKkLlMmNnOoPpRrSsŠšTtUuŲųŪūVvZzŽž0-9";
    public static readonly Regex reLithuanian = CreateRegex(sLithuanian, false);
    public static readonly Regex reNotLithuanian = CreateRegex(sLithuanian, true);
    // Greek
    public static readonly string sGreek = "Ͱ-Ͽἀ-\u1FFF0-9";
    public static readonly Regex reGreek = CreateRegex(sGreek, false);
    public static readonly Regex reNotGreek = CreateRegex(sGreek, true);
    // Turkish
    public static readonly string sTurkish = @"AaBbCcÇçDdEeFfGgĞğHhIıİiJjKkLlMmNnOoÖöPpRrSsŞşTtUuÜüVvYyZzŽž0-9";
    public static readonly Regex reTurkish = CreateRegex(sTurkish, false);
    public static readonly Regex reNotTurkish = CreateRegex(sTurkish, true);
    // Lettish
    public static readonly string sLettish = @"AaĀāBbCcČčDdEeĒēFfGgĢģHhIiĪīJjKkĶķLlĻļMmNnŅņOoPpRrSsŠšTtUuŪūVvZzŽž0-9";
    public static readonly Regex reLettish = CreateRegex(sLettish, false);
    public static readonly Regex reNotLettish = CreateRegex(sLettish, true);
    // Estonian
    public static readonly string sEstonian = @"AaBbCcDdEeFfGgHhIiJjKkLlMmNnOoPpQqRrSsŠšZzŽžTtUuVvWwÕõÄäÖöÜüXxYy0-9";
    public static readonly Regex reEstonian = CreateRegex(sEstonian, false);
    public static readonly Regex reNotEstonian = CreateRegex(sEstonian, true);
    // Czech
    public static readonly string sCzech = @"AaÁáBbCcČčDdĎďEeÉéĚěFfGgHhIiÍíJjKkLlMmNnŇňOoÓóPpQqRrŘřSsŠšTtŤťUuÚúŮůVvWwXxYyÝýZzŽž0-9";
    public static readonly Regex reCzech = CreateRegex(sCzech, false);
    public static readonly Regex reNotCzech = CreateRegex(sCzech, true);
    // Bulgarian
    public static readonly string sBulgarian = @"АаБбВвГгДдЕеЖжЗзИиЙйКкЛлМмНнОоПпРрСсТтУуФфХхЦцЧчШшЩщЪъЬьЮюЯя0-9";
    public static readonly Regex reBulgarian = CreateRegex(sBulgarian, false);
    public static readonly Regex reNotBulgarian = CreateRegex(sBulgarian, true);

    /// <summary>
    /// Type initializer: runs once, before the first use of Locale.
    /// </summary>
    static Locale() {
        dict_fill = new List<int> ();
        LanguageIds = new Dictionary<int, int> ();

        // Enum.GetValues returns an entry per name, so an alias with a repeated value appears
        // twice here: dict_fill keeps both while the ContainsKey check stops Dictionary.Add from
        // throwing on the second.
        foreach( Codepages c in System.Enum.GetValues(typeof(Codepages)) ) {
            dict_fill.Add ((int)c);
            if ( !LanguageIds.ContainsKey( (int) c ) ) {
                // % binds tighter than +, so a non-negative value keeps only its low 24 bits
                // before being added: value 5 gives 0x4A000005, and 0x1000005 gives the same id.
                LanguageIds.Add( (int) c, 0x4A000000 + (int)c % 0x1000000 );
            }
        }
        dict_indexes = dict_fill.ToArray ();
    }

    /// <summary>
    /// Concatenates "[a-zA-Z" or "[^a-zA-Z", then s, then "_\s]". s goes in unescaped, so it must
    /// be valid character-class content and a '-' between two characters forms a range; for example
    /// s = "0-9" with bInvert true yields [^a-zA-Z0-9_\s].
    /// </summary>
    public static Regex CreateRegex(string s, bool bInvert ) {
        s = (bInvert?@"[^a-zA-Z":@"[a-zA-Z") + s + @"_\s]";
        return new Regex(s);
    }

    /// <summary>
    /// The cast lets any int through: listed languages return their own pair, with bInvert choosing
    /// the outside-the-set matcher, while Russian, unlisted members and out-of-range ids all return
    /// the Russian pair.
    /// </summary>
    public static Regex GetRegexByLanguage(  int iLanguage , bool bInvert ) {
        switch( (Codepages) iLanguage ) 
        {
                      
            case Codepages.German: { return bInvert ? reNotGerman : reGerman; } 
            case Codepages.Chinese: { return bInvert ? reNotChinese : reChinese; } 
            case Codepages.English: { return bInvert ? reNotEnglish : reEnglish; } 
            case Codepages.Japanese: { return bInvert ? reNotJapanese : reJapanese; } 
            case Codepages.Spanish: { return bInvert ? reNotSpanish : reSpanish; } 
            case Codepages.Polish: { return bInvert ? reNotPolish : rePolish; } 
            case Codepages.French: { return bInvert ? reNotFrench : reFrench; } 
            case Codepages.Portuguese: { return bInvert ? reNotPortuguese : rePortuguese; } 
            case Codepages.Korean: { return bInvert ? reNotKorean : reKorean; } 
            case Codepages.Lithuanian: { return bInvert ? reNotLithuanian : reLithuanian; } 
            case Codepages.Greek: { return bInvert ? reNotGreek : reGreek; } 
            case Codepages.Turkish: { return bInvert ? reNotTurkish : reTurkish; } 
            // Latvian is served by the fields named Lettish.
            case Codepages.Latvian: { return bInvert ? reNotLettish : reLettish; } 
            case Codepages.Czech: { return bInvert ? reNotCzech : reCzech; } 
            case Codepages.Bulgarian: { return bInvert ? reNotBulgarian : reBulgarian; } 
            case Codepages.Russian: 
            default: { return bInvert ? reNotRussian : reRussian; } 
        }
    }

}
