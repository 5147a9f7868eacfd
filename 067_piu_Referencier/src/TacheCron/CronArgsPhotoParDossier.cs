using NetworkLayer.Utilitaires;
using norroZo.Utilitaire;
using TemplateObjet;

namespace piu_Referencier.TacheCron
{
    /// <summary>
    /// Options of the task that imports photos from a server folder: the server (URL) and the
    /// files it takes (NameFiles), how a file name gives the model and its levels (FormeNom,
    /// e.g. "&lt;Modele&gt;-&lt;Niveau1&gt;*.jpg") or a barcode (FormeCode), the kind of media,
    /// and what is done with photos already there and with the files once read.
    /// </summary>
    public class CronArgsPhotoParDossier : SerializableXml<CronArgsPhotoParDossier>
    {
        public VNWURL URL = new VNWURL();
        public string NameFiles = "";
        public string FormeNom = "";
        public string FormeCode = "";
        public bool Modifier;
        public bool DeleteServeur;
        public bool NonReTelechargement;
        public TypeMedia TypeMedia = TypeMedia.PHOTO;
    }
}
