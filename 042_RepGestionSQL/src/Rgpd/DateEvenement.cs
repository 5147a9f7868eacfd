namespace RepGestionSQL.Rgpd
{
    /// <summary>
    /// Date d'un évènement d'une personne (anniversaire...) dont chaque partie peut manquer : a
    /// part given as 0 is unknown (null).
    /// </summary>
    public class DateEvenement : Rgpd
    {
        public int? Jour;
        public int? Mois;
        public int? Annee;

        public DateEvenement()
        {
        }

        public DateEvenement(int Jour, int Mois, int Annee)
        {
            this.Jour = Jour > 0 ? Jour : (int?)null;
            this.Mois = Mois > 0 ? Mois : (int?)null;
            this.Annee = Annee > 0 ? Annee : (int?)null;
        }
    }
}
