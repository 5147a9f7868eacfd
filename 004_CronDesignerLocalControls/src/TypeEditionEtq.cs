using System.Collections.Generic;
using ImpressionDirect;
using static ImpressionDirect.PlanchesEtiquettes;
using norteRo.Metier.Mouvement;
using TemplateObjet;

namespace CronDesigner.LocalControls
{
    /// <summary>
    /// Impression d'étiquettes en file (ListEdition): the documents of typeBon whose labels are
    /// printed (_NoBons; _tmpNoBons, temporary numbers, which for transfer labels give pallet
    /// sheets; or their lines _NoLigneBons, or the lines _XMLFilter selects), the label options
    /// (args), the printer (port, null for the sheet printers) and how: preview, Direct print, or
    /// modePrepa (sheets built, nothing printed). EtatProgression: 0 waiting, 1 running, 2 done;
    /// Etat is its text. pes holds the sheets built.
    /// </summary>
    public class TypeEditionEtq
    {
        public string Name = "";
        public string Etat = "";
        public int EtatProgression;

        public MetierMvt.TypeRealMvt typeBon;
        public string[] _NoBons;
        public string[] _tmpNoBons;
        public List<string> _NoLigneBons;
        public string _XMLFilter;
        public OptionBons args = new OptionBons();
        public bool modePrepa;
        public bool Direct;

        public PortEtiquettes port;

        public PlancheResult[] pes;
        public AvForm.VForm parentForm;
        public ProgressTraitment ProgressTraitment;
    }
}
