// Stand-in for the ERP host's Mandant (company) and the application server's service context
// (Sagede.OfficeLine.Engine, Sagede.ApplicationServer.OfficeLine, Sagede.OfficeLine.Shared).
using System;
using Sagede.OfficeLine.Data;

namespace Sagede.OfficeLine.Engine
{
    public class MandantParameters
    {
        public string ApplicationVersion { get; set; }
    }

    public class MandantIndependent
    {
        public MandantParameters Parameters { get; } = new MandantParameters();
    }

    /// <summary>A company of the ERP: its number and its database.</summary>
    public class Mandant
    {
        public Mandant(short id, string connectionString, string applicationVersion)
        {
            Id = id;
            MainDevice = new GenericDevice(connectionString);
            MultiUserServiceMainMandantIndependent.Parameters.ApplicationVersion = applicationVersion;
        }

        public short Id { get; }
        public GenericDevice MainDevice { get; }
        public MandantIndependent MultiUserServiceMainMandantIndependent { get; } = new MandantIndependent();
        public Benutzer Benutzer { get; } = new Benutzer();
        public PeriodenManager PeriodenManager { get; } = new PeriodenManager();
        public MandantLicense License { get; } = new MandantLicense();

        /// <summary>TAN numbers of this company, per table.</summary>
        public int GetTan(string table) => MainDevice.GetTan(Id + ":" + table);

        public InputMask GetInputMask(int number) => new InputMask(string.Empty, new string('@', 20));
    }

    /// <summary>A key input mask: preset text and the mask ('@' any character, '9' a digit).</summary>
    public class InputMask
    {
        public InputMask(string presets, string mask)
        {
            Presets = presets;
            Mask = mask;
        }

        public string Presets { get; }
        public string Mask { get; }

        public int GetPresetLength(string input) => input.StartsWith(Presets, StringComparison.Ordinal) ? Presets.Length : 0;

        /// <summary>The input checked against the mask; a partial input may be shorter than the mask.</summary>
        public string Format(string input, bool isPartial, out bool success)
        {
            success = input.Length <= Mask.Length && (isPartial || input.Length > 0);
            for (var i = 0; success && i < input.Length; i++)
            {
                success = Mask[i] != '9' || char.IsDigit(input[i]);
            }

            return input;
        }
    }
}

namespace Sagede.OfficeLine.Shared
{
    /// <summary>Preset expressions of input masks; the stand-in evaluates none and keeps the text.</summary>
    public static class Expression
    {
        public static string Parse(string expression, int kind) => expression;
    }
}

namespace Sagede.ApplicationServer.OfficeLine
{
    using Sagede.OfficeLine.Engine;

    /// <summary>The request's context in the application server: the Mandant it works for.</summary>
    public class ServiceContext
    {
        public ServiceContext(Mandant mandant) => Mandant = mandant;

        public static ServiceContext Current { get; set; }

        public Mandant Mandant { get; }
    }
}
