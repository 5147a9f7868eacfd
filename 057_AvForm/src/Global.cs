namespace AvForm
{
    /// <summary>
    /// Values shared by the program's windows.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// Icon shown in the corner of an alert window.
        /// </summary>
        public enum IconType
        {
            None,
        }
    }
}
