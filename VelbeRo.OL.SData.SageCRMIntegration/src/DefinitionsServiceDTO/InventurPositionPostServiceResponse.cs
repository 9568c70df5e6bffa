/*
 * Defines a response object for posting an inventory count position, stored as named values in a
 * DataContainer. The parameterless constructor seeds every field with 0 or an empty string and
 * appends a key description built from Mandant, ZaehllisteID and Position. The second constructor
 * wraps an existing container element instead. A small resource class registers the sample name
 * InventurPositionPostServiceResponseSample.
 */
using Sagede.Core.Data;
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;

namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsServiceDTO
{
    public class InventurPositionPostServiceResponseDTO : DataContainer
    {
        public InventurPositionPostServiceResponseDTO()
        {
            Mandant = 0;
            ZaehllisteID = 0;
            Position = 0;
            // KeyValue is extended from the values just assigned, so each part reads "name:=0;".
            // For example, the first append adds "Mandant:=0;" to whatever KeyValue already holds.
            // Setting the key properties later does not rewrite this text here.
            KeyValue += "Mandant:=" + Mandant + ";";
            KeyValue += "ZaehllisteID:=" + ZaehllisteID + ";";
            KeyValue += "Position:=" + Position + ";";
            Artikelnummer = string.Empty;
            EanNummer = string.Empty;
            AuspraegungID = 0;
            PlatzID = 0;
            ResultNumber = 0;
            ResultText = string.Empty;
            ErrorText = string.Empty;
        }

        /// <summary>
        /// Skips all the defaults above and takes its values from the given container.
        /// </summary>
        public InventurPositionPostServiceResponseDTO(IDataContainerElement container) : base(container) { }

        public short Mandant
        {
            // Each property reads and writes the container entry under its own name, so the string
            // keys here must match the field names that callers use.
            get { return GetValue<short>("Mandant"); }
            set { this["Mandant"] = value; }
        }

        public int ZaehllisteID
        {
            get { return GetValue<int>("ZaehllisteID"); }
            set { this["ZaehllisteID"] = value; }
        }

        public int Position
        {
            get { return GetValue<int>("Position"); }
            set { this["Position"] = value; }
        }

        public string Artikelnummer
        {
            get { return GetValue<string>("Artikelnummer"); }
            set { this["Artikelnummer"] = value; }
        }

        public string EanNummer
        {
            get { return GetValue<string>("EanNummer"); }
            set { this["EanNummer"] = value; }
        }

        public int AuspraegungID
        {
            get { return GetValue<int>("AuspraegungID"); }
            set { this["AuspraegungID"] = value; }
        }

        public int PlatzID
        {
            get { return GetValue<int>("PlatzID"); }
            set { this["PlatzID"] = value; }
        }

        /// <summary>
        /// ResultNumber, ResultText and ErrorText carry the outcome of the post; the constructor
        /// starts them at 0 and empty strings.
        /// </summary>
        public int ResultNumber { get { return GetValue<int>("ResultNumber"); } set { this["ResultNumber"] = value; } }
        public string ResultText { get { return GetValue<string>("ResultText"); } set { this["ResultText"] = value; } }
        public string ErrorText { get { return GetValue<string>("ErrorText"); } set { this["ErrorText"] = value; } }


    }

    public class InventurPositionPostServiceResponseResource : InventurPositionPostServiceResponse
    {
        /// <summary>
        /// The base receives the sample name twice, together with false.
        /// </summary>
        public InventurPositionPostServiceResponseResource() : base("InventurPositionPostServiceResponseSample", "InventurPositionPostServiceResponseSample",false) { }
    }
}
