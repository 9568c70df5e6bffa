/*
 * Lists the kinds of external system a connection can link to, each with a single display name
 * from DescriptionAttribute in System.ComponentModel rather than the German and English pair the
 * other enums use. Values are explicit from 0 to 30, so a new kind goes at the end with the next
 * free number.
 */
using System.ComponentModel;

namespace VELTEVIK.Types
{
    /// <summary>
    /// Defines valid connection types and its names
    /// </summary>
    public enum ConnectionTypes
    {
        /// <summary>
        /// NONE is 0, so a default ConnectionTypes value means no connection type.
        /// </summary>
        [Description("Keine")]
        NONE = 0,
        [Description("Sage CRM")]
        CRM = 1,
        [Description("Sage 100")]
        OL = 2,
        [Description("Sage WinCarat")]
        WICA = 3,
        [Description("Tobit David")]
        DAVID = 4,
        [Description("Sage 50")]
        GS = 5,
        [Description("ApPlus")]
        APPLUS = 6,
        [Description("Sage New Classic")]
        SNC = 7,
        [Description("d.velop d3")]
        D3 = 8,
        [Description("Sage b7")]
        B7 = 9,
        [Description("Sellmore Mobile")]
        MOBILE = 10,
        [Description("Sage HWP")]
        HWP = 11,
        [Description("Kuno")]
        KUNO = 12,
        [Description("Microsoft Axapta")]
        AX = 13,
        [Description("ELO")]
        ELO = 14,
        [Description("InxMail")]
        INXMAIL = 15,
        [Description("Generic SQL")]
        SQL = 16,
        [Description("CleverReach")]
        CLEVERREACH = 17,
        [Description("MailingWork")]
        MAILINGWORK = 18,
        [Description("WinEV")]
        WINEV = 19,
        [Description("ESS")]
        ESS = 20,
        [Description("CSV")]
        CSV = 21,
        [Description("Salesforce")]
        SF = 22,
        [Description("Email POP3 / IMAP")]
        EMAILIN = 23,
        [Description("BIOS-2000")]
        BIOS = 24,
        [Description("Lotus Notes")]
        LOTUS = 25,
        [Description("CAS")]
        CAS = 26,
        [Description("Sage X3")]
        X3 = 27,
        [Description("Praxedo")]
        PRAXEDO = 28,
        /// <summary>
        /// B7CP is its own value (29), apart from B7 (9), so a check for B7 does not match it.
        /// </summary>
        [Description("Sage b7 Connector-Profile")]
        B7CP = 29,
        [Description("Radix")]
        RADIX = 30
    }
}
