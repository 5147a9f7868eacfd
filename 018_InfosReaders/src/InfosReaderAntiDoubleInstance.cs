using System.Collections.Generic;
using RepGestionSQL;

namespace InfosReaders
{
	/// <summary>
	/// Maintient une liste d'instances des objets pris de la bdd pour chaque type d'informations possible. 
	/// Evite les doublons d'instance d'un enregistrement si un enregistrement est utilisé plusieurs fois dans une (et seulement une) requete 'complexe'. Les informations principales d'un meme objet seront conservées en seconde instance.
	/// </summary>
	public class InfosReaderAntiDoubleInstance
	{
		private Dictionary<string, InfosSociete> _societes = null;
		private Dictionary<string, InfosPays> _pays = null;
		private Dictionary<string, InfosMonnaie> _monnaies = null;
		private Dictionary<string, InfosBanque> _banques = null;
		private Dictionary<string, InfosCompteBancaire> _comptes_bancaires = null;


		/// <summary>
		/// The dictionary is created on first use. A null argument or a null number throws, since
		/// Dictionary rejects null keys.
		/// </summary>
		public InfosSociete MakeUnique(InfosSociete societe)
		{
			if (_societes == null)
				_societes = new Dictionary<string, InfosSociete>();
			if (_societes.ContainsKey(societe.NoSociete))
				return _societes[societe.NoSociete];
			_societes.Add(societe.NoSociete, societe);
			return societe;
		}
		public InfosPays MakeUnique(InfosPays pays)
		{
			if (_pays == null)
				_pays = new Dictionary<string, InfosPays>();
			if (_pays.ContainsKey(pays.NoPays))
				return _pays[pays.NoPays];
			_pays.Add(pays.NoPays, pays);
			return pays;
		}
		public InfosMonnaie MakeUnique(InfosMonnaie monnaie)
		{
			if (_monnaies == null)
				_monnaies = new Dictionary<string, InfosMonnaie>();
			if (_monnaies.ContainsKey(monnaie.NoMonnaie))
				return _monnaies[monnaie.NoMonnaie];
			_monnaies.Add(monnaie.NoMonnaie, monnaie);
			return monnaie;
		}

		public InfosBanque MakeUnique(InfosBanque banque)
		{
			if (_banques == null)
				_banques = new Dictionary<string, InfosBanque>();
			if (_banques.ContainsKey(banque.NoBanque))
				return _banques[banque.NoBanque];
			_banques.Add(banque.NoBanque, banque);
			return banque;
		}

		public InfosCompteBancaire MakeUnique(InfosCompteBancaire compte)
		{
			if (_comptes_bancaires == null)
				_comptes_bancaires = new Dictionary<string, InfosCompteBancaire>();
			if (_comptes_bancaires.ContainsKey(compte.NoCompteBancaire))
				return _comptes_bancaires[compte.NoCompteBancaire];
			_comptes_bancaires.Add(compte.NoCompteBancaire, compte);
			return compte;
		}

	}
}
