namespace ProtConcert
{
    /// <summary>
    /// Résultat d'un paiement. The terminal's status digit is cast by its character code, so the
    /// statuses are '0' (48) to '8' (56).
    /// </summary>
    public enum StatTpe
    {
        Indefinie = 0,
        Transaction_acceptee = '0',
        Transaction_autorisee = '1',
        Appel_telephonique = '2',
        Transaction_forcee = '3',
        Transaction_refusee = '4',
        Carte_interdite = '5',
        Abandon_operation = '6',
        Transaction_non_aboutie = '7',
        Operation_impossible = '8',
    }
}
