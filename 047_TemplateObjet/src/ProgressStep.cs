using System;

namespace TemplateObjet
{
    /// <summary>
    /// One announced step of a traitment, shown in the list of steps of the progress window.
    /// </summary>
    public class ProgressStep
    {
        /// <summary>
        /// Parts of a step that the main area of the progress window shows.
        /// </summary>
        [Flags]
        public enum Area
        {
            None = 0,
            PrincipaTitle = 1,
            PrincipalExplain = 2,
        }

        /// <summary>
        /// Short name of the step.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Longer text shown under the title while the step runs; empty when there is none.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// True when the step counts its items, so that a percentage can be shown for it.
        /// </summary>
        public bool Quantifiable { get; set; }

        /// <summary>
        /// A quantifiable step without description.
        /// </summary>
        public ProgressStep(string title)
            : this(title, "", true)
        {
        }

        public ProgressStep(string title, string description, bool quantifiable)
        {
            Title = title ?? "";
            Description = description ?? "";
            Quantifiable = quantifiable;
        }

        public override string ToString()
        {
            return Title;
        }
    }
}
