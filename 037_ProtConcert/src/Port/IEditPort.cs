using RepGestionBase;

namespace Port
{
    /// <summary>
    /// Périphérique qui imprime : Print takes the context and the print options of the device.
    /// </summary>
    public interface IEditPort
    {
        void Print(ContexteMetier ContexteMetier, params object[] donnees);
    }
}
