/*
 * Applies sale prices to articles for one sale header, for each given model-criterion id, on top
 * of the MetierSolde sale plan logic. CreateConverteSolde builds the instance and loads its
 * stores. Convert then validates the plan, opens one transaction, and queries the eligible
 * articles for each criterion. It sets their prices, validates again and saves, then commits once
 * at the end.
 */
using LoadResources;
using norteRo.Metier.Mouvement;

using RepGestionBase;
using RepGestionSQL;

using RepMetier;

using System;
using System.Text;
using System.Collections.Generic;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace RepDaemon.Utilitaires.MiseAJour {
  class ConverteSolde : MetierSolde {
    /// <summary>
    /// Holds one row of the price query: sale price, article id and store id.
    /// </summary>
    private class CArticle {
      public decimal pvs;
      public long no_article;
      public long no_magasin;

      public CArticle(decimal pvs, long no_article, long no_magasin) {
        this.pvs = pvs;
        this.no_article = no_article;
        this.no_magasin = no_magasin;
      }
    }


    protected internal ConverteSolde( IParamsValues ParamsValues ) : base( ParamsValues ) {
    }

    public static ConverteSolde CreateConverteSolde( ContexteMetier Contexte ) {
      ConverteSolde converteplan = new ConverteSolde(Contexte.UserParams);

      converteplan.LoadMagasins(Contexte,true);
      return converteplan;
    }

    public void Convert(ContexteMetier ContexteMetier,List<long> listcritmod, string Key) {
      // A validation error throws from the handler. A false result returns before any transaction
      // is opened.
      if (!this.CheckData(ContexteMetier, delegate(object sender, CheckDataEventArgs arg)
      {
        throw new Exception(LoadPack.StringFormat("Erreur sur le plan de solde : {0} {1}", arg.Erreur, base.DescriptionError(arg.Erreur)));
      }))
        return;

      // Every criterion in the list shares this single transaction, so one failure rolls back all
      // of them.
      this.BeginTransation(ContexteMetier,true,true);

      try {
        foreach (long no_critmod in listcritmod) {
          List<CArticle> lart = new List<CArticle>();
          StringBuilder req = new StringBuilder();

          req.Append("SELECT distinct ");
          req.Append("p.pvs, a.no_article, a.no_magasin ");
          req.Append("FROM prix_solde AS p ");
          req.Append("LEFT JOIN entsol AS e ON(e.no_entsol = p.no_entsol) ");
          req.Append("LEFT JOIN article AS a ON(a.no_article = p.no_article) ");
          req.Append("WHERE e.quarantaine = 0 AND p.quarantaine = 0 and p.pvs < a.pva");
          // Key must parse as a long. A non-numeric Key throws inside the try block, which causes
          // a rollback and a rethrow.
          req.AppendFormat(" AND e.no_entsol = {0} AND a.no_critmod = {1}", long.Parse(Key), no_critmod);
          SQLDirectReader rdr = new SQLDirectReader(ContexteMetier.Pool, req.ToString());
          // The handler fills lart while Execute runs, so the list is complete once Execute
          // returns.
          rdr.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult) {
            while (SqlDataResult.DataReader.Read()) {
              lart.Add(new CArticle(SqlDataResult.DataReader.GetDecimal(0), SqlDataResult.DataReader.GetInt64(1), SqlDataResult.DataReader.GetInt64(2)));
            }
          };
          rdr.Execute(ContexteMetier.ProgressTraitment);

          // Criteria with no matching articles are skipped without loading the criterion.
          if (lart.Count != 0) {
            LoadCritMod(ContexteMetier, no_critmod.ToString());

            foreach (CArticle art in lart) {
              SetSoldePrixPVSX(art.no_article, 1, art.pvs, true);
            }

            if (this.CheckData(ContexteMetier, delegate(object sender, CheckDataEventArgs arg)
            {
              throw new Exception(LoadPack.StringFormat("Erreur sur le plan de solde : {0} {1}", arg.Erreur, base.DescriptionError(arg.Erreur)));
            })) {
              BlockSauvegarde();
            }
          }
        }

        try {
          Commit();
        } catch(CancelException) {
          this.RollBack();
        } catch {
          this.RollBack();
          throw;
        }
      } catch(CancelException) {
        this.RollBack();
      } catch {
        this.RollBack();
        throw;
      }
    }
  }
}
