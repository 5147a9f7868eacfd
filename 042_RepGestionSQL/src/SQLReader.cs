using System.Windows.Forms;
using DesignProgress;
using LienSGBDM;

namespace RepGestionSQL
{
    /// <summary>
    /// A query run in the background for a window, on a connection of the client's pool
    /// (SGBDM.ListeConnexions): DatasReady receives the result on the window's thread once the
    /// query has run without error. A SQL query's rows are read inside DatasReady's call.
    /// </summary>
    public class SQLReader : Traitment
    {
        public delegate void DatasReadyEventHandler(SQLReader Reader, SQLReaderResult SqlDataResult);

        public event DatasReadyEventHandler DatasReady;

        public readonly TypeQuery Type;
        public readonly string Query;

        SQLReaderResult _Scalar;

        public SQLReader(TypeQuery Type, string Query)
        {
            this.Type = Type;
            this.Query = Query;
            OnDo((source, stats) =>
            {
                var reader = new SQLDirectReader(SGBDM.ListeConnexions, new SQLQuery(0, Type, Query));
                reader.DatasTraitment += (r, result) =>
                {
                    if (Type == TypeQuery.EasyScalar)
                        _Scalar = result;
                    else
                        DatasReady?.Invoke(this, result);
                };
                reader.Execute(source);
            });
            OnNoError(source =>
            {
                if (_Scalar != null)
                    DatasReady?.Invoke(this, _Scalar);
            });
        }
    }
}
