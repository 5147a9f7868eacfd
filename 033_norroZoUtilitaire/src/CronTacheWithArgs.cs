using TemplateObjet;
using RepGestionBase;

namespace norroZo.Utilitaire
{
    /// <summary>
    /// Tâche dont les arguments sont un T lu du XML de Config avant chaque exécution (a default T
    /// when Config is empty; unreadable XML fails the run).
    /// </summary>
    public abstract class CronTacheWithArgs<T> : CronTache where T : SerializableXml<T>, new()
    {
        protected T _Configuration = new T();

        protected override void OnBeforeRun(ContexteReplicateur ctx)
        {
            _Configuration = Config != null && Config != "" ? SerializableXml<T>.LoadFromXMLWithError(Config) : new T();
        }
    }
}
