using System;
using System.Collections.Generic;
using System.Data.Common;
using LoadResources;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet;

namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// Mise à jour de la journée de vente d'une caisse (command MAJVTE): the day (table entvte) of
    /// the till, store and date the till sends is brought up to date from its sales, its turnover
    /// ca_reel being the sum of its article lines (detvte pvt - remise, as the upgrade steps
    /// rebuild it), and closed when the till asks; the change goes through the replication to the
    /// day's store.
    /// Inferred: the first class was not shipped; what it did is taken from its name, its caller
    /// (Cmds/CmdMajVte: a NoReturns back to the till, then the queue is woken) and the columns the
    /// upgrade steps give entvte (ca_reel, cloture).
    /// </summary>
    public class MAJJournee
    {
        readonly ProgressTraitment _Traitment;
        readonly RepEnvironment _Environment;
        readonly DbConnection _Connection;
        readonly ParameCaisse _Caisse;

        public MAJJournee(ProgressTraitment Traitment, RepEnvironment Environment, DbConnection Connection, ParameCaisse Caisse)
        {
            _Traitment = Traitment;
            _Environment = Environment;
            _Connection = Connection;
            _Caisse = Caisse;
        }

        /// <summary>
        /// Met la journée à jour (and closes it when asked); the replication's answer.
        /// </summary>
        public NoReturns MettreAJour()
        {
            ContexteReplicateur ctx = new ContexteReplicateur(_Traitment, _Environment, _Connection);
            long noMagasin;
            long noEntVte = TrouveJournee(ctx, _Caisse, out noMagasin);
            return ctx.SendToReplicateur(new InsUpdateMagic("entvte", ChampsJournee(ctx, _Caisse, noEntVte).ToArray(), noEntVte),
                RepCommon.Constantes.RepPriorities.Normal, RepCommon.Constantes.JobTypes.JobJournal, new[] { noMagasin.ToString() });
        }

        /// <summary>
        /// La journée (no_entvte) de la caisse: the store by its code, the day and the till; an
        /// LException when the parameters are unreadable or no such day exists.
        /// </summary>
        public static long TrouveJournee(ContexteMetier Contexte, ParameCaisse Caisse, out long NoMagasin)
        {
            if (Caisse == null)
                throw new LException("Paramètres de caisse illisibles");
            NoMagasin = Contexte.SqlGet<long>("SELECT no_magasin FROM magasin WHERE code_magasin = {0}", Caisse.CodeMagasin);
            if (NoMagasin == 0)
                throw new LException("Magasin {0} inconnu", Caisse.CodeMagasin);
            long noEntVte = Contexte.SqlGet<long>("SELECT no_entvte FROM entvte WHERE no_magasin = {0} AND date_vte = {1} AND caisse = {2} ORDER BY no_entvte LIMIT 1",
                NoMagasin, Caisse.DateVte.Date, Caisse.Caisse);
            if (noEntVte == 0)
                throw new LException("Aucune journée de vente pour la caisse {0} du magasin {1} le {2:d}", Caisse.Caisse, Caisse.CodeMagasin, Caisse.DateVte);
            return noEntVte;
        }

        /// <summary>
        /// Champs de la journée mise à jour: ca_reel from its sales, and cloture when asked (a day
        /// already closed stays closed).
        /// </summary>
        public static List<Field> ChampsJournee(ContexteMetier Contexte, ParameCaisse Caisse, long NoEntVte)
        {
            var champs = new List<Field>();
            champs.Add(new Field("ca_reel", Contexte.SqlGet<decimal>("SELECT COALESCE(SUM(d.pvt - d.remise), 0) FROM detvte AS d JOIN ligvte AS l USING(no_ligvte) WHERE l.no_entvte = {0}", NoEntVte)));
            if (Caisse.Cloture)
                champs.Add(new Field("cloture", true));
            return champs;
        }
    }
}
