namespace sydaZo.PrestaShop
{
    /// <summary>
    /// Classification (rayon/famille/sous-famille) des lignes d'une commande qui ne sont pas un
    /// article : divers, frais de port, emballage.
    /// </summary>
    public class PrestaShopRFS
    {
        public readonly long No;

        public PrestaShopRFS(long No)
        {
            this.No = No;
        }
    }
}
