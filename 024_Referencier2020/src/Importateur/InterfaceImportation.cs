/*
 * Runs a file import driven by the choices made on this form. When a referencier is validated, a
 * background task loads its stored import options, supplier number, label and non-quarantined
 * brand count, then narrows the brand picker to that supplier. When an import starts, _Importation
 * builds the extractor matching the requested import type from the current control values and
 * checks whether the file was already imported, asking before reprocessing. It then runs the
 * import through SGBDM.Action. _ApresTraitement then opens one mapping form per pending reference
 * type, chaining each from the previous form's ApresParentReactive event, and finally saves the
 * results and shows the journal. _OptionImp, nom and the brand filter come from the last validated
 * referencier and feed every extractor built here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using DesignProgress;
using TemplateObjet;
using Templates;
using LoadResources;
using RepGestionBase;
using RepGestionSQL;
using Parametre;
using logger;
using LienSGBDM;
using RepCommon;
using RepMetier;
using RepClient;
using MelnoBex;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using AvForm;
using Referencier2020.TableRef;
using Browse;
using MetierImport = norteRo.Metier.Import;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using piu_Referencier2020.Importateur;

namespace Referencier2020.Importateur
{
    public partial class InterfaceImportation : VForm
    { 
        /// <summary>
        /// Builds the extractor for the requested import type, then imports the file. A true result
        /// from _Verification stops here before anything is built or read.
        /// </summary>
        private void _Importation(TImp TImp)
        {
            if (_Verification(TImp))
                return;

            // Store identifiers from the multi-store picker, converted to long. Convert.ToInt64
            // throws on a non-numeric entry. Only the MODELE, PRIX and SOLDE extractors receive
            // this list.
            List<long> oLongmag = new List<long>();

            foreach (string magaz in avMultiMagModele.GetListMags())
            {
                oLongmag.Add(Convert.ToInt64(magaz));
            }

            Traitment oTraitement = new Traitment();
            // nom holds the referencier label that Traitement_TraitmentComplete copied from
            // pr.libelle.
            IEClient oIEClient = new IEClient(this.nom);
            Extracteur oExtracteur = null;

            // Every case passes the same client, the current user's parameters, _OptionImp and the
            // referencier number. Each case then adds only the controls that matter to its import
            // type.
            switch (TImp)
            {
                case TImp.MODELE:
                    oExtracteur = new IModele(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo, avCollection.ChoixNo, avMarque.ChoixNo, avSaison.ChoixNo, oLongmag, vCheckMonnaies.Checked, avRechMonnaies.ChoixNo);
                    break;
                case TImp.COMMANDE:
                    // COMMANDE and COMMANDE_TWO receive identical arguments and differ only in the
                    // extractor class.
                    oExtracteur = new ICommande(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo, avCollection.ChoixNo, avMarque.ChoixNo, avMagasinCde.ChoixNo, avDateCde.Date, vCoef_PaCde.Value, avDateLivPre.Date, (TypeCde)avTypeCde.SelectedItem, vCheckMonnaies.Checked, avRechMonnaies.ChoixNo);
                    break;
                case TImp.COMMANDE_TWO:
                    oExtracteur = new ICommandeTwo(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo, avCollection.ChoixNo, avMarque.ChoixNo, avMagasinCde.ChoixNo, avDateCde.Date, vCoef_PaCde.Value, avDateLivPre.Date, (TypeCde)avTypeCde.SelectedItem, vCheckMonnaies.Checked, avRechMonnaies.ChoixNo);
                    break;
                case TImp.RECEPTION_FR:
                    // Receptions use their own store, date, cost coefficient and fees controls,
                    // distinct from the RECCDE set below.
                    oExtracteur = new IReception(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo, avCollection.ChoixNo, avMarque.ChoixNo, avMagasinRec.ChoixNo, avDateRec.Date, vCoef_PaRec.Value, vFraisRec.Value, vCheckMonnaies.Checked, avRechMonnaies.ChoixNo);
                    break;
                case TImp.RECCDE:
                    oExtracteur = new IRecCde(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo, avCollection.ChoixNo, avMarque.ChoixNo, avMagasinRecCde.ChoixNo, avDateRecCde.Date, vCoef_PaRecCde.Value, vFraisRecCde.Value, vCheckMonnaies.Checked, avRechMonnaies.ChoixNo);
                    break;
                case TImp.PRIX:
                    oExtracteur = new IPrix(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo, avCollection.ChoixNo, avMarque.ChoixNo, oLongmag, avDatePrix.Date, vCheckMonnaies.Checked, avRechMonnaies.ChoixNo);
                    break;
                case TImp.SOLDE:
                    // Sales periods take a start and end date, the promo, store and internet
                    // flags, and the free code text.
                    oExtracteur = new ISolde(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo, avMarque.ChoixNo, oLongmag, avDateDebS.Date, avDateFinS.Date, vCheckMonnaies.Checked, avRechMonnaies.ChoixNo, vPromo.Checked, vMagasin.Checked, vInternet.Checked, vtextCode.Text);
                    break;
                case TImp.VENTE:
                    oExtracteur = new IVente(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo, avRechSousFamille.ChoixNo, avVendeur.ChoixNo, vCheckMonnaies.Checked, avRechMonnaies.ChoixNo, vSansModifStock.Checked);
                    break;
                case TImp.CAT_1:
                    // The category, level, size, season, collection, store, brand, sub-family and
                    // referencier cases need nothing beyond the referencier number.
                    oExtracteur = new ICategorie1(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo);
                    break;
                case TImp.CAT_2:
                    oExtracteur = new ICategorie2(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo);
                    break;
                case TImp.CAT_3:
                    oExtracteur = new ICategorie3(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo);
                    break;
                case TImp.CAT_4:
                    oExtracteur = new ICategorie4(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo);
                    break;
                case TImp.NIVEAU_1:
                    oExtracteur = new INiveau1(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo);
                    break;
                case TImp.NIVEAU_2:
                    oExtracteur = new INiveau2(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo);
                    break;
                case TImp.NIVEAU_3:
                    oExtracteur = new INiveau3(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo);
                    break;
                case TImp.NIVEAU_4:
                    oExtracteur = new INiveau4(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo);
                    break;
                case TImp.TAILLE:
                    oExtracteur = new ITaille(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo);
                    break;
                case TImp.GRILLE_TAILLE:
                    oExtracteur = new ITailleGrille(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo);
                    break;
                case TImp.SAISON:
                    oExtracteur = new ISaison(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo);
                    break;
                case TImp.COLLECTION:
                    oExtracteur = new ICollection(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo);
                    break;
                case TImp.MAGASIN:
                    oExtracteur = new IMagasin(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo);
                    break;
                case TImp.MARQUE:
                    oExtracteur = new IMarque(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo);
                    break;
                case TImp.SOUS_FAMILLE:
                    oExtracteur = new ISous_Famille(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo);
                    break;
                case TImp.REFERENCIER:
                    oExtracteur = new IReferencier(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo);
                    break;
                case TImp.INVENTAIRE:
                    // Inventory import depends on a licence option. Without it, a translated
                    // message is shown and the method returns before any database work.
                    if (SGBDM.Replicateur.CurrentLicence.HaveOption(IOLicence.IOLicenceOptions.Ref_Modules_Inventaire))
                    {
                        oExtracteur = new IInventaireBarres(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo);
                    }
                    else
                    {
                        MessageBox.Show(this.FindForm(), LoadResources.LoadPack.Translate("L'import d'inventaires est disponible sur option, si vous souhaitez utiliser ce module contactez votre revendeur."), LoadResources.LoadPack.Translate("Option indisponible"));
                        return;
                    }
                    break;
                case TImp.CHEQUE:
                    oExtracteur = new IChequeCad(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo);
                    break;
                case TImp.TRANSFERT:
                    // Transfers take the sending and receiving stores and the movement type chosen
                    // in avTypeUniversalMvt.
                    oExtracteur = new ITransfert(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo, avCollection.ChoixNo, avMarque.ChoixNo, avMagasinE.ChoixNo, avMagasinR.ChoixNo, avDateRec.Date, vCoef_PaTra.Value, (norteRo.Metier.Mouvement.MetierMvt.TypeUniversalMvt)avTypeUniversalMvt.SelectedItem);
                    break;
                case TImp.ACQUITTEMENT_CDE:
                    oExtracteur = new IAcquittementCde(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo);
                    break;
                case TImp.CHGT_MODELE:
                    oExtracteur = new IChangementDeModele(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo);
                    break;
                case TImp.DISPO:
                    oExtracteur = new IDispo(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo, avMarque.ChoixNo);
                    break;
                case TImp.COLIS:
                    oExtracteur = new IColis(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo);
                    break;
                case TImp.DESCRIPTION:
                    oExtracteur = new IDescription(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo, avMarque.ChoixNo, avRechFileSite.ChoixNo);
                    break;
                case TImp.RESERVATION:
                    oExtracteur = new IReservation(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo);
                    break;
                case TImp.CLIENT:
                    oExtracteur = new IClient(oIEClient, Parametre.CurrentUser.Params, _OptionImp, avReferencier.ChoixNo, avMagasinClient.ChoixNo);
                    break;
            }
            // test is shared by the two callbacks of SGBDM.Action. The work callback, which
            // receives the connection c, sets it, and the completion callback reads it to decide
            // what follows.
            bool test = false;
            string sFichier = avFichier1.Fichier;
            SGBDM.Action(this.FindForm(),
                (c) =>
                {
                    // MODELE imports skip ControleDuFichier, so they are imported directly every
                    // time. Other types are imported here only when the check returns false. The
                    // prompt below treats true as "already imported".
                    if (oExtracteur.TypeImport == TImp.MODELE) test = false;
                    else test = oExtracteur.ControleDuFichier(c, sFichier);
                    if (!test) oExtracteur.Importer(sFichier, c);
                }, (t) =>
                {
                    // For a file already seen, the user is asked whether to reprocess it, with No
                    // as the default button. Answering No leaves test true, so neither import nor
                    // post-processing runs.
                    if (test)
                    {
                        test = MessageBox.Show(this, LoadPack.StringFormat("Le fichier \"{0}\" a déjà été importé.\nVoulez-vous le retraiter?", new System.IO.FileInfo(sFichier).Name.ToUpper()),
                            LoadPack.Translate("Tentative de réimportation"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No;
                        if (!test)
                        {
                            // On Yes, the import runs in a second action whose completion starts
                            // post-processing. The return keeps the line below from starting it a
                            // second time.
                            SGBDM.Action(this.FindForm(), (c) => { oExtracteur.Importer(sFichier, c); }, (t2) => { _ApresTraitement(oExtracteur, oExtracteur.GetOpens()); });
                            return;
                        }
                    }
                    // Reached with test false when the file passed the check on the first pass and
                    // was imported there.
                    if (!test) _ApresTraitement(oExtracteur, oExtracteur.GetOpens());
                });
        }

        /// <summary>
        /// Méthode récursive permettant l'affichage du mapping
        /// </summary>
        private void _ApresTraitement(Extracteur iExtracteur, List<MetierImport.MetierRefMapping.TypeRefMapping> ListOpen)
        {
            // Each call handles only the first pending type in ListOpen. A type not listed below
            // leaves oRefMappage null, which sends control to the finishing branch even if entries
            // remain.
            RefMappage oRefMappage = null;
            if (ListOpen.Count > 0)
                switch (ListOpen[0])
                {
                    case MetierImport.MetierRefMapping.TypeRefMapping.CATEGORIE1:
                        oRefMappage = new RefCategorie1();
                        break;
                    case MetierImport.MetierRefMapping.TypeRefMapping.CATEGORIE2:
                        oRefMappage = new RefCategorie2();
                        break;
                    case MetierImport.MetierRefMapping.TypeRefMapping.CATEGORIE3:
                        oRefMappage = new RefCategorie3();
                        break;
                    case MetierImport.MetierRefMapping.TypeRefMapping.CATEGORIE4:
                        oRefMappage = new RefCategorie4();
                        break;
                    case MetierImport.MetierRefMapping.TypeRefMapping.NIVEAU1:
                        oRefMappage = new RefNiveau1();
                        break;
                    case MetierImport.MetierRefMapping.TypeRefMapping.NIVEAU2:
                        oRefMappage = new RefNiveau2();
                        break;
                    case MetierImport.MetierRefMapping.TypeRefMapping.NIVEAU3:
                        oRefMappage = new RefNiveau3();
                        break;
                    case MetierImport.MetierRefMapping.TypeRefMapping.NIVEAU4:
                        oRefMappage = new RefNiveau4();
                        break;
                    case MetierImport.MetierRefMapping.TypeRefMapping.COLLECTION:
                        oRefMappage = new RefCollection();
                        break;
                    case MetierImport.MetierRefMapping.TypeRefMapping.MAGASIN:
                        oRefMappage = new RefMagasin();
                        break;
                    case MetierImport.MetierRefMapping.TypeRefMapping.MARQUE:
                        oRefMappage = new RefMarque();
                        break;
                    case MetierImport.MetierRefMapping.TypeRefMapping.GRILLETAILLE:
                        oRefMappage = new RefGrilleTaille();
                        break;
                    case MetierImport.MetierRefMapping.TypeRefMapping.SAISON:
                        oRefMappage = new RefSaison();
                        break;
                    case MetierImport.MetierRefMapping.TypeRefMapping.RFS:
                        oRefMappage = new RefRFS();
                        break;
                    case MetierImport.MetierRefMapping.TypeRefMapping.FOURNISSEUR:
                        oRefMappage = new RefFournisseur();
                        break;
                    case MetierImport.MetierRefMapping.TypeRefMapping.PAYS:
                        oRefMappage = new RefPays();
                        break;
                }
            if (oRefMappage != null)
            {
                // The head is removed before the form opens, so each recursive call sees one fewer
                // type. Example: with [MARQUE, SAISON], this call opens RefMarque and leaves
                // [SAISON]. Its close handler then opens RefSaison and leaves [], and that form's
                // close handler leads to the finishing branch.
                ListOpen.RemoveAt(0);
                // The mapping form is filtered to the extractor's referencier mapping number. Tag
                // carries the extractor so the handler can recover it from sender.
                oRefMappage.Filtre(iExtracteur.NoMappageReferencier);
                oRefMappage.Tag = iExtracteur;
                // The chain continues from this handler rather than from the loop of a single
                // call.
                oRefMappage.ApresParentReactive += (sender, e) =>
                {
                    // Once the last mapping form is done, GetOpens(c, true) runs on a connection.
                    // The method is then re-entered with the now-empty ListOpen, which takes the
                    // finishing branch.
                    if (ListOpen.Count == 0)
                    {
                        List<MetierImport.MetierRefMapping.TypeRefMapping> listopen = null;
                        Extracteur oExtracteur = (Extracteur)(((Form)sender).Tag);
                        SGBDM.Action(FindForm(), (c) =>
                        {
                            listopen = oExtracteur.GetOpens(c, true);
                        }, (t) =>
                        {
                            _ApresTraitement(oExtracteur, ListOpen);
                        });
                    }
                    else _ApresTraitement((Extracteur)(((Form)sender).Tag), ListOpen);
                };
                oRefMappage.ShowOwned(FindForm());
            }
            else SGBDM.Action(this.FindForm(), (c) =>
            {
                // An exception from FinEnregistrement is handed to the extractor's WriteException,
                // so it does not leave the work callback.
                try { iExtracteur.FinEnregistrement(c); }
                catch (Exception ex) { iExtracteur.WriteException(ex); }
            }, (t) =>
            {
                // A model import that left entries in DicListeModele opens ImportManuel first. In
                // that case the journal appears only when that form raises ApresParentReactive.
                // Every other import shows its journal immediately.
                if (iExtracteur is IModele && (iExtracteur as IModele).DicListeModele.Count != 0)
                {
                    ImportManuel oIM = new ImportManuel((iExtracteur as IModele), _OptionImp);
                    oIM.Tag = iExtracteur;
                    oIM.ApresParentReactive += (sender, e) =>
                    {
                        Journal.ViewJournal(((sender as ImportManuel).Tag as IModele).IExtracteur.GetULogInfo(), FindForm(), false, false, true);
                    };
                    oIM.ShowOwned(this);
                }
                else
                    Journal.ViewJournal(iExtracteur.IExtracteur.GetULogInfo(), FindForm(), false, false, true);
            });
        }

        /// <summary>
        /// Loads the chosen referencier's settings in the background. The current
        /// avReferencier.Choix is passed as the context data that Traitement_TraitmentProc reads as
        /// element 0.
        /// </summary>
        private void avReferencier_DataValidated(object sender, EventArgs e)
        {
            DesignProgress.Traitment oTraitement = new Traitment();
            oTraitement.TraitmentComplete += Traitement_TraitmentComplete;
            oTraitement.TraitmentProc += Traitement_TraitmentProc;
            oTraitement.BeginExecute(this, avReferencier.Choix);
        }

        /// <summary>
        /// Runs on the background Traitment. The reader's result array is copied to Source so that
        /// Traitement_TraitmentComplete can unpack it.
        /// </summary>
        void Traitement_TraitmentProc(Traitment Source, ProgressStats Stats)
        {
            // Returns the XML options, the count and smallest number of the supplier's linked
            // brands, the supplier number and the label. Because the WHERE clause filters on
            // mr.quarantaine, a supplier with no non-quarantined brand produces no row. Single
            // quotes are doubled for the SQL literal, so ab'c becomes ab''c.
            SQLDirectReader oSqlDirectReader = new SQLDirectReader(SGBDM.ListeConnexions,
                string.Format("SELECT pr.donneexml, count(m.no_marque), min(m.no_marque), pr.no_fournisseur, pr.libelle FROM param_referencier AS pr LEFT JOIN lienfourmarque AS m ON(m.no_fournisseur  = pr.no_fournisseur ) LEFT JOIN marque AS mr ON(mr.no_marque = m.no_marque)  WHERE pr.no_param_referencier = '{0}' AND mr.quarantaine = 0 GROUP BY pr.donneexml, pr.no_fournisseur, pr.libelle",
                ((string)((object[])Source.ContextDatas)[0])?.Replace("'", "''")));
            oSqlDirectReader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(reader_DatasTraitment);
            oSqlDirectReader.Execute(Source);
            Source.ContextReturnData = oSqlDirectReader.ContextReturnData;
        }


        /// <summary>
        /// Applies the loaded settings only when no error occurred. The indices follow the order in
        /// which reader_DatasTraitment built the array: 0 options, 1 brand count, 2 smallest brand,
        /// 3 supplier, 4 label.
        /// </summary>
        void Traitement_TraitmentComplete(Traitment Source, Exception Error, ref bool ExceptionHandled)
        {
            if (Error == null)
            {
                _OptionImp = (OptionImp)((object[])Source.ContextReturnDatas)[0];
                _NombreMarque = (int)((object[])Source.ContextReturnDatas)[1];
                _MarqueSiUnique = (string)((object[])Source.ContextReturnDatas)[2];
                _No_Fournisseur = (string)((Object[])Source.ContextReturnDatas)[3];
                nom = (string)((Object[])Source.ContextReturnDatas)[4];
                avMarque.Filtre = _No_Fournisseur;
                // Restricts the brand picker to the supplier's non-quarantined brands, with quotes
                // doubled as in the query.
                avMarque.SQLAddCondition = String.Format("AND lfm.no_fournisseur = '{0}' AND marque.quarantaine = 0", _No_Fournisseur?.Replace("'", "''"));
                // With exactly one brand, min(no_marque) is that brand, so it is preselected.
                // Otherwise the previous choice is cleared.
                if (_NombreMarque == 1) avMarque.Choix = _MarqueSiUnique;
                else avMarque.ResetObject();

                _ControlAffichage();
            }
        }

        /// <summary>
        /// Reads only the first row of the result. The result array is stored before the
        /// null-options check, and both the missing-row case and the null-options case end with a
        /// UEG_Exception.
        /// </summary>
        void reader_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            if (SqlDataResult.DataReader.Read())
            {
                OptionImp oOptionImp = SerializableXml<OptionImp>.LoadFromXML(SqlDataResult.DataReader.GetString(0));
                Reader.ContextReturnData = new object[] {
                    oOptionImp,
                    SqlDataResult.DataReader.GetInt32(1),
                    SqlDataResult.DataReader.GetString(2),
                    SqlDataResult.DataReader.GetString(3),
                    SqlDataResult.DataReader.GetString(4),
                    
                };
                if (oOptionImp == null)
                    throw new UEG_Exception(16777322);
            }
            else
                throw new UEG_Exception(16777320);
        }
    }
}
