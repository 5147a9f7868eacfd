using System;
using System.Collections.Generic;

namespace TemplateObjet.ParamsControl.TypeParametre
{
    /// <summary>
    /// The options of every kind of voucher, in the order of <see cref="OptionsVenteMagasin.TBon"/>.
    /// </summary>
    [Serializable]
    public class OptionsBons : List<OptionsBon>
    {
    }
}
