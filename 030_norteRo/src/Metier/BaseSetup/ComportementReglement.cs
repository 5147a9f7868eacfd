using System;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Comportement d'un mode de règlement, stored in reglement.flag. Bits 19 to 26 (mask
    /// 133693440) give the kind the totals of the members count by (Instructions_V1_4: 9 &lt;&lt; 19
    /// acompte, 10 &lt;&lt; 19 arrhes, 7 &lt;&lt; 19 avoir, 8 &lt;&lt; 19 crédit): a deposit kind is
    /// _IsAcompteArrhes with _IsDebRg (acompte) or _IsArrhes (arrhes). Bit 2 is set on the kinds
    /// the program issues by itself (chèque, remise and ajustement automatiques) and was taken off
    /// the deposit kinds (GroupeProfils_2_02); bit 0 is set on the kinds a customer pays with (CB,
    /// chèque, acompte, arrhes).
    /// </summary>
    [Flags]
    public enum ComportementReglement
    {
        _IsDebit = 1,
        _IsAuto = 4,
        _IsDebRg = 1 << 19,
        _IsArrhes = 2 << 19,
        _IsAcompteArrhes = 8 << 19,
    }
}
