/*
 * Holds one dated sales target for an entity of a parent group, and keeps the amount read from the
 * database so it can tell whether the target has been edited. Loading or editing the target tells
 * the parent group to invalidate its caches. Sauvegarde turns a change into an insert for a new
 * row or an update for an existing one, in the vendor or store table chosen by the parent's
 * objectives type.
 */
using System;
using TemplateObjet;
using RepGestionSQL;
using System.Data;
using RepGestionBase.Replication;
using RepCommon;

namespace Objectif
{
	public class ManageObjectifsDetail
	{
		/// <summary>
		/// An empty id marks a row not yet stored, so Sauvegarde inserts rather than updates.
		/// </summary>
		string _NoObjectif = "";
		private decimal _ObjectifToDo;
		/// <summary>
		/// Only LoadFromDataReader sets this baseline, so a detail built by the constructor keeps 0
		/// and counts as modified for any nonzero target.
		/// </summary>
		private decimal _OriginalObjectifToDo;
		private decimal _ObjectifDone;
		DateTime _Date = DateTime.MinValue;
		private readonly ManageObjectifsGroup _Parent;

		public ManageObjectifsGroup Objectifs
		{
			get { return _Parent; }
		}

		public DateTime Date
		{
			get
			{
				return _Date;
			}
		}

		public decimal ObjectifToDo
		{
			get { return _ObjectifToDo; }
		}

		public decimal ObjectifDone
		{
			get { return _ObjectifDone; }
		}

		public bool HasBeenModified
		{
			get { return _OriginalObjectifToDo != _ObjectifToDo; }
		}

		public ManageObjectifsDetail(ManageObjectifsGroup  group, string noObjectif, DateTime date, decimal objectifToDo)
		{
			_Parent = group;
			_NoObjectif = noObjectif;
			_Date = date;
			_ObjectifToDo = objectifToDo;
		}

		public void LoadFromDataReader(IDataReader sqlData)
		{
			_NoObjectif = sqlData.GetString(sqlData.GetOrdinal("o_id"));
			_Date = StringSQL.FromSQLDateTime(sqlData.GetString(sqlData.GetOrdinal("o_date_vte")));
			_ObjectifToDo = sqlData.GetDecimal(sqlData.GetOrdinal("o_ca_prev"));
			// Taking the loaded amount as baseline makes a freshly loaded detail unmodified.
			_OriginalObjectifToDo = _ObjectifToDo;
			_Parent.InvalidateCaches();
		}

		public void ModifierObjectif(decimal objectif)
		{
			_ObjectifToDo = objectif;
			_Parent.InvalidateCaches();
		}

		public void ModifierObjectifDone(decimal ca)
		{
			// The achieved amount affects neither HasBeenModified, the caches nor what Sauvegarde
			// writes.
			_ObjectifDone = ca;
		}

		public Instructions Sauvegarde(ProgressTraitment traitment, ISqlConnectionsPool sqlPool)
		{
			Instructions insts = new Instructions();
			// An unchanged target yields an empty instruction list.
			if (_ObjectifToDo != _OriginalObjectifToDo)
			{
				String table = null;
				String entiteField = null;
				// Any objectives type other than vendor or store throws NotSupportedException.
				switch (_Parent.ObjectifsGlobaux.TypeObjectif)
				{
					case ManageObjectifs.TypesObjectif.Vendeur:
						table = "objectifs_vendeur";
						entiteField = "no_vendeur";
						break;
					case ManageObjectifs.TypesObjectif.Magasin:
						table = "objectif";
						entiteField = "no_magasin";
						break;
					default:
						throw new NotSupportedException();
				}

				if (_NoObjectif == "")
				{
					// The amount is rounded to two decimals, e.g. 1234.567 is stored as 1234.57.
					insts.Add(new InstructionInsert(
						table,
						new Field("date_vte", StringSQL.FormatSQLDate(_Date)),
						new Field(entiteField, _Parent.NoEntite),
						new Field("ca_prev", Math.Round(_ObjectifToDo, 2))));
				}
				else
				{
					// The update leaves the entity column as it is and targets the row by its id.
					insts.Add(new InstructionUpdate(
						table,
						new Field[] {
							new Field("date_vte", StringSQL.FormatSQLDate(_Date)),
							new Field("ca_prev", Math.Round(_ObjectifToDo, 2)) },
						_NoObjectif));
				}
			}
			return insts;
		}
	}
}
