using System;
using System.Linq;
using System.Windows.Forms;
using VELTEVIK.Types;
using VELTEVIK.Types.Const;
using VELTEVIK.Types.DataConversion;
using VELTEVIK.Types.NameSplitter;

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
                switch (OperationType)
                {
                    case OperationTypes.ChangeEncoding:
                        return "Kodierung ändern";

                    case OperationTypes.CopyColumns:
                        return "Spalten kopieren";

                    case OperationTypes.ConvertExcelDate:
                        return "Excel-Datum konvertieren";

                    case OperationTypes.Join:
                        return "Zusammenführen";

                    case OperationTypes.CreateParameterPairs:
                        return "Parameter erzeugen";

                    case OperationTypes.UseTemplate:
                        return "Nach Vorlage trennen";

                    case OperationTypes.RegEx:
                        return "Suche / Trennen mit regulärem Ausdruck";

                    case OperationTypes.Replace:
                        return "Ersetzen";

                    case OperationTypes.ExtractRtf:
                        return "Text aus Rtf extrahieren";

                    case OperationTypes.SplitPhonenumbers:
                        return "Telefonnummern trennen";

                    case OperationTypes.Trim:
                        return "Abschneiden";

                    case OperationTypes.FormatType:
                        return "Typ formatieren";

                    case OperationTypes.CaseInsensitive:
                        return "Groß- / Kleinschreibung";

                    case OperationTypes.CreateMapping:
                        return "Wert abbilden";

                    case OperationTypes.FirstNotNull:
                        return "Erstes nicht-leeres Feld";

                    case OperationTypes.SplitFullName:
                        return "Vollständigen Namen trennen";

                    case OperationTypes.CreateColumnByQuery:
                        return "Daten abfragen";

                    case OperationTypes.GetCRMCode:
                        return "CRM Übersetzungscode";
                    
                    case OperationTypes.CSScript:
                        return "C# Code-Script";

                    default:
                        return OperationType.ToString();
                }
            }
            // Every culture that does not start with "de" gets the English captions.
            switch (OperationType)
            {
                case OperationTypes.ChangeEncoding:
                    return "Change encoding";

                case OperationTypes.CopyColumns:
                    return "Copy columns";

                case OperationTypes.ConvertExcelDate:
                    return "Convert Excel Date";

                case OperationTypes.Join:
                    return "Merge";

                case OperationTypes.CreateParameterPairs:
                    return "Generate parameters";

                case OperationTypes.UseTemplate:
                    return "Separate as per template";

                case OperationTypes.RegEx:
                    return "Search or split with regular expression";

                case OperationTypes.Replace:
                    return "Replace";

                case OperationTypes.ExtractRtf:
                    return "Extract text from RTF";
                    
                case OperationTypes.SplitPhonenumbers:
                    return "Separate phone numbers";

                case OperationTypes.Trim:
                    return "Trim";

                case OperationTypes.FormatType:
                    return "Format type";

                case OperationTypes.CaseInsensitive:
                    return "Case sensitive";

                case OperationTypes.CreateMapping:
                    return "Map value";

                case OperationTypes.FirstNotNull:
                    return "First non-empty field";

                case OperationTypes.SplitFullName:
                    return "Separate full name";

                case OperationTypes.CreateColumnByQuery:
                    return "Get data";

                case OperationTypes.GetCRMCode:
                    return "CRM caption code";
                    
                case OperationTypes.CSScript:
                    return "C# code script";

                // Enum members added later appear under their identifier until a case is written
                // for them here.
                default:
                    return OperationType.ToString();
            }
        }
        

    }
}
