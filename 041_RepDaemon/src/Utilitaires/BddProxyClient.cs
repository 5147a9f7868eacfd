using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NetworkLayer.Utilitaires;
using TemplateObjet;
using RepGestionBase.Replication.Utilities;

namespace RepDaemon.Utilitaires
{
    public class BddProxyClient
    {
        private const string _UrlProxy = @"https://files.example";

        public static void SendSnapshot(ProgressTraitment UploadTraitment, System.Data.IDbConnection SqlConnection, string SnapshotFolder)
        {
            // Nothing is read or sent unless the whole snapshot passes its check, so a damaged
            // snapshot never reaches the relay.
            if (!BddSegSaver.CheckSnapshotIntegrity(SnapshotFolder)) {
                throw new Exception(LoadResources.LoadPack.Translate("Impossible de vérifier l'intégrité de la sauvegarde de la base de données !"));
            }
            // Every file in the folder is collected, including the md5 file.
            var Files = new List<string>(Directory.GetFiles(SnapshotFolder));
            // Les tri des fichiers de sauvegarde permet de les envoyer dans l'ordre:
            // un fichier de sauvegarde du restauré 0 ne peut pas être appliqué avant un fichier du restauré 0 
            // (le restauré peut n'être entre les deux soit on perd des données en refasant une sauvegarde sur une
            // restauration soit on refait la restauration complète) 
            Files.Sort(NaturalComparer.Comp);
            //
            // On recupère la liste des réplicateurs en mode normal
            //
            var repMap = new List<String>();
            var selectReplicators = new RepGestionSQL.SQLDirectReader(SqlConnection, "SELECT no_rep_replicateur FROM rep_replicateur WHERE quarantaine = 0 ORDER BY no_rep_replicateur");
            // The handler fills repMap while Execute runs, so repMap is complete only after the
            // call below.
            selectReplicators.DatasTraitment += delegate(RepGestionSQL.SQLDirectReader Reader, RepGestionSQL.SQLReaderResult SqlDataResult)
            {
                while (SqlDataResult.DataReader.Read())
                {
                    // A replicator number is added once even if the query returns it twice, so
                    // each gets one entry in the reps array.
                    if (!repMap.Contains( SqlDataResult.DataReader.GetString(0) )) {
                        repMap.Add( SqlDataResult.DataReader.GetString(0) );
                    }
                }
            };
            selectReplicators.Execute(UploadTraitment);
            // Sorting again with the natural comparer puts the numbers in the same order as the
            // files, e.g. 2 before 10.
            repMap.Sort(NaturalComparer.Comp);
            // 
            // On construit manuelle un fichier json pour les replicateurs car 
            // le processus de désérialisation C# du serveur est incomplet 
            // (mauvais typage des éléments dans les tableaux).
            //
            var repJson = new StringBuilder();
            repJson.Append("\"reps\":[");
            foreach (var noRep in repMap)
            {
                //
                // Serialisation du json représentant données filtrées pour le replicateur
                //
                var refFilter = new ReplicationFiltersConfig();
                refFilter.Load(UploadTraitment, SqlConnection, noRep);
                repJson.Append("{");
                // noRep is written without quotes, so it lands in the json as a number and must
                // hold only digits.
                repJson.Append("\"noRep\":" + noRep + ", ");
                repJson.Append("\"mags\":" + refFilter.MagasinsToJson());
                repJson.Append("}");
            }
            repJson.Append("]");
            // One client serves every upload; a failed upload throws and the remaining files are
            // not sent.
            var wc = new HttpClient();
            foreach (var file in Files) {
                var filename = Path.GetFileName(file);
                // The "md5" entry is skipped so only segment files are uploaded; it stays in the
                // folder for the integrity check above.
                if (filename == "md5") continue;
                // On transfère le fichier par proxy sans chiffement car la transmission d'un fichier pris
                // individuellement aprés la vérification du md5 du segment par le serveur n'a pas 
                // de valeur cryptographique et ne peut pas être faite sans une connaissance préalable de
                // la cle du serveur
                string url = _UrlProxy + "cequejeveuxlicence_id+passphrase???" ; 
                wc.UploadFile(url, file);
            }
        }

        public static void SendBackup(string BackupFile)
        {
            
        }

        public void SyncBinData()
        {
        }
    }
}
