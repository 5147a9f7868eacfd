using System;
using System.Collections.Generic;

namespace TemplateObjet
{
    /// <summary>
    /// Progress of a traitment: the list of its steps, the step being run (-1 before the first),
    /// and the count of items done and to do in that step. The overall percentage gives each step
    /// an equal share; without any step, it is the percentage of the counts alone.
    /// </summary>
    public class ProgressStats
    {
        /// <summary>
        /// Tells that the overall percentage changed, with its new whole value.
        /// </summary>
        public delegate void ChangeGeneralProgressionHandler(ProgressStats stats, int done);

        /// <summary>
        /// Raised, on the thread that moved the progress, each time the whole overall percentage
        /// changes.
        /// </summary>
        public event ChangeGeneralProgressionHandler ChangeGeneralProgression;

        readonly object _Sync = new object();
        readonly List<ProgressStep> _Steps = new List<ProgressStep>();
        int _CurrentStepIndex = -1;
        long _CurrentNbMade;
        long _CurrentNbToDo;
        int _LastPercent = 0;

        /// <summary>
        /// Set when the steps or the current step changed, so that a display rebuilds itself; the
        /// display clears it.
        /// </summary>
        public bool NeedInvalidate { get; set; }

        /// <summary>
        /// Parts of the current step that the main area shows, as given to
        /// <see cref="ChangeToStep(int, ProgressStep.Area)"/>.
        /// </summary>
        public ProgressStep.Area CurrentAreas { get; private set; }

        public int NbSteps
        {
            get { lock (_Sync) return _Steps.Count; }
        }

        public ProgressStep this[int index]
        {
            get { lock (_Sync) return _Steps[index]; }
        }

        /// <summary>
        /// The step being run, or null before the first step and after the last.
        /// </summary>
        public ProgressStep CurrentStep
        {
            get
            {
                lock (_Sync)
                    return (_CurrentStepIndex >= 0 && _CurrentStepIndex < _Steps.Count) ? _Steps[_CurrentStepIndex] : null;
            }
        }

        public int CurrentStepIndex
        {
            get { return _CurrentStepIndex; }
            set
            {
                lock (_Sync)
                {
                    _CurrentStepIndex = value;
                    NeedInvalidate = true;
                }
                OnProgress();
            }
        }

        public long CurrentNbMade
        {
            get { return _CurrentNbMade; }
            set
            {
                lock (_Sync)
                    _CurrentNbMade = value;
                OnProgress();
            }
        }

        public long CurrentNbToDo
        {
            get { return _CurrentNbToDo; }
            set
            {
                lock (_Sync)
                    _CurrentNbToDo = value;
                OnProgress();
            }
        }

        /// <summary>
        /// Overall progress in hundredths of a percent, 0 to 10000. A step with nothing to do
        /// counts as not started, and counts above the total as done.
        /// </summary>
        public int PrecisePercentMade
        {
            get
            {
                lock (_Sync)
                {
                    long step = 0;
                    if (_CurrentNbToDo > 0)
                        step = Math.Max(0, Math.Min(_CurrentNbMade, _CurrentNbToDo)) * 10000 / _CurrentNbToDo;
                    int nbSteps = _Steps.Count;
                    if (nbSteps == 0)
                        return (int)step;
                    if (_CurrentStepIndex < 0)
                        return 0;
                    if (_CurrentStepIndex >= nbSteps)
                        return 10000;
                    return (int)((_CurrentStepIndex * 10000L + step) / nbSteps);
                }
            }
        }

        /// <summary>
        /// Overall progress in whole percent, rounded down.
        /// </summary>
        public int PercentMade
        {
            get { return PrecisePercentMade / 100; }
        }

        /// <summary>
        /// Adds a step at the end of the list.
        /// </summary>
        /// <returns>The index of the new step</returns>
        public int AddStep(ProgressStep step)
        {
            lock (_Sync)
            {
                _Steps.Add(step);
                NeedInvalidate = true;
                return _Steps.Count - 1;
            }
        }

        /// <summary>
        /// Removes every step and goes back before the first one, with empty counts.
        /// </summary>
        public void ClearSteps()
        {
            lock (_Sync)
                _Steps.Clear();
            Reset();
        }

        /// <summary>
        /// Keeps the steps but goes back before the first one, with empty counts, as for a new
        /// run.
        /// </summary>
        public void Reset()
        {
            lock (_Sync)
            {
                _CurrentStepIndex = -1;
                _CurrentNbMade = 0;
                _CurrentNbToDo = 0;
                _LastPercent = 0;
                CurrentAreas = ProgressStep.Area.None;
                NeedInvalidate = true;
            }
        }

        /// <summary>
        /// Starts a step that has nbToDo items to do, none done yet.
        /// </summary>
        public void ChangeToStep(int stepIndex, long nbToDo)
        {
            lock (_Sync)
            {
                _CurrentStepIndex = stepIndex;
                _CurrentNbMade = 0;
                _CurrentNbToDo = nbToDo;
                NeedInvalidate = true;
            }
            OnProgress();
        }

        /// <summary>
        /// Starts a step whose items are not counted, and tells which of its parts the main area
        /// shows.
        /// </summary>
        public void ChangeToStep(int stepIndex, ProgressStep.Area areas)
        {
            lock (_Sync)
                CurrentAreas = areas;
            ChangeToStep(stepIndex, 0L);
        }

        void OnProgress()
        {
            int percent = PercentMade;
            lock (_Sync)
            {
                if (percent == _LastPercent)
                    return;
                _LastPercent = percent;
            }
            ChangeGeneralProgression?.Invoke(this, percent);
        }
    }
}
