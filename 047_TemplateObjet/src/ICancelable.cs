namespace TemplateObjet
{
    /// <summary>
    /// A work that can be asked to stop, by the user or by the system, and that checks for it at
    /// its own pace.
    /// </summary>
    public interface ICancelable
    {
        /// <summary>
        /// False when the user may not stop the work; the system still can.
        /// </summary>
        bool CanUserCancel { get; set; }

        /// <summary>
        /// Throws a <see cref="CancelException"/> once a cancel was asked.
        /// </summary>
        void CancelCheck();

        /// <summary>
        /// Asks the work to stop on behalf of the user.
        /// </summary>
        void UserCancel();

        /// <summary>
        /// Asks the work to stop on behalf of the system.
        /// </summary>
        void SystemCancel();

        /// <summary>
        /// Forgets a cancel that was asked, so the work can go on.
        /// </summary>
        void ResetCancel();
    }
}
