using System.Windows.Forms;
using ImpressionDirect.Eltron;
using Port;
using RepGestionBase;

namespace ImpressionDirect
{
    /// <summary>
    /// Imprimante d'étiquettes d'une impression en file (ListEdition): its link (Liaison, or the
    /// serial port of OptionPort), the window that shows the job and its title. The queue runs one
    /// job at a time on each printer, told apart by ParamToString.
    /// </summary>
    public class PortEtiquettes
    {
        public IPort Liaison;

        public TOptionPort OptionPort;

        /// <summary>
        /// Window of the print queue, set when a job starts on the printer
        /// </summary>
        public Control uiControl;

        /// <summary>
        /// Title of the job being printed
        /// </summary>
        public string Titre = "";

        /// <summary>
        /// Name of the printer: its serial port, else its link; "" without either.
        /// </summary>
        public string ParamToString()
        {
            if (OptionPort != null && !string.IsNullOrEmpty(OptionPort.NomPort))
                return OptionPort.NomPort;
            return Liaison == null ? "" : Liaison.GetType().FullName + "#" + Liaison.GetHashCode();
        }

        /// <summary>
        /// Prints the labels of the options on the thermal printer (EltronBon).
        /// </summary>
        public void PrintEtiquetteBon(ContexteMetier Contexte, OptionBons Options)
        {
            new EltronBon { Liaison = Liaison, OptionPort = OptionPort }.Print(Contexte, Options);
        }
    }
}
