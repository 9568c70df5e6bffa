/*
 * Horizontal column alignments with German and English labels; LEFT is 0, the default value.
 */
namespace VELTEVIK.Types
{
    /// <summary>
    /// Defines valid column alignments
    /// </summary>
    public enum ColumnAlignment
    {
        [LocalizedEnumDescription("Links", "Left")]
        LEFT = 0,
        [LocalizedEnumDescription("Mitte", "Center")]
        CENTER = 1,
        [LocalizedEnumDescription("Rechts", "Right")]
        RIGHT = 2
    }
}
