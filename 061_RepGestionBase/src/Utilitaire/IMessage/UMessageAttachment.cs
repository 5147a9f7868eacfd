using System;
using System.IO;

namespace RepGestionBase.Utilitaire.IMessage
{
    /// <summary>
    /// Pièce jointe d'un message interne : son nom et son contenu, lu à la création (le fichier
    /// d'origine peut être supprimé ensuite).
    /// </summary>
    [Serializable]
    public class UMessageAttachment
    {
        /// <summary>
        /// Nom de la pièce jointe, tel que le destinataire le voit.
        /// </summary>
        public string Name;

        public byte[] Content;

        /// <summary>
        /// La pièce jointe faite du contenu d'un fichier, sous le nom donné (celui du fichier si
        /// null ou vide).
        /// </summary>
        public static UMessageAttachment CreateFromFile(string fileName, string name)
        {
            return new UMessageAttachment
            {
                Name = string.IsNullOrEmpty(name) ? Path.GetFileName(fileName) : name,
                Content = File.ReadAllBytes(fileName),
            };
        }
    }
}
