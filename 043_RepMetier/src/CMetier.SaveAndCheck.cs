using System;
using System.Collections.Generic;
using RepCommon;
using RepGestionBase.Replication;
using RepGestionSQL;
using logger;
using LoadResources;
using RepCommon.Constantes;
using TemplateObjet;

namespace RepMetier
{
	public abstract partial class CMetier : IMetier
	{
		/// <summary>
		/// Errors are logged and rethrown; cancellation rolls back and returns without error, so
		/// the caller cannot tell a cancel from success.
		/// </summary>
		public virtual void Sauvegarde(RepGestionBase.ContexteMetier ContexteMetier, bool Reload = false)
		{
			// BeginTransation throws with no transaction opened when CheckData fails; its Reload
			// argument is overwritten here.
			BeginTransation(ContexteMetier, TransactionClient).Reload = Reload;
			try
			{
				BlockSauvegarde();
				try
				{
					// A commit failure rolls back here first; the outer catch then calls RollBack
					// again, which does nothing since the transaction was already cleared.
					Commit();
				}
				catch (CancelException)
				{
					RollBack();
				}
				catch (Exception)
				{
					RollBack();
					throw;
				}
			}
			catch (CancelException)
			{
				RollBack();
			}
			catch (Exception e)
			{
				RollBack();
				using (ContexteMetier.UseLog("Transaction"))
				{
					ContexteMetier.Logs.Warning(e);
				}

				// Rethrows the same exception object; its stack trace restarts here.
				throw e;
			}
		}

		/// <summary>
		///     Retourne les données sous forme de chaine pour l'erreur Error
		/// </summary>
		/// <param name="Error">numero d'erreur provenant de checkdata</param>
		/// <returns></returns>
		public string DescriptionError(int Error)
		{
			return ErreurAttribut.Return(this, Error);
		}


		/// <summary>
		///     Retourne les données sous forme de chaine pour l'erreur Error
		/// </summary>
		/// <param name="Error">numero d'erreur provenant de checkdata</param>
		/// <returns></returns>
		public string DescriptionErrorSansObject(int Error)
		{
			// Keeps the last two of at most three ':'-separated parts; "obj : field : msg" gives
			// "field : msg". A text with no ':' throws IndexOutOfRangeException.
			var spl = ErreurAttribut.Return(this, Error).Split(new[] {':'}, 3);
			return spl[spl.Length - 2].Trim() + " : " + spl[spl.Length - 1].Trim();
		}

		/// <summary>
		///     Retourne la qualification
		/// </summary>
		/// <returns></returns>
		public virtual string GetQualification()
		{
			return "";
		}


		/// <summary>
		///     Vérifie la cohérence du matériel et génère les erreurs si il y en a
		/// </summary>
		/// <param name="ContexteMetier"></param>
		/// <param name="ListErreur">Retourne les numeros d'erreurs</param>
		/// <returns></returns>
		public bool CheckData(RepGestionBase.ContexteMetier ContexteMetier, out List<int> ListErreur)
		{
			// Raised before the checks so that they see current values.
			if (EvMiseAjourVariableAvantCheck != null)
			{
				EvMiseAjourVariableAvantCheck(this, new ContexteMetierEventArgs(ContexteMetier, this));
			}

			var Ret = new List<int>();
			// The caller gets the list even when the method throws later.
			ListErreur = Ret;
			try
			{
				Ret.AddRange(ListCheckData(ContexteMetier));
			}
			catch (Exception e)
			{
				// Any failure in a subclass check becomes a critical error for the whole object.
				throw new UEG_Exception(e, ErrorCode.Critical,
					LoadResources.LoadPack.Translate("Donnée incompatible avec l'objet"));
			}


			// With handlers set and no errors, Continue stays true and the method returns true.
			if (EvCheckData != null)
			{
				var Continue = true;
				foreach (var r in Ret)
				{
					var args = new CheckDataEventArgs(r);
					EvCheckData(this, args);
					// One error not forced by a handler makes the result depend on the error
					// count.
					Continue &= args.ForceValidation;
				}

				if (Continue)
				{
					return true;
				}
			}

			return Ret.Count == 0;
		}

		/// <summary>
		///     Vérifie la cohérence du matériel et génère les erreurs si il y en a  add or remove eventhandler because unsafe
		/// </summary>
		/// <param name="EvCheckData"></param>
		/// <returns></returns>
		public bool CheckData(RepGestionBase.ContexteMetier ContexteMetier, EventHandler<CheckDataEventArgs> EvCheckData)
		{
			// The handler is added only for this call and removed in finally, even on exception.
			this.EvCheckData += EvCheckData;
			try
			{
				List<int> ListErreur = null;

				return CheckData(ContexteMetier, out ListErreur);
			}
			finally
			{
				this.EvCheckData -= EvCheckData;
			}
		}

		/// <summary>
		///     Vérifie la cohérence du matériel et génère les erreurs si il y en a
		/// </summary>
		/// <param name="ContexteMetier"></param>
		/// <returns>Retourne les numeros d'erreurs</returns>
		public List<int> CheckData(RepGestionBase.ContexteMetier ContexteMetier)
		{
			List<int> ListErreur = null;
			CheckData(ContexteMetier, out ListErreur);
			return ListErreur;
		}

		/// <summary>
		///     Retourne la ref
		/// </summary>
		/// <returns></returns>
		public virtual string RetourRef()
		{
			if (ClassTables != null && ClassTables.Length > 0)
			{
				var classTable = ClassTables[0];

				// The reference is the principal table's internal number column; a null value
				// gives an empty string.
				var r = classTable[classTable._Comportement._NomNo_Interne];
				if (r == null)
				{
					return "";
				}

				return r.ToString();
			}

			return "";
		}

		public virtual Instructions InstructionDelete(string No_Metier, TypeQuarantaine Quarantaine)
		{
			// Deletes by quarantine on the principal table only; throws when the tables are not
			// built.
			return new Instructions {new InstructionQuarantaine(ClassTables[0]._Comportement._Table, No_Metier, Quarantaine)};
		}
		#region Evenements

		public event EventHandler<ContexteMetierEventArgs> EvMiseAjourVariableAvantCheck;

		/// <summary>
		///     Lancer avant checkdata, CheckData, test
		/// </summary>
		public event EventHandler<MetierEventArgs> EvMiseAjourVariable;

		public event EventHandler<ContexteMetierEventArgs> EvAvantSauvegarde;

		public event EventHandler<ContexteMetierNoReturnsEnTransactionEventArgs> EvAvantSauvegardeBlock;

		/// <summary>
		///     Apres le load sql
		/// </summary>
		public event EventHandler<ContexteMetierForLoadEventArgs> EvApresLoad;

		/// <summary>
		///     Avant le load sql
		/// </summary>
		public event EventHandler<ContexteMetierForLoadEventArgs> EvAvantLoad;

		public event EventHandler<ContexteMetierNoReturnsEventArgs> EvApresSauvegarde;

		/// <summary>
		///     Evenement pour des actions particulieres pendant l'enregistrement
		/// </summary>
		public event EventHandler<ContexteMetierNoReturnsEnTransactionEventArgs> EvApresSauvegardeAvantCommit;

		/// <summary>
		///     Evenement à l'initialisation de l'objet
		/// </summary>
		public event EventHandler<MetierEventArgs> EvInitialisation;

		public event EventHandler<CheckDataEventArgs> EvCheckData;
		#endregion
	}
}
