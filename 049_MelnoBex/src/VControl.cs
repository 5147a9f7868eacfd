using System;
namespace MelnoBex
{
    #region Interfaces Controles

    /// <summary>
    /// Contrôle ayant la possibilité de recevoir une information externe pour la modification du controle.
    /// </summary>
    public interface IHotModifiableCtrl
    {
        /// <summary>
        /// Evenement généré quand la donnée du controle est modifiée.
        /// </summary>
        event EventHandler DataChanged;
        /// <summary>
        /// Sélectionne la partie du controle ayant une information à corriger
        /// </summary>
        void SelectToCorrect();
        /// <summary>
        /// Génère l'evenement DataChanged.
        /// </summary>
        void OnDataChanged();
    }

    /// <summary>
    /// Controle n'ayant pas la possibilité de recevoir une information externe pour la modification du controle, car sa valeur peut être modifiée à tout moment.
    /// </summary>
    public interface INonHotModifiableCtrl
    {
        /// <summary>
        /// Evenement généré quand la donnée du controle est validée.
        /// </summary>
        event EventHandler Validated;
    }
    #endregion

    #region Interfaces FlowPanels
    /// <summary>
    /// FlowLayoutPanels ou TableLayoutPanels
    /// </summary>
    public interface IFlowPanels
    {
        /// <summary>
        /// Largeur minimum en nb de contrôles
        /// </summary>
        int MinWidth { get; set; }
        /// <summary>
        /// Position de liste du dernier contrôle => Usage logiciel
        /// </summary>
        int ListPos { get; set; }
    }

    #endregion

    /// <summary>
    /// ImageList pour les boutons de liste
    /// </summary>
    public interface IListBouton
    {
        /// <summary>
        /// Members match Control and Button, so a button can satisfy this interface with its
        /// existing members.
        /// </summary>
        bool Enabled { get; set; }

        string Text { get; set; }

        /// <summary>
        /// Index de l'image dans l'ImageList
        /// </summary>
        int ImageIndex { get; set; }

        /// <summary>
        /// ImageList
        /// </summary>
        System.Windows.Forms.ImageList ImageList { get; }

        /// <summary>
        /// Image (transiant)
        /// </summary>
        System.Drawing.Image Image { get; }

        /// <summary>
        /// Image sur la base de nom
        /// </summary>
        string ImageFromIconPack { get; }

        /// <summary>
        /// Raised by a user click or by PerformClick.
        /// </summary>
        event EventHandler Click;

        void PerformClick();
    }

    /// <summary>
    /// Automatic zoom: FitAll fits the whole content, FitWidth fits the width only.
    /// </summary>
    public enum EnumAutoZoomMode
    {
        /// <summary>
        /// Whole content visible.
        /// </summary>
        FitAll,
        /// <summary>
        /// Width only.
        /// </summary>
        FitWidth,
    }

    #region Tri
    /// <summary>
    /// Type de Tri
    /// </summary>
    public enum TypeTriEnum
    {
        /// <summary>
        /// Pas de tri
        /// </summary>
        Aucun,
        /// <summary>
        /// Tri par Valeur Croissante
        /// </summary>
        ValeurAsc,
        /// <summary>
        /// Tri par Valeur Décroissante
        /// </summary>
        ValeurDesc,
        /// <summary>
        /// Tri par libellé Croissante
        /// </summary>
        LibelleAsc,
        /// <summary>
        /// Tri par libellé décroissante
        /// </summary>
        LibelleDesc,
        /// <summary>
        /// Tri par valeur en texte croissante
        /// </summary>
        ValeurTextAsc,
        /// <summary>
        /// Tri par valeur en texte décroissante
        /// </summary>
        ValeurTextDesc,
    }
    #endregion

    #region PanelEx
    ////////////////////////////PanelEx

    /// <summary>
    /// Enumerate défini l'aspect du panel
    /// </summary>
    public enum PanelExStyle
    {
        /// <summary>
        /// Normal
        /// </summary>
        Normal = 0,
        /// <summary>
        /// LightRaise
        /// </summary>
        LightRaise = 1,
        /// <summary>
        /// WARN
        /// </summary>
        Warn = 2,
        /// <summary>
        /// LightDown
        /// </summary>
        LightDown = 3,
        /// <summary>
        /// XP
        /// </summary>
        XP = 4
    }
    #endregion

    /// <summary>
    /// Alignement Vertical ou Horizontal pour les listes de contrôles
    /// </summary>
    public enum VerHorAlignment
    {
        /// <summary>
        /// Verticale
        /// </summary>
        Verticale,
        /// <summary>
        /// Horizontale
        /// </summary>
        Horizontal
    }

    /// <summary>
    /// Alignement de l'image
    /// </summary>
    public enum HorizontalImageAlignment
    {
        /// <summary>
        /// Gauche
        /// </summary>
        Left = 0,
        /// <summary>
        /// Droite
        /// </summary>
        Right = 4096
    }
}
