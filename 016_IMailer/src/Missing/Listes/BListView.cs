namespace Listes
{
    public partial class BListView
    {
        private int _Updates;

        /// <summary>
        /// Stops drawing the list until EndUpdate, while many rows change.
        /// </summary>
        public void BeginUpdate()
        {
            if (_Updates++ == 0)
                SuspendLayout();
        }

        public void EndUpdate()
        {
            if (_Updates > 0 && --_Updates == 0)
            {
                ResumeLayout();
                Invalidate();
            }
        }
    }
}
