namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// The business context (connection, user, progress) through which parameter values are
    /// saved. The business layer implements it.
    /// </summary>
    public interface IContexteMetier
    {
    }
}
