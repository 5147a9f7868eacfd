/*
 * Holds per-module logging state and creates timing tokens. DoLog returns a token whose stopwatch
 * runs from the moment the token is created. Disposing the token, typically at the end of a using
 * block, writes the elapsed milliseconds to Logs.Debug and Trace once for each requested log type.
 * The constructor removes FileLog from the logger list when multi-base mode is active.
 */
using IDaemon;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using TemplateObjet.Caches;

namespace TemplateObjet
{
    public class ProgressTraitment
    {
        public string ModuleName { get; }
        public object ModuleObject { get; set; }

        public int WorkingSector
        {
            // Always 1, for every instance.
            get { return 1; }
        }

        public class DoLogToken : IDisposable
        {
            Stopwatch quickWatch = new Stopwatch();

            string _quickName;
            readonly IEnumerable<LogType> _quickTypes;
            public bool isActive = false;

            public DoLogToken(Stopwatch m_debugWatch, string DisplayText, IEnumerable<LogType> types)
            {
                // Restart starts timing at construction, so the measured span runs from the DoLog
                // call to Dispose.
                quickWatch.Restart();
                _quickName = DisplayText;
                _quickTypes = types;
            }

            #region IDisposable Members

            /// <summary>
            /// Dispose is explicitly implemented, so it runs through a using statement or an
            /// IDisposable cast. The stopwatch is never stopped, so a second Dispose logs again
            /// with a larger delay.
            /// </summary>
            void IDisposable.Dispose()
            {
                foreach (LogType LogType in _quickTypes)
                {
                    Logs.Debug("Délai pour " + _quickName + " : " + quickWatch.ElapsedMilliseconds + "\t(" + LogType.ToString() + ")");
                    Trace.WriteLine("Délai pour " + _quickName + " : " + quickWatch.ElapsedMilliseconds + "\t(" + LogType.ToString() + ")");
                }
            }

            #endregion
        }

        public DoLogToken DoLog(string DisplayText, IEnumerable<LogType> types)
        {
            return new DoLogToken(debugWatch, DisplayText, types);
        }
        public DoLogToken DoLog(string DisplayText, LogType logType)
        {
            return new DoLogToken(debugWatch, DisplayText, new LogType[] { logType });
        }



        Stopwatch debugWatch = new Stopwatch();

        public Action<LogType, Func<string>, Exception> logAction = null;
        public string ComputerName { get; set; }
        public string UserName { get; set; }
        public string CurrentUserName { get; internal set; }
        public ResourceManager Resources { get; set; }
        public  TextColor Resource { get; set; }
        public Logs Logs { get; } = new Logs();
        public ProgressTraitment(string ModuleName)
        {
            this.ModuleName = ModuleName;
            if (GestionBase.GestionBaseUtilitaire.NewMultiBaseActif)
            {
                if (Logs.LoggerList.Contains(Logs.FileLog))
                    Logs.LoggerList.Remove(Logs.FileLog);
            }
        }
    }
}
