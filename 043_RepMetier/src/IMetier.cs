namespace RepMetier
{
    /// <summary>
    /// Objet métier : what CMetier is to the code that handles business objects without knowing
    /// their class.
    /// </summary>
    public interface IMetier
    {
    }
}
