using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LoadResources;
using norteRo.Metier.Mouvement;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet.API;

namespace piu_Ventes
{
    /// <summary>
    /// Mise à jour de la journée de vente d'une caisse sous NF525 (command MajVteNF525): as
    /// MAJJournee (ca_reel from the sales, cloture when asked), and a day being closed also gets
    /// its grand totals, the columns the NF525 upgrade steps give entvte: heurecloture, gt (the
    /// day's sales with tax, tickets of the training mode left out), gtp (the perpetual total: the
    /// store's last closed day's gtp plus gt), montantpartaux (amount with tax per tax rate, from
    /// tvavte: "rate\tamount\t..." in increasing rate order, as the NF525 steps write it) and the
    /// signature placeholder the NF525 steps write ("#\t#\t#": nothing shipped shows how a
    /// signature is computed). The change goes through the replication to the day's store and the
    /// NF525 audit trail records it as a data import.
    /// Inferred: the first class was not shipped; what it does is taken from its name, its caller
    /// (Cmds/CmdMajVteNF525: the ULogInfo of the work goes back to the till, then the queue is
    /// woken) and the tables and columns of the upgrade steps (entvte, ligvte, tvavte).
    /// </summary>
    public class MAJJourneeNF525
    {
        /// <summary>
        /// Signature d'un document que rien ne signe (as NF525_5_16 writes it)
        /// </summary>
        public const string SignatureVide = "#\t#\t#";

        readonly ParameCaisse _Caisse;

        public MAJJourneeNF525(ParameCaisse Caisse)
        {
            _Caisse = Caisse;
        }

        /// <summary>
        /// Met la journée à jour (closing it with its grand totals when asked); the log summary of
        /// the work.
        /// </summary>
        public ULogInfo MettreAJour(ContexteReplicateur ctx)
        {
            long noMagasin;
            long noEntVte = MAJJournee.TrouveJournee(ctx, _Caisse, out noMagasin);
            List<Field> champs = MAJJournee.ChampsJournee(ctx, _Caisse, noEntVte);
            bool dejaClose = ctx.SqlGet<bool>("SELECT cloture FROM entvte WHERE no_entvte = {0}", noEntVte);
            string informations = string.Format(CultureInfo.InvariantCulture, "no_entvte={0} ca_reel={1}", noEntVte, champs[0].Value);
            if (_Caisse.Cloture && !dejaClose)
            {
                decimal gt = ctx.SqlGet<decimal>("SELECT COALESCE(SUM(pvtttc), 0) FROM ligvte WHERE no_entvte = {0} AND NOT modeecole", noEntVte);
                decimal gtpPrecedent = ctx.SqlGet<decimal>("SELECT gtp FROM entvte WHERE no_magasin = {0} AND cloture AND gtp IS NOT NULL AND no_entvte <> {1} ORDER BY date_vte DESC, heurecloture DESC NULLS LAST LIMIT 1", noMagasin, noEntVte);
                var taux = new List<string>();
                ctx.SqlForEach("SELECT t.taxe1, SUM(t.pvtttc) FROM tvavte AS t JOIN ligvte AS l USING(no_ligvte) WHERE l.no_entvte = {0} AND NOT l.modeecole GROUP BY t.taxe1 ORDER BY t.taxe1", row =>
                {
                    taux.Add(Convert.ToDecimal(row.GetValue(0)).ToString("0.####", CultureInfo.InvariantCulture));
                    taux.Add(Convert.ToDecimal(row.GetValue(1)).ToString("0.00##", CultureInfo.InvariantCulture));
                }, noEntVte);
                champs.Add(new Field("heurecloture", DateTime.Now));
                champs.Add(new Field("gt", gt));
                champs.Add(new Field("gtp", gtpPrecedent + gt));
                champs.Add(new Field("montantpartaux", string.Join("\t", taux)));
                champs.Add(new Field("signature", SignatureVide));
                informations += string.Format(CultureInfo.InvariantCulture, " gt={0} gtp={1}", gt, gtpPrecedent + gt);
            }
            ctx.SendToReplicateur(new InsUpdateMagic("entvte", champs.ToArray(), noEntVte),
                RepCommon.Constantes.RepPriorities.Normal, RepCommon.Constantes.JobTypes.JobJournal, new[] { noMagasin.ToString() });
            ctx.Logs.NF525.Audit140_ImportationDonnees(
                string.Format("Mise à jour des ventes de la caisse {0} du magasin {1} du {2:yyyy-MM-dd}{3}", _Caisse.Caisse, _Caisse.CodeMagasin, _Caisse.DateVte, _Caisse.Cloture ? ", clôture" : ""),
                informations);
            return new ULogInfo(ctx.Logs);
        }
    }
}
