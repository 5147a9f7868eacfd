/*
 * Declares a three-member enumeration with explicit integer values zero to two.
 */
namespace norteRo.StockMini
{
    public enum TypePrio
    {
        /// <summary>
        /// Being zero, this is the default for any uninitialized TypePrio value.
        /// </summary>
        SavedPrio = 0,
        AutoPrio = 1,
        ForcedPrio = 2
    }
}
