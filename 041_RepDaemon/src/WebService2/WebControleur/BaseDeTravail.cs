/*
 * Defines a test page and API entry for the web controller. GetHead turns off the full-screen flag
 * before delegating to the base header. GetBody returns fixed HTML with two parts. The first is a
 * Kendo grid whose reads go to ConnecteurWebFrom.GetValuesBrowse with JSON output and server-side
 * paging, sorting and filtering, taking the total from response.count and the rows from
 * response.list. The second is a country form with a combo box filled from GetValuesValeurCombo.
 * GetInfo is an API method guarded by the LectureRights string; it echoes its argument.
 */
using System.Text;
using TemplateObjet.API;
using RepGestionBase;
using Npgsql;
using EmbeddedHttpServer.Core;
using System.Web.UI;
using System.Xml.Serialization;
using System.Security.Cryptography;
using EmbeddedHttpServer;
using WebServiceCore.API;
using Newtonsoft.Json;
using System.IO.Compression;
using Parametre;

namespace RepDaemon.WebService2.WebControleur
{
    /// <summary>
    /// <para lang="fr">L'API de test</para>
    /// <para lang="en">Test API</para>
    /// </summary>
    [PHCAPIDoc("L'API de test.")]
    public class BaseDeTravail : ConnecteurWebFrom, IPHCAPI
    {
        /// <summary>
        /// <para lang="fr">Page d'index</para>
        /// <para lang="en">Default index page </para>
        /// </summary>
        public const string NamePage = "basedetravail";

        /// <summary>
        /// Liste des droits liés a cette classe. 
        /// Par defaut, on permet la consultation. La modification peut ajouter d'autres droits (par exemple, charger). 
        /// </summary>
        private const string LectureRights = "droit:NoRightsNeeded";

        /// <summary>
        /// Génère le header des pages internes
        /// gère le HTML.BASE et les css + javascript du fichier code-behind + autre...
        /// </summary>
        /// <returns>Les nodes merge avec le haut page standard</returns>
        public override StringBuilder GetHead()
        {
            //On active le + petit que ETRAN
            EcranFull = false;
            // The flag is set first so that any use of it inside base.GetHead sees false; the base
            // result is returned unchanged.
            return base.GetHead();
        }


        /// <summary>
        /// Génère le body
        /// </summary>
        /// <param name="ContexteMetier">Le contexte lié a cette execution</param>
        /// <returns>Les nodes merge avec le corps de la page</returns>
        public override StringBuilder GetBody(ContexteMetier ContexteMetier)
        {
            // GetValuesBrowse
            return new StringBuilder(@"
<div class=""row"">
    <div class=""col-md-8"">
        <div id=""grid""></div>
       
        <script type=""text/javascript"">
                kendo.culture(""fr-FR"");
                $(document).ready(function () {
                    var crudServiceBaseUrl = ""https://demos.telerik.com/kendo-ui/service"",                        
                        dataSource = new kendo.data.DataSource({
                            transport: {
                                    read:
                                    {                                       
                                        url: appelApi + ""ConnecteurWebFrom.GetValuesBrowse?guid="" + encodeURIComponent(""{18610E8A-30F9-48ED-BA4B-3A6F3F21ABE0}"")+ ""&output=json"",
                                        dataType: ""json"",
                                       
                                    },
                                    update:
                                    {
                                        url: crudServiceBaseUrl + ""/Products/Update"",
                                                        dataType: ""jsonp""
                                    },
                                    destroy:
                                    {
                                        url: crudServiceBaseUrl + ""/Products/Destroy"",
                                                        dataType: ""jsonp""
                                    },
                                    create:
                                    {
                                        url: crudServiceBaseUrl + ""/Products/Create"",
                                                        dataType: ""jsonp""
                                    },
                                    parameterMap: function (data, type) {
                                        if (type == ""read"") {
                                            // send take as ""$top"" and skip as ""$skip""
                                            return {
                                             
                                              dataCommande: kendo.stringify(data)
                                            }
           
                                        }
                                    }
                                },                         
                            pageSize: 20,
                            type: ""json"",
                            batch: true,
                            serverPaging: true,
                            serverSorting: true,
                            //offlineStorage: false,
                            serverFiltering: true,
                            sort: [ 
                                { field: ""pays"", dir: ""asc"" },
                                { field: ""province"", dir: ""asc"" },
                                ],
                            schema:
                            {
                                total: function(response) {
                                    return response.count;
                                },
                                data: function(response) {
                                    return response.list; 
                                },
                                model:
                                {
                                    id: ""no_pays"",
                                    fields:
                                    {
                                        no_pays: { editable: false, nullable: true, type: ""number"" },
                                        pays: { validation: { required: true } , type: ""string""},
                                        province: { validation: { required: false } , type: ""string""}, 
                                        t_lastmodif: { editable: false , type: ""date""}, 
                                    }
                                },
                                
                            }
                    });

                    $(""#grid"").kendoGrid({
                        dataSource: dataSource,
                        height: 550,
                        sortable: true,
                        resizable: true,
                        reorderable: true,
                        persistSelection: true,
                        navigatable: true,
                        selectable:""selectable"",
                        scrollable:
                        {
                            endless: true,
                            //virtual: true,
                        },
                        pageable:
                        {
                            refresh: true,
                            numeric: false,
                            previousNext: false
                        },
                        filterable: {
                            mode: ""row""
                        },
                        sortable: {
                            mode: ""multiple"",
                            allowUnsort: true,
                            showIndexes: true
                        },
                        //editable: ""inline"",
                        //toolbar: [""create""],
                        columns: [
                          
                            { field: ""pays"", title: ""Nom des pays"", width: 150, filterable: {
                                cell: {
                                    //operator: ""contains"",
                                    //suggestionOperator: ""contains""
                                    }
                                }
                            },
                            { field: ""province"", title: ""Province"", width: 150, filterable: {
                                cell: {
                                    operator: ""contains"",
                                    suggestionOperator: ""contains""
                                    }
                                } }, 
                            { field: ""t_lastmodif"", title: ""Date de modification"", width: 150, format: ""{0:d}"", /*sortable: false, */},                                 
                            ]
                    });
                });
            </script>

    </div>        
    <div class=""col-md-4"" >
        <div class=""row"" >
            <h2  class="""">
               Pays
            </h2>
            <div class=""col-lg-12"" >
                <form class=""form-horizontal"">
                    <div class=""row form-group"">
                        <label for=""inputPays"">Nom</label>
                        <input id=""inputPays"" type=""text"" class=""k-textbox"" style=""width: 100%;""/>
                    </div>   
                    <div class=""row form-group"">
                        <label for=""inputProvince"">Province, Etat</label>
                        <input id=""inputProvince"" type=""text"" class=""k-textbox"" style=""width: 100%;""/>
                    </div>   
                    <div class=""row form-group"">
                        <label for=""inputFormat"">Format d'affichage associé à ce pays</label>
                        <input id=""inputFormat"" style=""width: 100%;""/>  
                        <script type=""text/javascript"">
                            $(document).ready(function() {
                                $(""#inputFormat"").kendoComboBox({
                                    index: 0,
                                    dataTextField: ""Name"",
                                    dataValueField: ""ID"",
                                    dataSource: {
                                        transport: {
                                            read:
                                            {
                                                dataType: ""json"",
                                                url: appelApi + ""ConnecteurWebFrom.GetValuesValeurCombo?type=langue&donnees=systemcodesiso&output=json"",
                                            }
                                        }
                                    }
                                });
                            });
                        </script>      
                    </div>
                    <fieldset class=""row"" >
                        <legend class=""col-lg-12"">
                           ISO3166
                        </legend>
                        <div class=""col-lg-12"">
                            <div class=""col-md-4"">    
                                <div class=""form-group"">               
                                    <label for=""inputn1"">n1</label>
                                    <input id=""inputn1"" type=""text"" class=""k-textbox"" style=""width: 100%;""/>        
                                </div>
                            </div>
                            <div class=""col-md-4"">   
                                <div class=""form-group"">               
                                    <label for=""inputa2"">a2</label>
                                    <input id=""inputa2"" type=""text"" class=""k-textbox"" style=""width: 100%;""/>        
                                </div>
                            </div>
                            <div class=""col-md-4""> 
                                <div class=""form-group"">               
                                    <label for=""inputa3"">a3</label>
                                    <input id=""inputa3"" type=""text"" class=""k-textbox"" style=""width: 100%;""/>        
                                </div>
                            </div>
                            </div>
                    </fieldset>
                    <div class=""row form-group"">
                        <label for=""inputIndicatif"">Indicatif international (+xx)</label>
                        <input id=""inputIndicatif"" type=""text"" class=""k-textbox"" style=""width: 100%;""/>        
                    </div>
                    
                     <div class=""row form-group"">
                       
                        <input id=""dateinput"" style=""width: 100 % "" />  
                        <script type=""text/javascript"">
                            
                            $(document).ready(function() {
                                 $(""#dateinput"").kendoDateInput();
                            });   
                        </script>
                    </div>
                </form>                    
            </div>
        </div>    
    </div>
</div>
<style type=""text / css"">
    .customer - photo {
        display: inline - block;
            width: 32px;
            height: 32px;
            border - radius: 50 %;
            background - size: 32px 35px;
            background - position: center center;
            vertical - align: middle;
            line - height: 32px;
            box - shadow: inset 0 0 1px #999, inset 0 0 10px rgba(0,0,0,.2);
        margin-left: 5px;
        }

    .customer-name {
        display: inline-block;
        vertical-align: middle;
        line-height: 32px;
        padding-left: 3px;
    }
</style>

");
        }




        /// <summary>
        /// <para lang="fr">Doc : Test</para>
        /// <para lang="en">Doc : check value</para>
        /// </summary>
        /// <param name="ContexteMetier">Le Contexte lié à l'execution</param>
        /// <param name="valeur">Une valeur</param>
        /// <para lang="fr">retourne la valeur</para>
        /// <para lang="en">return the value</para>
        [PHCAPI(LectureRights), PHCAPIMethodDoc("Test d'appel ajax", null, "retourne la valeur")]
        public static long GetInfo(ContexteMetier ContexteMetier, 
            [PHCAPIParamDoc("Information")]long valeur)
        {
            // The context argument is not used; the value comes back as given, so a call with 42
            // returns 42.
            return valeur;
        }
    }
}
