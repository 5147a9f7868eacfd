namespace ProtConcert
{
    /// <summary>
    /// Qui parle sur la ligne : the till sending its request, the terminal answering, or the
    /// wait for the terminal in between.
    /// </summary>
    public enum TypeCom
    {
        TPV,
        TPE,
        Attente,
    }
}
