using System;
using LoadResources;

namespace TemplateObjet.Progression
{
    /// <summary>
    /// One level of the step stack of a <see cref="ProgressTraitment"/>: what is being done
    /// (Name), how far it went (Step), and when it started. Dates are in UTC.
    /// </summary>
    public class LogProcessItem
    {
        /// <summary>
        /// What is being done, translated when shown.
        /// </summary>
        public LString Name { get; private set; }

        /// <summary>
        /// Where the work stands, empty until a progress is given.
        /// </summary>
        public LString Step { get; private set; } = LString.From("");

        /// <summary>
        /// When the item was pushed on the stack.
        /// </summary>
        public DateTime StartedDate { get; private set; } = DateTime.UtcNow;

        /// <summary>
        /// When this item last became the top of the stack again, after a nested step ended; the
        /// start date until then.
        /// </summary>
        public DateTime RejoinDate { get; set; }

        public LogProcessItem(LString name)
        {
            Name = name ?? LString.From("");
            RejoinDate = StartedDate;
        }

        public LogProcessItem(string name, params object[] args)
            : this(LString.From(name ?? "", args))
        {
        }

        /// <summary>
        /// Replaces the progress text, translated when shown.
        /// </summary>
        public void ChangeProgress(string stepName, params object[] stepArgs)
        {
            Step = LString.From(stepName ?? "", stepArgs);
        }

        /// <summary>
        /// Shows a count, for example "Lignes 25/200"; with no prefix only "25/200".
        /// </summary>
        public void ChangeProgress(long done, long todo, string prefix = null)
        {
            if (string.IsNullOrEmpty(prefix))
                Step = LString.From("{0}/{1}", done, todo);
            else
                Step = LString.From("{0} {1}/{2}", LoadPack.Translate(prefix), done, todo);
        }

        /// <summary>
        /// The name, followed by the progress in brackets when there is one.
        /// </summary>
        public override string ToString()
        {
            string step = Step.Translate();
            if (step == "")
                return Name.Translate();
            return Name.Translate() + " (" + step + ")";
        }
    }
}
