using EmbeddedHttpServer.Core;
using EmbeddedHttpServer.Exceptions;
using RepGestionBase;
using RepGestionSQL;
using System;
using System.ComponentModel;
using System.Net;
using TemplateObjet;
using TemplateObjet.API;
using WebServiceCore.API;

namespace RepDaemon.WebService2.CoreAPI {
    /// <summary>
    /// L'API Process permet de contrôler tout ce qui est relatif aux traitements du système
    /// </summary>
    [PHCAPIDoc("L'API Process permet de contrôler tout ce qui est relatif aux traitements du système")]
    public class Process : IPHCAPI {

        /// <summary>
        /// Progression d'un traitement
        /// </summary>
        public class Progress {
            /// <summary>
            /// Progression totale
            /// </summary>
            [Description("Progression totale")]
            public int ProgressionTotale;
            /// <summary>
            /// Numero d'étape
            /// </summary>
            [Description("Numéro de l'étape")]
            public int NoEtape;
            /// <summary>
            /// Nombre d'étapes
            /// </summary>
            [Description("Nombre d'étape")]
            public int NbEtapes;
            /// <summary>
            /// Titre de la tâche
            /// </summary>
            [Description("Etape en cours")]
            public string TitreEtape = "";
            /// <summary>
            /// Description de la tâche
            /// </summary>
            [Description("Description de l'étape en cours")]
            public string DescriptionEtape = "";
            /// <summary>
            /// Nombre dans cette tache
            /// </summary>
            [Description("Nombre d'éléments à traiter pour cette étape")]
            public long EtapeNbAFaire;
            /// <summary>
            /// Nombre d'actions effectuées
            /// </summary>
            [Description("Nombre d'éléments fait pour cette étape")]
            public long EtapeNbFait;
            /// <summary>
            /// Progression pour cette tache
            /// </summary>
            [Description("Pourcentage de progression de l'étape en cours")]
            public int ProgressionEtape;
            /// <summary>
            /// Vrai si le pourcentage est valide
            /// </summary>
            [Description("Vrai si le pourcentage fourni est valide")]
            public bool Quantifiable;
        }

        /// <summary>
        /// Renvoi la progression de n'importe quel traitement
        /// </summary>
        [PHCAPI("ID")]
        [PHCAPIMethodDoc("Renvoi la progression d'un traitement particulier en fonction de son nom")]
        public Progress GetProgress(RepDaemon daemon, [PHCAPIParamDoc("Nom du processus")] string process_name) {
            ProgressTraitment p = null;
            ulong pId;
            // A process name that is not numeric, or whose number matches no running task, gets
            // the same 404 response.
            if (ulong.TryParse(process_name, out pId)) {
                p = ProgressTraitment.Search(pId);
            }
            if (p == null) {
                throw new HttpErrorException(HttpStatusCode.NotFound, null, true);
            }

            // Stats is read once into a local variable, so every figure below comes from the same
            // snapshot, even while the task moves on.
            ProgressStats stats = p.Stats;
            Progress result = new Progress();
            result.ProgressionTotale = stats.PercentMade;
            result.NoEtape = stats.CurrentStepIndex;
            result.NbEtapes = stats.NbSteps;
            result.EtapeNbAFaire = stats.CurrentNbToDo;
            // A step with nothing to do counts as 1, which avoids a division by zero. For example,
            // 0 to do and 0 done gives 0%, while 50 done out of 200 gives 25%.
            if (result.EtapeNbAFaire < 1) {
                result.EtapeNbAFaire = 1;
            }
            result.EtapeNbFait = stats.CurrentNbMade;
            // The multiplication is done in long before the division, so large counts do not
            // overflow, and the integer result is rounded down (for example, 199/200 gives 99).
            result.ProgressionEtape = (int)((result.EtapeNbFait * 100) / result.EtapeNbAFaire);

            // Before the first step (index -1) or once CurrentStepIndex reaches NbSteps, there is
            // no current step to index: the title and description stay empty and Quantifiable
            // stays false.
            ProgressStep cur = (result.NoEtape >= 0 && result.NoEtape < stats.NbSteps) ? stats[result.NoEtape] : null;
            if (cur != null) {
                result.TitreEtape = cur.Title;
                result.DescriptionEtape = cur.Description;
                result.Quantifiable = cur.Quantifiable;
            }

            return result;
        }
    }
}
