/*
 * Flags that can be combined with |. Each value is its own power of two, so the bits never
 * overlap; for example DontManagePrice | NoStockSync = 1 | 4 = 5 sends neither prices nor stock.
 * Test one option with HasFlag or a bitwise &.
 */
using System;
using System.ComponentModel;

namespace sydaZo.PrestaShop
{
    /// <summary>
    /// Options de synchronisation d'un site PrestaShop
    /// </summary>
    [Flags]
    public enum PrestaShopSyncOptions
    {
        [Description("Aucune")]
        None = 0,

        [Description("Les prix ne sont pas envoyés (gérés sur le site)")]
        DontManagePrice = 1,

        [Description("Les prix d'achat sont envoyés")]
        PrivacyMode = 2,

        [Description("Les stocks ne sont pas envoyés")]
        NoStockSync = 4,

        [Description("Les niveaux de la définition du modèle sont ajoutés à son nom")]
        ConcatenateLevelsInName = 8,
    }
}
