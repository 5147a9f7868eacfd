/*
 * Keeps one static registry of open linked forms, shared by all callers. Add registers a form.
 * Remove unregisters a form and disposes it if it is not yet disposed. ControlList prunes entries
 * that were already disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MelnoBex;

namespace Browse
{
    public abstract class Fiches
    {
        public static List<IFormLier> FicheEncours = new List<IFormLier>();

        public static void ControlList()
        {
            int I = 0;
            while (I < FicheEncours.Count)
            {
                if (FicheEncours[I].IsDisposed) FicheEncours.RemoveAt(I); else I++;
            }
        }
        public static void Add(IFormLier IFormLier)
        {
            FicheEncours.Add(IFormLier);
        }
        public static void Remove(IFormLier IFormLier)
        {
            if (FicheEncours.Contains(IFormLier))
            {
                FicheEncours.Remove(IFormLier);
                if (!IFormLier.IsDisposed)
                {
                    IFormLier.Dispose();
                }
            }
        }
    }
}
