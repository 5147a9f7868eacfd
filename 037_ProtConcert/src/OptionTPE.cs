/*
 * Holds terminal settings: enabled flag, port options, currency code, and one shared instance.
 */
namespace ProtConcert
{
  public  class OptionTPE
    {
        public bool Actif = false;
        public Port.TOptionPort TpePort;

        public int CodeMonnaie = 978;

        public static OptionTPE OptionTpe = new OptionTPE();
        public OptionTPE()
        {
        }

    }
}
