namespace RepGestionSQL.Rgpd
{
    /// <summary>
    /// Numéro de téléphone d'une personne, tel qu'il est enregistré.
    /// </summary>
    public class Telephone : Rgpd
    {
        public string Numero { get; set; }

        public Telephone()
        {
        }

        public Telephone(string Numero)
        {
            this.Numero = Numero;
        }

        public override string ToString()
        {
            return Numero ?? "";
        }
    }
}
