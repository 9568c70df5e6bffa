/*
 * Returns the caption text for an operation step type, in German when the current culture name
 * starts with "de" and in English otherwise. Each language has its own switch over the same 19
 * members in the same order. A new enum member therefore needs a case in both switches, or that
 * language falls back to the member's identifier.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;

namespace VELTEVIK.DataConversion
{
    /// <summary>
    /// Maps operation step types to display captions for the current UI culture.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Returns a German caption when the current culture name starts with "de" (de, de-DE,
        /// de-AT and so on), otherwise English; a type with no case falls back to its enum member
        /// name.
        /// </summary>
        public static string GetTypeCaption(OperationTypes OperationType)
        {
            // CurrentCulture, not CurrentUICulture, decides the language, so regional format
            // settings choose the caption language.
            if (System.Globalization.CultureInfo.CurrentCulture.Name.StartsWith("de"))
            {
                // Every German case returns, so the English switch below is reached only when the
                // culture name does not begin with "de". For example "de-CH" takes this branch and
                // "fr-FR" or "en-US" takes the other.
                switch (OperationType)
                {
                    case OperationTypes.ChangeEncoding:
                        return "Kodierung ändern";

                    case OperationTypes.Copy:
                        return "Spalten kopieren";

                    case OperationTypes.FromOADate:
                        return "Excel-Datum konvertieren";

                    case OperationTypes.Merge:
                        return "Zusammenführen";

                    case OperationTypes.Parameter:
                        return "Parameter erzeugen";

                    case OperationTypes.PatternMatching:
                        return "Nach Vorlage trennen";

                    case OperationTypes.RegEx:
                        return "Suche / Trennen mit regulärem Ausdruck";

                    case OperationTypes.Replace:
                        return "Ersetzen";

                    case OperationTypes.RtfExtract:
                        return "Text aus Rtf extrahieren";

                    case OperationTypes.SplitPhone:
                        return "Telefonnummern trennen";

                    case OperationTypes.Trim:
                        return "Abschneiden";

                    case OperationTypes.TypeParsing:
                        return "Typ formatieren";

                    case OperationTypes.UpperLowerCase:
                        return "Groß- / Kleinschreibung";

                    case OperationTypes.ValueMapping:
                        return "Wert abbilden";

                    case OperationTypes.FieldDecision:
                        return "Erstes nicht-leeres Feld";

                    case OperationTypes.SplitName:
                        return "Vollständigen Namen trennen";

                    case OperationTypes.GetData:
                        return "Daten abfragen";

                    case OperationTypes.CaptionCode:
                        return "CRM Übersetzungscode";
                    
                    case OperationTypes.CSScript:
                        return "C# Code-Script";

                    default:
                        // A member with an English case but no German case lands here and returns
                        // its raw identifier, not the English caption. German users would then see
                        // the enum name.
                        return OperationType.ToString();
                }
            }
            // Every culture that does not start with "de" gets the English captions.
            switch (OperationType)
            {
                // These cases mirror the German switch case for case and in the same order.
                // Keeping that order when adding a member makes a case missing from one language
                // easy to spot.
                case OperationTypes.ChangeEncoding:
                    return "Change encoding";

                case OperationTypes.Copy:
                    return "Copy columns";

                case OperationTypes.FromOADate:
                    return "Convert Excel Date";

                case OperationTypes.Merge:
                    return "Merge";

                case OperationTypes.Parameter:
                    return "Generate parameters";

                case OperationTypes.PatternMatching:
                    return "Separate as per template";

                case OperationTypes.RegEx:
                    return "Search or split with regular expression";

                case OperationTypes.Replace:
                    return "Replace";

                case OperationTypes.RtfExtract:
                    return "Extract text from RTF";
                    
                case OperationTypes.SplitPhone:
                    return "Separate phone numbers";

                case OperationTypes.Trim:
                    return "Trim";

                case OperationTypes.TypeParsing:
                    return "Format type";

                case OperationTypes.UpperLowerCase:
                    return "Case sensitive";

                case OperationTypes.ValueMapping:
                    return "Map value";

                case OperationTypes.FieldDecision:
                    return "First non-empty field";

                case OperationTypes.SplitName:
                    return "Separate full name";

                case OperationTypes.GetData:
                    return "Get data";

                case OperationTypes.CaptionCode:
                    return "CRM caption code";
                    
                case OperationTypes.CSScript:
                    return "C# code script";

                // Enum members added later appear under their identifier until a case is written
                // for them here.
                default:
                    // The fallback never throws, so an unknown or cast integer value still yields
                    // a string such as its identifier or digits.
                    return OperationType.ToString();
            }
        }
        

    }
}
