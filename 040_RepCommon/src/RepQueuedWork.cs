using System;
using System.Data.Common;
using System.Xml.Serialization;
using NetworkLayer.Comm;
using TemplateObjet;

namespace RepCommon
{
	/// <summary>
	/// Travail mis en queue par le service : rangé en XML dans internalqueuedworks, puis exécuté
	/// à sa date. Each kind of work derives from this class and is declared with
	/// SerializableXml&lt;RepQueuedWork&gt;.AddInheritance so that it can be read back.
	/// </summary>
	[Serializable]
	public abstract class RepQueuedWork : SerializableXml<RepQueuedWork>
	{
		/// <summary>
		/// Numéro du travail dans internalqueuedworks, une fois rangé
		/// </summary>
		[XmlIgnore]
		public long NoWork { get; private set; }

		/// <summary>
		/// Date (UTC) à laquelle le travail doit s'exécuter
		/// </summary>
		[XmlIgnore]
		public DateTime ExecutionDate { get; private set; }

		/// <summary>
		/// Sorte de travail : au plus MaxProcessOfThisType travaux d'une même sorte tournent ensemble
		/// </summary>
		[XmlIgnore]
		public virtual string ProcessType
		{
			get { return GetType().FullName; }
		}

		[XmlIgnore]
		public virtual int MaxProcessOfThisType
		{
			get { return 1; }
		}

		/// <summary>
		/// Titre du travail, rangé avec lui
		/// </summary>
		public abstract string GetWorkTitle();

		/// <summary>
		/// Appelé avant que le travail soit rangé ; false l'abandonne.
		/// </summary>
		public virtual bool OnEnqueue(ProgressTraitment tt, DbConnection SqlConnection, VNWDaemon Daemon)
		{
			return true;
		}

		/// <summary>
		/// Exécute le travail ; ExecutionDate est la date à laquelle il était prévu.
		/// </summary>
		public abstract void Run(ProgressTraitment tt, VNWDaemon Daemon, DateTime ExecutionDate);

		/// <summary>
		/// Donne au travail son numéro et sa date, lus dans internalqueuedworks.
		/// </summary>
		public void SetFromBase(long NoWork, DateTime ExecutionDate)
		{
			this.NoWork = NoWork;
			this.ExecutionDate = ExecutionDate;
		}

		public override string ToString()
		{
			return GetWorkTitle();
		}
	}
}
