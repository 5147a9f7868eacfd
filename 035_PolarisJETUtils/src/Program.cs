/*
 * Entry point: enables visual styles, then runs InterfacePrincipale on an STA thread until it
 * closes.
 */
using System;
using System.Windows.Forms;

namespace PolarisJETUtils
{
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new InterfacePrincipale());
		}
	}
}
