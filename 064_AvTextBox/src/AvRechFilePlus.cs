namespace AvTextBox
{
    /// <summary>
    /// Lookup of a row of its table that can also be left empty (AvNonValidated then).
    /// </summary>
    public class AvRechFilePlus : AvRechFile
    {
    }
}
