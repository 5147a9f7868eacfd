namespace RepCommon
{
    /// <summary>
    /// Payment state of an instalment (column ligech.flag): only AVENIR (still to pay) counts in
    /// the unpaid amount of a schedule; every other state counts as paid.
    /// </summary>
    public enum StatutEcheance
    {
        AVENIR = 0,
        PAYEE = 1,
    }
}
