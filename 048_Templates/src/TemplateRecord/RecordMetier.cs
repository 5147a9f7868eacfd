using System;
using DesignProgress;
using LienSGBDM;
using RepGestionSQL;
using RepMetier;

namespace TemplateRecord
{
    /// <summary>
    /// Fiche over a business object (CMetier): the fiche makes the object for a new row
    /// (CreationMetier) or loads it in the background for the row of _Reference
    /// (ModificationMetier, then DataLoaded on the window's thread); Save copies the input into it
    /// (PrepareData), checks it (CheckData) and saves it in the background, then closes the
    /// window.
    /// </summary>
    public class RecordMetier : RecordObjectControl
    {
        /// <summary>
        /// The business object of the fiche; null until made or loaded.
        /// </summary>
        protected CMetier _Metier;

        /// <summary>
        /// Loads the object of the row _Reference (runs in the background).
        /// </summary>
        protected virtual CMetier ModificationMetier(SQLDirectReader LoadingTraitment)
        {
            return null;
        }

        /// <summary>
        /// Loads a copy, as a new row, of the row _Reference (runs in the background).
        /// </summary>
        protected virtual CMetier CloneMetier(SQLDirectReader LoadingTraitment)
        {
            return null;
        }

        /// <summary>
        /// Makes the object of a new row.
        /// </summary>
        protected virtual CMetier CreationMetier()
        {
            return null;
        }

        /// <summary>
        /// Shows the loaded object (window's thread).
        /// </summary>
        protected virtual void DataLoaded(object LoadedData)
        {
        }

        /// <summary>
        /// Copies the input into the object, before CheckData.
        /// </summary>
        protected virtual void PrepareData()
        {
        }

        protected override void OnOpeningCreation()
        {
            _Metier = CreationMetier();
        }

        protected override void OnOpeningModification()
        {
            CMetier metier = null;
            SGBDM.Action(FindForm(),
                contexte => metier = ModificationMetier(new SQLDirectReader(SGBDM.ListeConnexions)),
                traitement =>
                {
                    _Metier = metier;
                    DataLoaded(metier);
                });
        }

        /// <summary>
        /// Saves the object: refused (nothing written, the window stays) when CheckData fails.
        /// </summary>
        public override void SaveData()
        {
            if (_Metier == null)
                return;
            PrepareData();
            if (!CheckData())
                return;
            CMetier metier = _Metier;
            SGBDM.Action(FindForm(), contexte => metier.Sauvegarde(contexte), traitement => FindForm()?.Close());
        }
    }
}
