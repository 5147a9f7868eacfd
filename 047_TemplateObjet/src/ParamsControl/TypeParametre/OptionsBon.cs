using System;

namespace TemplateObjet.ParamsControl.TypeParametre
{
    /// <summary>
    /// Options of one kind of voucher the tills issue (gift cheques, credit notes, deposits,
    /// down payments, discount vouchers).
    /// </summary>
    [Serializable]
    public class OptionsBon : AutoObject
    {
    }
}
