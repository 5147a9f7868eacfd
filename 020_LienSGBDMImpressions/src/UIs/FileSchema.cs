using System.ComponentModel;

namespace LienSGBDM.UIs
{
    /// <summary>
    /// Schéma d'une table liée à une fenêtre : names the table whose rows the window's controls
    /// show and edit.
    /// </summary>
    [ToolboxItem(true)]
    public class FileSchema : Component
    {
        public FileSchema()
        {
        }

        public FileSchema(IContainer Container) : this()
        {
            Container?.Add(this);
        }

        /// <summary>
        /// Name of the table, "" until it is given.
        /// </summary>
        [DefaultValue("")]
        public string Table { get; set; } = "";
    }
}
