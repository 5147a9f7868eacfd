/*
 * Renders a full-screen Kendo UI browse page that lists records with optional photos, either as a
 * sortable grid or as a paged tile view. GetBody reads a JSON ComAPIBrowser from the request or
 * builds a default one, then finds the ParamsBrowse for its GUID. It sets the shared fields
 * (widget expressions, flags and the sizes from CalculTaille) before any builder runs, because
 * every builder reads them. It then joins markup, the context menu, hidden command divs,
 * templates, scripts and CSS. The generated script reports user actions to the host by setting
 * document.title to command strings and by writing HTML comments into hidden divs, and it loads
 * data and filters from ConnecteurWebFrom API URLs keyed by the browse GUID.
 */
using EmbeddedHttpServer;
using RepCommon;
using RepGestionBase;
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Windows.Forms;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace RepDaemon.WebService2.WebControleur

{
    /// <summary>
    /// Exposes the page through the PHC API attributes, documented as a list with photos.
    /// </summary>
    [WebServiceCore.API.PHCAPI(null, null, true)]
    [WebServiceCore.API.PHCAPIDoc("Liste avec photo", null)]
    public class FichePhoto : ConnecteurWebFrom, WebServiceCore.API.IPHCAPI
    {
        /// <summary>
        /// Public page name for this controller.
        /// </summary>
        public const string NamePage = "fichephoto";
        /// <summary>
        /// JavaScript expression that returns the active Kendo widget. GetBody sets it, and the
        /// builders substitute it as {0} into most generated functions.
        /// </summary>
        string _Variableliste = "";
        /// <summary>
        /// JavaScript expression for the element that holds keyboard focus inside the widget. The
        /// arrow-key handlers read it to find the row or tile to reselect.
        /// </summary>
        string _VariablelisteActive = "";
        /// <summary>
        /// Element tag, "tr" in the grid or "div" in the tile view, used to build data-uid
        /// selectors when the script selects items.
        /// </summary>
        string _blockSelect = "";
        /// <summary>
        /// Browse definition found by GUID in GetBody. It supplies the columns, templates, CSS,
        /// search fields and filters for every builder.
        /// </summary>
        ParamsBrowse _Paramsbrowse;
        const string LectureRights = "droit:NoRightsNeeded";
        /// <summary>
        /// Client state sent by the caller: view index, size, photo settings, selection, SQL
        /// filter, GUID and profile.
        /// </summary>
        ComAPIBrowser _ComApi;

        /// <summary>
        /// Default page size. CalculTaille always overwrites it before the data source is written.
        /// </summary>
        int _pageSize = 14;
        /// <summary>
        /// Photo edge in pixels, set by CalculTaille: 64 up to 1024, or 0 in the grid when photos
        /// are hidden.
        /// </summary>
        int _taillephoto;

        /// <summary>
        /// Height in pixels of the grid or tile area. CalculTaille derives it from the client
        /// height.
        /// </summary>
        int _taillelisteh = 600;

        /// <summary>
        /// Tile width in pixels. CalculTaille recomputes it, and it ends at 0 in the grid layout.
        /// </summary>
        int _tailleblockW = 240;
        /// <summary>
        /// Tile or grid row height in pixels, recomputed by CalculTaille.
        /// </summary>
        int _tailleblockH = 65;

        /// <summary>
        /// True when the SQL filter lacks the quarantine exclusion. It turns on strike-through of
        /// quarantined rows in the grid.
        /// </summary>
        bool _isquarantaine = false;
        /// <summary>
        /// True when a quarantine or explicit filter is active. It enables the clear-filter button,
        /// draws the red border and removes 2 pixels in CalculTaille.
        /// </summary>
        bool _isfiltre = false;

        /// <summary>
        /// Builds the context menu list. Each li id here must match a case of the select switch in
        /// initMenu, which turns the choice into a document.title command.
        /// </summary>
        string MenuContextuel()
        {
            StringBuilder Result = new StringBuilder(@"
<ul id=""menu"">
    <li id = ""refresh"">
        <span class=""k-icon k-i-refresh""></span>Rafraichit la liste de <span id=""nbitems"" class=""label label-info"">0</span> élément(s)  
    </li>
    
    ");
            Result.Append(@"    <li id = ""selectall""><span class=""k-icon k-i-filter-add-expression""></span>Tous sélectionner</li>");
            Result.Append(@"    <li id = ""deselectall""><span class=""k-icon k-i-cancel-outline""></span>Tous désélectionner</li>");

            // The model-related actions appear only when the browse's No_Reference contains
            // "no_critmod".
            if (_Paramsbrowse.No_Reference.IndexOf("no_critmod") >= 0)
            {
                Result.Append(@"    <li class=""k-separator""></li>");

                Result.Append(@"    <li id = ""fiche1"">Voir le modèle dans la fiche stock / photo...en cours</li>");
                Result.Append(@"    <li class=""k-separator""></li>");
                Result.Append(@"    <li id = ""newfiche1"">Voir le modèle dans une nouvelle fiche stock</li>");
                Result.Append(@"    <li id = ""newfiche2"">Voir le modèle dans une nouvelle fiche photo</li>");
                Result.Append(@"    <li class=""k-separator""></li>");
                Result.Append(@"    <li id = ""gencods"">Saisie des gencods du modèle</li>");
                // The alert-stock entry is left out when the client is a till (IsCaisse).
                // menuEnable on "#alerte" then finds nothing to toggle.
                if (!_ComApi.IsCaisse)
                {
                    Result.Append(@"    <li id = ""alerte"">Saisie des stocks d'alerte du modèle</li>");
                }
                Result.Append(@"    <li class=""k-separator""></li>");
            }

            // The default-configuration item makes the script clear the stored sort and column
            // layout before it requests a refresh.
            Result.Append(@"    <li id = ""reloaddefaut""><span class=""k-icon k-i-sort-clear""></span>Configuration par défaut</li>");

            Result.Append(@"</ul>");
            return Result.ToString();
        }

        /// <summary>
        /// Hidden divs that form a command channel with the host. The script writes HTML comments
        /// carrying URL-encoded data into idselect and iditems. The host can click the other divs
        /// to run refreshparid, refreshauto or itemsaction.
        /// </summary>
        string CommandParID()
        {
            return $@"
<div id = ""idselect""></div>
<div id = ""iditems""></div>
<div id = ""idrefresh"" onclick=""refreshparid()""></div>
<div id = ""idrefreshauto"" onclick=""refreshauto()""></div>
<div id = ""iditemsaction"" onclick=""itemsaction()""></div>
<div id = ""idselectaction"" onclick=""idselectaction()""></div>
            ";
        }

        /// <summary>
        /// Declares the global script state shared by the generated functions. noselect holds the
        /// preselected IDs, formatted by StringSQL.GenerationIN inside an array literal, or an
        /// empty array when NoSelection is empty.
        /// </summary>
        string Variable()
        {
            // Doubled braces in the interpolated string emit a literal {} for selectedOrders,
            // which maps selected no_reference values to true.
            return $@"
var initselect = true;
var noselect = [{(_ComApi.NoSelection.Length > 0 ?  StringSQL.GenerationIN(_ComApi.NoSelection) : "")}];
var initetat = false; 
var cptItems = 0; 
var ischange = false;
var selectedOrders = {{}};
var multiselectKey = false;
                ";
        }

        /// <summary>
        /// Emits the script functions shared by both layouts. AppendFormat fills {0} with the
        /// widget expression and {1} with the row tag, so every literal JavaScript brace is
        /// doubled.
        /// </summary>
        StringBuilder Fonctions()
        {

#pragma warning disable CA1307 // Specify StringComparison
            StringBuilder Result = new StringBuilder();
            // refreshlist re-reads the server data source and redraws. The filter ajax callbacks
            // use it.
            Result.AppendFormat(@"
function refreshlist() {{
    {0}.dataSource.read();
    {0}.refresh();
}};", _Variableliste);

            // setselect rebuilds the selection from IDs. For IDs 12 and 15 on the current page it
            // builds "tr[data-uid='u1'],tr[data-uid='u2']," and drops the trailing comma before
            // grid.select. IDs that are not on the page still go into selectedOrders. With no IDs
            // it selects the first row and sets ischange so that dataBound reports it through
            // onChange. Any error is swallowed.
            Result.AppendFormat(@"
function setselect(nos)
{{
    try
    {{  
        var grid = {0};          
        var chaine = '';
        ischange = false;
        selectedOrders = {{}};
        if (nos !== undefined && nos.length > 0)
        {{
            nos.forEach(function(element) {{
                var eleme = grid.dataSource.get(element);
                if (eleme !== undefined)
                {{
                    var uid = eleme.uid;
                    chaine += ""{1}[data-uid='"" + uid + ""'],"" ;                                      
                }}
                 selectedOrders[element] = true; 
            }});
        }}
        else
        {{
            var data = grid.dataSource.data();
            if (data.length > 0)
            {{
                if (data[0] !== undefined)
                {{
                    var uid = data[0].uid;
                    chaine += ""{1}[data-uid='"" + uid + ""'],"" ;
                    ischange = true;
                    selectedOrders[data[0].no_reference] = true;
                }}
            }}
        }};
        grid.clearSelection();
        if (chaine.length > 2)
        {{
            grid.select(chaine.substring(0, chaine.length - 1));
        }}
    }}
    catch (e)
    {{
            
    }}
}};", _Variableliste, _blockSelect);

            // onChange keeps selectedOrders in line with the visible rows. Without Shift or Ctrl
            // it first clears the set, so only the current page's selection survives. It returns
            // at once while initselect is false, which is how programmatic selection in dataBound
            // is ignored. It publishes the joined IDs in #idselect and signals onSelected.
            Result.AppendFormat(@"
function onChange(e) {{
    if (!initselect) return;
    var grid = {0};     
    var data = grid.dataSource;
    var items = grid.items();
    if (!multiselectKey)
        selectedOrders = {{}};
    items.each(function (idx, row) {{
            var idValue = data.getByUid(row.dataset.uid).get(""no_reference"");
            if (row.className.indexOf(""k-state-selected"") >= 0) {{
              selectedOrders[idValue] = true;
            }} else if (selectedOrders[idValue]) {{
              delete selectedOrders[idValue];
            }}
        }});
    noselect = Object.keys(selectedOrders);
    $(""#idselect"").html('<!--' + 'onSelected?index='+encodeURIComponent(noselect.join("", "")) + '& -->');
    document.title = 'onSelected';
}};", _Variableliste);

            // Sends the slider position, 0 to 5, to the host as an onTaillePhoto title command.
            Result.AppendFormat(@"
function updateValue() {{
    document.title = 'onTaillePhoto?taille='+$(""#gauge-taillephoto"").val();
}}", _Variableliste);

            // Promise-based delay helper.
            Result.AppendFormat(@"
function sleep (time) {{
    return new Promise((resolve) => setTimeout(resolve, time));
}}", _Variableliste);
            // refreshauto reloads the list and moves a single selection to a neighbour. With one
            // row selected at index 3 of 10, data[4] is chosen. If the selected row is last, the
            // previous row is chosen. With none or several rows selected, no reselection happens.
            Result.AppendFormat(@"
function refreshauto() {{
    var max1 = 0;
    var grid = {0};
    var data = grid.dataSource.view();
    var cpt = 0;
    $.map(grid.select(), function(item) {{
            max1 = $(item).index();
            cpt++;
        }});
    var noOneSelect;
    if (data.length > max1 + 1 && cpt == 1)
    {{
         noOneSelect = data[max1 + 1].no_reference;
    }} else if (cpt == 1 && max1 > 0)
    {{
        noOneSelect = data[max1 - 1].no_reference;
    }}
          
    grid.dataSource.read();
    grid.refresh();
    if (noOneSelect !== undefined)
    {{
        grid.clearSelection();
        var eleme = grid.dataSource.get(noOneSelect);
        var uid = eleme.uid;
        var chaine = ""{1}[data-uid='"" + uid + ""']"" ;
        grid.select(chaine);
    }}
}};", _Variableliste, _blockSelect);
            // refreshparid is the handler behind the hidden #idrefresh div. It does the same
            // reload as refreshlist.
            Result.AppendFormat(@"
function refreshparid() {{
    {0}.dataSource.read();
    {0}.refresh();
}};", _Variableliste);
            // itemsaction serialises the data items of the selected rows with kendo.stringify and
            // writes them URL-encoded into the #iditems comment.
            Result.AppendFormat(@"
function itemsaction() {{
    var grid = {0};
    var data = grid.dataSource.view();
    var items = $.map(grid.select(), function(item) {{
            return data[$(item).index()];
        }});
    $(""#iditems"").html('<!-- items=' + encodeURIComponent(kendo.stringify(items)) + '& -->');
}};", _Variableliste);

            // sauveetat saves width, hidden flag and order position (intcol) per column field
            // under storageCol, plus the current sort. For columns A,B,C with newIndex 2 and
            // oldIndex 0 it gives A=2, B=0, C=1. A newIndex of 0 is falsy, so it numbers the
            // columns in their current order. It does nothing until loadetat has set initetat.
            Result.AppendFormat(@"
function sauveetat(newIndex, oldIndex) {{
    if (!initetat) return;
    var grid = $(""#grid"").data(""kendoGrid"");
    var col = {{}};
    var cpt = 0;
    var cptcolonne = 0;
    grid.columns.forEach(function(element) {{
        col[element.field] = {{}};
        if (element.width)
            col[element.field][""width""] = element.width;
        if (element.hidden !== undefined)
            col[element.field][""hidden""] = element.hidden;
        if (newIndex)
        {{
            if (cptcolonne == oldIndex)
            {{
                col[element.field][""intcol""] = newIndex;
            }}
            else if (cptcolonne == newIndex)
            {{
                col[element.field][""intcol""] = cpt;
                cpt+= 2;
            }}
            else
            {{
                col[element.field][""intcol""] = cpt;
                cpt++;
            }}
            cptcolonne++;
        }}
        else
        {{
            col[element.field][""intcol""] = cpt;
            cpt++;
        }}
    }});
    localStorage[storageCol] = kendo.stringify(col);
    var sortindex = kendo.stringify(grid.dataSource.sort());
    localStorage[storageSort] = sortindex; 
}};");

            // sauveorder saves the sort the grid is about to apply: other fields keep their
            // entries, and the clicked field is removed and added again at the end unless its
            // direction is undefined, which is an unsort.
            Result.AppendFormat(@"
function sauveorder(e) {{
    var grid = $(""#grid"").data(""kendoGrid"");
    var st = [];
    var cpt = 0;
    grid.dataSource.sort().forEach(function(element) {{
        if(element.field != e.sort.field)
        {{
            st[cpt++] = element;
        }}                
    }});   
    if (e.sort.dir !== undefined)
    {{
        st[cpt++] = e.sort;
    }}
    var sortindex = kendo.stringify(st);
    localStorage[storageSort] = sortindex; 
}};");

            // loadetat restores the saved columns and sort. initetat stays false meanwhile, so the
            // hide, show and reorder events it fires do not overwrite storage. The photo column's
            // visibility always follows AffichePhoto ({1}), not the stored flag. Columns are
            // reordered by ascending saved intcol. A missing or bad entry throws, and the catch
            // leaves the remaining defaults in place.
            Result.AppendFormat(@"
function loadetat() {{
    initetat = false;
    try
    {{        
        var grid = $(""#grid"").data(""kendoGrid"");
       var options = JSON.parse(localStorage[storageCol]);
        if (options)
        {{ 
            var col = [];
            var cpt = 0;
            grid.columns.forEach(function(element) {{
                if (options[element.field])
                {{                               
                    if (element.field == ""{0}"")
                    {{
                            grid.{1}(element.field);
                    }}
                    else if (options[element.field][""hidden""] !== undefined)
                    {{
                        if (options[element.field][""hidden""])
                            grid.hideColumn(element.field);
                        else
                            grid.showColumn(element.field);
                    }}
                    else
                    {{
                        grid.showColumn(element.field);
                    }}   
                }}
                col[cpt] = {{}};
                col[cpt][""f""] = cpt;
                col[cpt][""c""] = options[element.field][""intcol""];
                col[cpt][""l""] = element;
                                                     
                cpt++;
            }});
            col.sort(function(a,b) {{
                return a[""c""] - b[""c""];
            }});
            cpt=0;
            col.forEach(function(element) {{
                if(element[""c""] !== undefined)
                {{
                    grid.reorderColumn(element[""c""], element[""l""], element[""f""]);
                }}
                cpt++;
            }});                   
        }}         
        if (localStorage[storageSort] !== undefined)
        {{
            var optionssort = JSON.parse(localStorage[storageSort]);
            if (optionssort !== undefined)
            {{
                grid.dataSource.sort(optionssort);
            }}
        }}
    }}
    catch (e) {{ 
    }}    
    initetat = true;  
}};", _Paramsbrowse.ColonnePhoto == null ? "" : _Paramsbrowse.ColonnePhoto.field, _ComApi.AffichePhoto ? "showColumn" : "hideColumn");

            // Enables or disables a context menu item by selector. It is used from the menu open
            // handler.
            Result.AppendFormat(@"
function menuEnable(id, Enable)
{{
    var items = $(""#menu"").find(id);
    if (items !== undefined)
        $(""#menu"").data(""kendoContextMenu"").enable(items, Enable);
}};");
            return Result;
#pragma warning restore CA1307 // Specify StringComparison
        }

        /// <summary>
        /// Emits the code that runs inside document.ready after the widget exists: key and click
        /// tracking, toolbar widgets, search boxes and the context menu. It depends on functions
        /// and data sources declared earlier in the page.
        /// </summary>
        StringBuilder FonctionsReady()
        {
            StringBuilder Result = new StringBuilder();

            // In the tile view, all four arrow keys move focus, so each one reselects the focused
            // tile by its ID through setselect. This keeps selectedOrders and the host in step
            // with keyboard navigation.
            if (_ComApi.IndiceVue == 1 && _Paramsbrowse.View)
            {
                Result.AppendFormat(@"
$("".k-selectable"").keydown(function(e) {{
    var preselect = {1};
    if (preselect  !== undefined && (e.key == 'ArrowDown' || e.key == 'ArrowUp' || e.key == 'ArrowRight' || e.key == 'ArrowLeft') )
    {{
        var grid = {0}; 
        var data = dataSource.view();
        grid.clearSelection();
        var selected = $.map(preselect, function(item) {{
                return data[$(item).index()].no_reference;
            }});
        setselect(selected);
    }}
}});", _Variableliste, _VariablelisteActive);
            }
            else
            {
                // In the grid, only up and down change rows. The focused element is a cell, so its
                // parentNode (the row) gives the data index.
                Result.AppendFormat(@"
$("".k-selectable"").keydown(function(e) {{
    var preselect = {1};
    if (preselect !== undefined && (e.key == 'ArrowDown' || e.key == 'ArrowUp'))
    {{
        var grid = {0};
        var data = dataSource.view();
        grid.clearSelection();
        var selected = $.map(preselect, function(item) {{
            return data[$(item.parentNode).index()].no_reference;
        }});
        setselect(selected);
    }}
}});", _Variableliste, _VariablelisteActive);

                // Saved column layout is restored only for the grid, because the tile view has no
                // columns.
                Result.AppendFormat(@"
    loadetat();");


            }
            // Element that receives double clicks: the list view container or the grid's content
            // area.
            String contentgrid = "";
            if (_ComApi.IndiceVue == 1 && _Paramsbrowse.View)
            {
                contentgrid = @"$(""#listView"")";
            }
            else
            {
                contentgrid = $@"{_Variableliste}.content";
            }

            // Double click is reported as onDblClick. Shift or Ctrl on any click or key sets
            // multiselectKey, which tells onChange to keep the earlier selections instead of
            // clearing them.
            Result.AppendFormat(@"
    var contentgrid = {0};
    contentgrid.dblclick(function(e) {{
        document.title = 'onDblClick';
    }});
    document.onclick = function(e) {{
        if(e.shiftKey || e.ctrlKey)
        {{
            multiselectKey = true;
        }} else if (multiselectKey)
        {{            
            multiselectKey = false;
        }}    
    }};
    document.onkeydown = function(e) {{
        if(e.shiftKey || e.ctrlKey)
        {{
            multiselectKey = true;
        }} else if (multiselectKey)
        {{            
            multiselectKey = false;
        }}    
    }};
    document.onkeyup = function(e) {{
        if(e.shiftKey || e.ctrlKey)
        {{
            multiselectKey = true;
        }} else if (multiselectKey)
        {{            
            multiselectKey = false;
        }}    
    }};", contentgrid);

            // The clear-filter button is enabled only when a filter or quarantine filter is
            // active, and it sends onFiltreClear.
            Result.AppendFormat(@"
$(""#btn-filtreclear"").kendoButton({{
    icon: ""filter-clear"", enable: {0}, click :  function (e) {{
        document.title = 'onFiltreClear';
        }}, 
}});
$(""#btn-filtreclear"").kendoTooltip({{
    content: ""Supprime le filtre en cours"", 
    position: ""left"",
    animation: {{
                open: {{
                    effects: ""zoom"",
                    duration: 150
                }}
            }}
}});", _isfiltre ? "true" : "false");

            // The filter button asks the host to open its filter and sort editor (onFiltre).
            Result.AppendFormat(@"
$(""#btn-filtre"").kendoButton({{
    icon: ""filter"", click :  function (e) {{
        document.title = 'onFiltre';
        }},
}});
$(""#btn-filtre"").kendoTooltip({{
    content: ""Définit un filtre ou un tri"",
    position: ""left"", 
    animation: {{
                open: {{
                    effects: ""zoom"",
                    duration: 150
                }}
            }}
}});");

            // The menu button rebuilds the context menu before opening it, so the enabled states
            // and item count are fresh.
            Result.AppendFormat(@"
$(""#btn-menu"").kendoButton({{
    icon: ""menu"", click :  function (e) {{
        initMenu();
        $(""#menu"").data(""kendoContextMenu"").open(""#btn-menu"");
    }},
}});
$(""#btn-menu"").kendoTooltip({{
    content: ""Menu actions"", 
    position: ""left"",
    animation: {{
                open: {{
                    effects: ""zoom"",
                    duration: 150
                }}
            }}
}});");

            // The view toggle starts at IndiceVue and sends onVue only when the chosen index
            // differs from the current one, so clicking the active button does nothing.
            Result.AppendFormat(@"
var indice = {0};
$(""#btn-vue"").kendoButtonGroup({{
    index: {0}, 
    select : function (e) {{
        if (indice != e.indices)
        {{
            indice = e.indices;
            document.title = 'onVue?indices='+e.indices;
        }};
    }},
}});
$(""#btn-vue-list"").kendoTooltip({{
    content: ""Affichage en liste"", 
    position: ""left"",
    animation: {{
                open: {{
                    effects: ""zoom"",
                    duration: 150
                }}
            }}
}});   
$(""#btn-vue-view"").kendoTooltip({{
    content: ""Affichage en mosaïque"", 
    position: ""left"",
    animation: {{
                open: {{
                    effects: ""zoom"",
                    duration: 150
                }}
            }}
}}); ", _ComApi.IndiceVue);

            // Photo size slider from 0 to 5, where the tooltip maps 1 to 5 onto XS to XL and 0
            // onto no photo. Its value is the PhotoSize enum cast to int, or 0 when photos are
            // hidden.
            Result.AppendFormat(@"
var templatetooltipphoto = ""# if (value == 1) {{ return 'XS' }} else if (value == 2) {{ return 'S' }} else if (value == 3) {{ return 'M' }} else if (value == 4) {{ return 'L' }} else if (value == 5) {{ return 'XL' }} else {{ return 'Sans photo' }} #"";
$(""#gauge-taillephoto"").kendoSlider({{
    dragHandleTitle: ""Taille des photos"",
    precision: 1,
    smallStep: 1,
    largeStep: 0,
    min: 0,
    max: 5,
    showButtons: false,
    change: updateValue,
    value: {0},
    tooltip: {{
        template:  kendo.template(templatetooltipphoto),
    }}
}});", _ComApi.AffichePhoto ? (int)_ComApi.PhotoSize : 0);

            // Search type combo. Its items come from every ChampRecherche of every column in
            // order.
            Result.AppendFormat(@"             
$(""#combo_cherche"").kendoComboBox({{
    dataTextField: ""text"",
    dataValueField: ""value"",
    placeholder: ""Type de Recherche..."",
    dataSource: [");


            // Running index used as the item value. With two columns having 2 and 1 search fields,
            // the values are 0, 1 and 2.
            int i = 0;
            foreach (ParamsBrowse.Colonne colonne in _Paramsbrowse.ListColonne)
            {
                foreach (ParamsBrowse.ChampRecherche c in colonne.ChampRecherches)
                {
                    // A comma goes before every item except the first, so the array literal stays
                    // valid.
                    if (i > 0)
                    {
                        Result.Append(@",");
                    }
                    Result.Append(@"{");
                    Result.AppendFormat(@"text:""{0}"", value:{1}", c.Nom, i);
                    Result.Append(@"}");
                    i++;
                }
            }

            // Closes the array. The first search type is preselected, and typing filters by
            // "contains".
            Result.AppendFormat(@"],
    filter: ""contains"",
    suggest: true,
    index: 0,
}});");

            // Active-search multiselect fed by dataSourcerecherche. Choosing a tag calls
            // SetFiltreBrowse and removing one calls DeleteFiltreBrowse, both with the tag text
            // and browse GUID. The list reloads on success, and a failure is reported as onerreur.
            Result.AppendFormat(@"
$(""#rechercheencourt"").kendoMultiSelect({{
    dataTextField: ""text"",
    dataValueField: ""value"",
    placeholder: ""Recherche..."",
             
    autoBind: false,
               
    dataSource: dataSourcerecherche,
    select:  function(e) {{
            jQuery.ajax({{
                            url: appelApi +""ConnecteurWebFrom.SetFiltreBrowse?guid="" + encodeURIComponent(""{0}"") + ""&filtre="" + encodeURIComponent(e.item.text()) + ""&output=json"",
                        }}).done(function (data){{
                            refreshlist();
                        }}).fail(function (err)
                        {{
                            document.title =  'onerreur?index=' + encodeURIComponent(err);
                        }}).always(function ()
                        {{
                        }});
        }},  
    deselect:  function(e) {{
            jQuery.ajax({{
                            url: appelApi +""ConnecteurWebFrom.DeleteFiltreBrowse?guid="" + encodeURIComponent(""{0}"")+ ""&filtre="" + encodeURIComponent(e.item.text()) + ""&output=json"",
                        }}).done(function (data){{
                            refreshlist();
                        }}).fail(function (err)
                        {{
                            document.title =  'onerreur?index=' + encodeURIComponent(err);
                        }}).always(function ()
                        {{
                        }});
        }},", _Paramsbrowse.GUID);

            // Filters already active on the server are shown as preselected tags, so the box
            // matches the current filter after a page reload.
            if (_Paramsbrowse.FiltreActif != null && _Paramsbrowse.FiltreActif.Count > 0)
            {
                Result.AppendFormat(@"
                value: [");
                i = 0;
                foreach (ParamsBrowse.TFitreActif f in _Paramsbrowse.FiltreActif)
                {
                    if (i > 0)
                    {
                        Result.Append(@",");
                    }
                    // Only the field text goes through EncodeJsString, because it is written
                    // inside a double-quoted JavaScript string. The index is emitted as a number.
                    Result.AppendFormat(@"{{ text:""{0}"" , value:{1} }} ", EncodeJsString(f.champ), f.index);
                    i++;
                }

                Result.AppendFormat(@"
                ],");
            }


            // Closes the multiselect options object.
            Result.AppendFormat(@"
}});");

            // Pressing Tab in the search input adds the first suggestion as a server filter. It
            // then re-reads the suggestions, sets the multiselect value from the listed items in
            // reverse order, closes the popup and reloads the list. preventDefault keeps focus in
            // the box.
            Result.AppendFormat(@"
var input = $(""#rechercheencourt"").data(""kendoMultiSelect"").input;
input.keydown(function(e) {{
    if (e.keyCode == 9)    
    {{       
        var recherche = $(""#rechercheencourt"").data(""kendoMultiSelect""); 
                              
        jQuery.ajax({{
                            url: appelApi +""ConnecteurWebFrom.SetFiltreBrowse?guid="" + encodeURIComponent(""{0}"") + ""&filtre="" + encodeURIComponent(recherche.items()[0].innerText) + ""&output=json"",
                        }}).done(function (data){{
                                recherche.dataSource.read();
                                recherche.refresh();
                                var data = recherche.dataSource.view();
                                        
                                var temps = $.map(recherche.items(), function(item) {{
                                    return data[$(item).index()].value;
                                }}); 
                                var selected = [];
                                for (var i = temps.length -1 ; i >= 0; i--) {{
                                        selected.push(temps[i]);
                                }}
                                recherche.value(selected);                    
                                recherche.trigger(""change"");
                                recherche.close();
                                refreshlist();
                        }}).fail(function (err)
                        {{
                            document.title =  'onerreur?index=' + encodeURIComponent(err);
                        }}).always(function ()
                        {{
                        }});  
            e.preventDefault();                       
    }}
}});", _Paramsbrowse.GUID);

            // Only in the grid, adds a Colonnes submenu with one checkbox per column. Toggling a
            // checkbox shows or hides the column by its position, which fires columnShow or
            // columnHide and so saves the layout through sauveetat.
            Result.AppendFormat(@"
var menu = $(""#menu"");

if (isGrid)
{{        
    menu.append('<li id = ""colonnevisible""></li>');
    var container = $('#colonnevisible');
    container.append('<span class=""k-icon k-i-columns""></span>Colonnes'); 
    var ul = $('<ul/>');
    container.append(ul);
    var grid = $(""#grid"").data(""kendoGrid"");
	grid.columns.map(function(x,y){{
		return {{title: x.title? x.title:x.field, field: x.field, hidden: x.hidden}}
	}}).forEach(function(x,y) {{
		var li = $('<li/>');
		var label = $('<span/>')
		var checkbox; 
        if (x.hidden) {{
            checkbox = $('<input type=""checkbox"" unchecked>');
        }}
        else {{
            checkbox = $('<input type=""checkbox"" checked>');
        }}

		label.text(x.title);
		label.prepend(checkbox);
		checkbox.attr('data-index', y)
		li.append(label)

		checkbox.on('change', function(e) {{
			var grid =   $(""#grid"").data('kendoGrid');
			if (e.target.checked) {{
				grid.showColumn(+$(e.target).attr('data-index'))
			}} else {{
				grid.hideColumn(+$(e.target).attr('data-index'))
			}}
		}});
		ul.append(li);
	}});
}};");

            // initMenu attaches the context menu to #grid or #listView. On open it shows the item
            // count cptItems and enables the model actions only when it is above zero. On select
            // it turns the item id into a title command. deselectall calls setselect with no
            // argument, which selects the first row.
            Result.AppendFormat(@"
var original = menu.clone(true);

original.find("".k-state-active"").removeClass(""k-state-active"");
    
var initMenu = function() {{
	menu = $(""#menu"").kendoContextMenu({{
		target: ""#{0}"",
		animation:
		{{
			open: {{ effects: ""fadeIn"" }},
			duration: 500
		}},
        open: function(e) {{
            var spanNbItems = $(""#nbitems"")[0];
            spanNbItems.innerHTML = cptItems;
            var grid = $(""#{0}"").data(""kendoGrid"");
            var test = cptItems > 0;
            menuEnable(""#fiche1"", test);
            menuEnable(""#newfiche1"", test);
            menuEnable(""#newfiche2"", test);
            menuEnable(""#gencods"", test);
            menuEnable(""#alerte"", test);
        }},
		select: function(e) {{
			switch (e.item.id) {{
				case 'refresh':
					document.title = 'onRefresh';
					break;
				case 'reloaddefaut':
					localStorage.removeItem(storageSort);
					localStorage.removeItem(storageCol)                               
					document.title = 'onRefresh';
					break;
				case 'colonnevisible':                   
					break;
				case 'fiche1':
                    document.title = 'onfiche1';
                    break;
				case 'newfiche1':
                    document.title = 'onnewfiche1';
                    break;
				case 'newfiche2':
                    document.title = 'onnewfiche2';
                    break;
				case 'gencods':
                    document.title = 'ongencods';
                    break;
				case 'alerte':
                    document.title = 'onalerte';
                    break;
                case 'selectall':
                    document.title = 'onselectall';
                    break;
                case 'deselectall':
                    setselect();
                    break;
			}}
            menu.close();
		}}
	}}).data(""kendoContextMenu"");
}};", _ComApi.IndiceVue == 1 && _Paramsbrowse.View ? "listView" : "grid");

            // The first call builds the menu once the page loads. The menu button calls it again
            // before each opening.
            Result.AppendFormat(@"
initMenu();");
            // Puts the cursor in the search box so the user can type straight away.
            Result.AppendFormat(@"
document.getElementById(""rechercheencourt"").focus();");
#pragma warning restore CA1307 // Specify StringComparison

            return Result;
        }

        /// <summary>
        /// Writes the widget script for the current layout, using the same test as every other
        /// layout branch.
        /// </summary>
        StringBuilder Grid(IParamsValues IParamsValues)
        {
            StringBuilder Result = new StringBuilder();
            if (_ComApi.IndiceVue == 1 && _Paramsbrowse.View)
            {
                Result.Append(GridView(IParamsValues));
            }
            else
            {
                Result.Append(GridList(IParamsValues));
            }
            return Result;
        }

        /// <summary>
        /// Tile view with a pager that shares the grid data source. dataBound reapplies the stored
        /// selection with initselect off, so the reselection is not reported as a user change. When
        /// setselect fell back to the first row (ischange), onChange runs once to report it.
        /// </summary>
        StringBuilder GridView(IParamsValues IParamsValues)
        {
#pragma warning disable CA1307 // Specify StringComparison
            StringBuilder Result = new StringBuilder();
            // Selection is "multiple" only when the browse allows multi-select.
            Result.AppendFormat(@"
$(""#pager"").kendoPager({{
    dataSource: dataSource
}});
$(""#listView"").kendoListView({{
    dataSource: dataSource,
    selectable: ""{0}"", 
    navigatable: true,
    change: onChange,
    dataBound: function(e) {{
        initselect = false;
        setselect(noselect);
        initselect = true;
        if (ischange)
            onChange(this);
    }},
    template: kendo.template($(""#template"").html()),
}});", _Paramsbrowse.MultiSelect ? "multiple" : "single");

#pragma warning restore CA1307 // Specify StringComparison
            return Result;
        }

        /// <summary>
        /// Grid with virtual scrolling over the server-paged source, sizable, reorderable and
        /// multi-sortable. The sort and column events save the layout to localStorage, and
        /// dataBound restores the selection the same way as the tile view.
        /// </summary>
        StringBuilder GridList(IParamsValues IParamsValues)
        {
#pragma warning disable CA1307 // Specify StringComparison
            StringBuilder Result = new StringBuilder();
            // In quarantine mode, dataBound strikes through every row whose c40 field is 1. The
            // selectable mode and the list height fill the format arguments.
            Result.AppendFormat(@"
$(""#grid"").kendoGrid({{
    dataSource: dataSource,
    height: {1},
    reorderable: true,                   
    persistSelection: false,
    selectable:""{0}"",                       
    resizable: true,
    navigatable: true,
    columnMenu: false,
    sortable: {{
        mode: ""multiple"",
        allowUnsort: true,
        showIndexes: true
    }},
    change: onChange,
    scrollable:
    {{       
        virtual: true,
    }},  
   
    dataBound: function(e) {{
        initselect = false;
        setselect(noselect);
        if (isQuarantaine)
        {{
            try
            {{ 
                var grid = $(""#grid"").data(""kendoGrid""); 
                var data = grid.dataSource.view();
                var autre = $.map(grid.items(), function(item) {{
                        if (data[$(item).index()].c40 == 1)
                        {{
                            item.style.textDecoration = ""line-through"";
                        }}    
                        return """";
                    }});             
            }}
            catch (e)
            {{
           
            }}   
        }}
        initselect = true;  
        if (ischange)
            onChange(this);
    }},
    sort: function(e) {{
        sauveorder(e);
        }},
    columnReorder: function(e) {{
        sauveetat(e.newIndex, e.oldIndex);
    }},
    columnResize: function(e) {{
        sauveetat();
        }},
    columnShow: function(e) {{
        sauveetat();
        }},
    columnHide: function(e) {{
        sauveetat();
        }}, 

    columns: [", _Paramsbrowse.MultiSelect ? "multiple, row" : "row", _taillelisteh);

            // The photo column, when defined, always comes first. Its hidden flag is set from
            // AffichePhoto on the ParamsBrowse object before its options are rendered.
            if (_Paramsbrowse.ColonnePhoto != null)
            {
                _Paramsbrowse.ColonnePhoto.hidden = !_ComApi.AffichePhoto;
                Result.Append(@"{");
                // Each column's GetHtml returns a format string that receives the row height as
                // {0} and the photo size as {1}.
                Result.AppendFormat(_Paramsbrowse.ColonnePhoto.GetHtml(IParamsValues), _tailleblockH, _taillephoto);
                Result.Append(@"},");
            }

            foreach (ParamsBrowse.Colonne colonne in _Paramsbrowse.ListColonne)
            {
                // A column tied to a user parameter is left out when that parameter's value is -1.
                if (colonne.ParamTypeUtilisation != "")
                {
                    int ParamTypeUtilisation = IParamsValues.GetInt32(colonne.ParamTypeUtilisation);
                    if (ParamTypeUtilisation == -1)
                    {
                        continue;
                    }
                }
                Result.Append(@"{");
                Result.AppendFormat(colonne.GetHtml(IParamsValues), _tailleblockH, _taillephoto);
                Result.Append(@"},");
            }

            // Closes the columns array and the grid options. The trailing comma after the last
            // column is part of the emitted text.
            Result.Append(@"]
});");
            return Result;

#pragma warning restore CA1307 // Specify StringComparison
        }

        /// <summary>
        /// Writes the item template for the current layout.
        /// </summary>
        StringBuilder Template()
        {
            StringBuilder Result = new StringBuilder();
            if (_ComApi.IndiceVue == 1 && _Paramsbrowse.View)
            {
                Result.Append(TemplateView());
            }
            else
            {
                Result.Append(TemplateList());
            }
            return Result;
        }

        /// <summary>
        /// The tile template wraps the browse's ViewTemplate. Its format receives {0} PhotoSize,
        /// {1} tile width, {2} tile height and {3} photo edge.
        /// </summary>
        StringBuilder TemplateView()
        {
            StringBuilder Result = new StringBuilder();
            Result.Append(@"
<script type=""text/x-kendo-tmpl"" id=""template"">       
    <div class=""viewproduct"">");
            // ViewTemplate is a format string, so any literal braces in it must be doubled.
            Result.AppendFormat(_Paramsbrowse.ViewTemplate, _ComApi.PhotoSize, _tailleblockW, _tailleblockH, _taillephoto);
            Result.Append(@"
    </div> 
</script>");

            return Result;
        }

        /// <summary>
        /// Grid column templates are appended one after another. Each receives {0} PhotoSize, {1}
        /// row height and {2} photo edge.
        /// </summary>
        StringBuilder TemplateList()
        {

            StringBuilder Result = new StringBuilder();
            foreach (string l in _Paramsbrowse.ListColonneTemplate)
            {
                Result.AppendFormat(l, _ComApi.PhotoSize, _tailleblockH, _taillephoto);
            }

            return Result;
        }

        /// <summary>
        /// Builds the shared Kendo data source. Paging, sorting and filtering run on the server:
        /// parameterMap sends Kendo's read options as JSON in dataCommande. The total callback also
        /// stores the count in cptItems for the context menu. The model id no_reference lets
        /// setselect and refreshauto find items with dataSource.get.
        /// </summary>
        StringBuilder ConnecteurGrid()
        {
            StringBuilder Result = new StringBuilder();
            // The GUID and SQLWhere are escaped with EncodeJsString because they are written
            // inside double-quoted JavaScript strings. The page size comes from CalculTaille.
            Result.AppendFormat(@"
var dataSource = new kendo.data.DataSource({{
    transport: {{
        read: {{
            url: appelApi +""ConnecteurWebFrom.GetValuesBrowse?guid="" + encodeURIComponent(""{1}"") + ""&sqlwhere="" + encodeURIComponent(""{2}"")+ ""&output=json"",
            dataType: ""json"",
        }},
            parameterMap: function (data, type) {{
            if (type == ""read"") {{
                // send take as ""$top"" and skip as ""$skip""
                return {{                                             
                    dataCommande: kendo.stringify(data)
                }}           
            }}
        }}
    }},
    pageSize: {0},
    type: ""json"",
    batch: true,
    serverPaging: true,
    serverSorting: true,
    serverFiltering: true,               
    schema:
    {{
        total: function(response) {{
            cptItems = response.count;
            return cptItems;
        }},
        data: function(response) {{
            return response.list; 
        }},
        model:
            {{
                id: ""no_reference"",
            }},
    }},", _pageSize, EncodeJsString(_ComApi.Guid), EncodeJsString(_ComApi.SQLWhere));

            // The default sort is inserted as raw script inside a sort array. It runs through
            // AppendFormat, so its braces must be doubled.
            if (_Paramsbrowse.SortDefaut != "")
            {
                Result.AppendFormat(@"sort: [", "");
                Result.AppendFormat(_Paramsbrowse.SortDefaut, "");
                Result.AppendFormat(@"],", "");
            }

            // Closes the data source options object.
            Result.AppendFormat(@"
}});", "");

            return Result;
        }

        /// <summary>
        /// Escapes text for a JavaScript string literal placed inside a script tag. Null becomes
        /// "", and an empty string is returned unchanged.
        /// </summary>
        private static string EncodeJsString(string value)
        {
            // Null or empty input skips the loop.
            if (string.IsNullOrEmpty(value))
            {
                return value ?? "";
            }
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c < 0x20 || c == '"' || c == '\'' || c == '\\' || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Data source for the search suggestions. The URL is a function, so each read sends the
        /// search type currently shown in the combo. The server filters, and items carry a text and
        /// a numeric value.
        /// </summary>
        StringBuilder ConnecteurRecherche()
        {
            StringBuilder Result = new StringBuilder();
            // Only the browse GUID is substituted here.
            Result.AppendFormat(@"
    var dataSourcerecherche = new kendo.data.DataSource({{                
    transport: {{
        read: {{
            url: function () {{ return appelApi +""ConnecteurWebFrom.GetFiltreBrowse?guid="" + encodeURIComponent(""{0}"")+ ""&typerecherche="" + encodeURIComponent($(""#combo_cherche"").data(""kendoComboBox"").text()) + ""&output=json""; }}, 
            dataType: ""json"",                                      
        }},
        parameterMap: function (data, type) {{
            if (type == ""read"") {{
            // send take as ""$top"" and skip as ""$skip""
                return {{       
                    dataCommande: kendo.stringify(data)
                }}           
            }}
        }}
    }},
    type: ""json"",        
    serverFiltering: true,           
    schema:
        {{
            total: function(response) {{
                return response.count;
            }},
            data: function(response) {{
                return response.list; 
            }},
            model:
                {{
                    text: {{ type: ""string"" }},
                    value: {{ type: ""number"" }},                           
                }},
        }}
}});", _Paramsbrowse.GUID);

            return Result;
        }

        /// <summary>
        /// Builds the page CSS. {0} is the list height, which both the tile view and the grid use.
        /// </summary>
        StringBuilder Style()
        {
            StringBuilder Result = new StringBuilder();
            Result.AppendFormat(@"
<style>
    .k-pager-wrap
    {{
        border-top: 0;
    }}
    .container-fluid
    {{
        padding: 0;
    }}
    .k-listview:after
    {{
        content: ""."";
        display: block;
        height: 0;
        clear: both;
        visibility: hidden;
    }}
    .k-listview
    {{
        height: {0}px;
        padding: 0;
    }}
    .k-grid
    {{
        height: {0}px;
    }}
    .edit-buttons
    {{        
        height: 40px;
        padding: 5px 5px 5px 5px;
    }}
    .taillephoto
    {{
        width: 80px;
        margin: 0px 10px 0px 10px;
        height: 30px;       
    }}
    .btn-right
    {{
        float: right;        
    }} 
    .btn-left
    {{
        float: left;        
    }}
    .btn-x
    {{
        height: 30px;   
        width: 30px;  
    }}
    #combo_cherche
    {{
    }}   
    #recherche
    {{
    }}
    #rechercheencourt
    {{
        width: 280px;
    }}
    ", _taillelisteh);

            // Layout-specific rules come after the common ones.
            if (_ComApi.IndiceVue == 1 && _Paramsbrowse.View)
            {
                Result.Append(StyleView());
            }
            else
            {
                Result.Append(StyleList());
            }
            // An active filter outlines the whole block in red and tints the filter button.
            if (_isfiltre)
            {
                Result.Append(@"
    .blockliste {
      border: 1px solid red;
    }
    #btn-filtre {
        background-color: red;
        text-color: red;
    }");
            }
            Result.Append(@"
</style>
");
            return Result;
        }

        /// <summary>
        /// Tile view CSS. The arguments are {0} tile height, {1} tile width, {2} photo edge, {3}
        /// text width and {4} ViewBlockHPlusPhoto. The text area is the tile width minus its height
        /// minus 2: with tiles 240 by 65 it is 173 px.
        /// </summary>
        StringBuilder StyleView()
        {
            StringBuilder Result = new StringBuilder();
            // The fixed rules leave {4} unused. It is passed so that ViewCSS can use it.
            Result.AppendFormat(@"
    .viewproduct
    {{
        float: left;
        width: {1}px;
        height: {0}px;
        margin: 0;
        padding: 2px;
        cursor: pointer;  
    }}

    .viewblockimg img
    {{
        max-width: {2}px;
        max-height: {2}px;
        height: auto;           
    }}
    .viewblockimg 
    {{   
        float: left;      
        width: {2}px;
        height: {2}px; 
        justify-content: center;
        display: flex;
        margin: 3px 0px 0px 0px;
    }}
    .viewblock 
    {{   
        float: left; 
        display: flex;
        width: {3}px;
        height: {0}px;
        overflow-y: hidden;
        overflow-x: hidden;
        text-overflow: ellipsis;
    }}
    ", _tailleblockH, _tailleblockW, _taillephoto, _tailleblockW - _tailleblockH - 2, _Paramsbrowse.ViewBlockHPlusPhoto);

            // The browse's own tile CSS receives the same five arguments.
            Result.AppendFormat(_Paramsbrowse.ViewCSS, _tailleblockH, _tailleblockW, _taillephoto, _tailleblockW - _tailleblockH - 2, _Paramsbrowse.ViewBlockHPlusPhoto);

            return Result;
        }
        /// <summary>
        /// Grid CSS for photo cells, column blocks and red sort indicators.
        /// </summary>
        StringBuilder StyleList()
        {
            StringBuilder Result = new StringBuilder();
            // The table is at least 100 px per column, so 8 columns give 800 px. {2} adds
            // display:block to column spans only when photos are shown.
            Result.AppendFormat(@"
    #grid table
    {{
        min-width: {3}px;
    }}
    .listblockimg img
    {{
        max-width: {1}px;
        max-height: {1}px;
        height: auto;   
    }}
    .listblockimg 
    {{   
        float: left;      
        width: {0}px;
        height: {0}px; 
        display: flex;
        justify-content: center;
        text-align:center;
        padding: 3px 0px 0px 0px;
    }}     
    .ListBlockColonne 
    {{
        margin: 0;
        padding: .1em .1em .1em .1em;   
        float: left;    
        text-decoration:inherit;    
    }}
    .ListBlockColonne span
    {{
       {2}  
    }}
    .k-grid-header .k-i-sort-desc-sm 
    {{
        font-weight: bold;
        color: #f30606; 
    }}
    .k-grid-header .k-i-sort-asc-sm 
    {{
        font-weight: bold;
        color: #f30606; 
    }}
    .k-grid-header .k-sort-order 
    {{
        font-weight: bold;
        color: #f30606; 
    }}
    input[type=""checkbox""]
    {{   
       margin: 4px 4px 0 0;
    }}", _tailleblockH, _taillephoto, _ComApi.AffichePhoto ? "display:block;" : "", _Paramsbrowse.ListColonne.Count * 100);

            // ListCSS receives the same first three arguments, but its {3} is ViewBlockHPlusPhoto,
            // not the table width used above.
            Result.AppendFormat(_Paramsbrowse.ListCSS, _tailleblockH, _taillephoto, _ComApi.AffichePhoto ? "display:block;" : "", _Paramsbrowse.ViewBlockHPlusPhoto);

            return Result;
        }

        /// <summary>
        /// Sets EcranFull before the base class builds the head.
        /// </summary>
        public override StringBuilder GetHead()
        {
            EcranFull = true;
            return base.GetHead();
        }

        /// <summary>
        /// Builds the whole page body in dependency order: state, browse lookup, sizes, markup,
        /// then scripts and styles.
        /// </summary>
        public override StringBuilder GetBody(ContexteMetier ContexteMetier)
        {
            DateTime a = DateTime.UtcNow;

            // The client state arrives as JSON in the comapi request value.
            if (_HttpValues["comapi"] != null)
            {
                _ComApi = SerializableJSON<ComAPIBrowser>.LoadFromJSON(_HttpValues["comapi"]);
            }
            else
            {

                // Without it, the page defaults to a 720 by 390 grid (three tiles wide, six high)
                // for a fixed browse GUID.
                _ComApi = new ComAPIBrowser();
                _ComApi.Width = _tailleblockW * 3;
                _ComApi.Height = _tailleblockH * 6;
                _ComApi.IndiceVue = 0;
                _ComApi.Guid = "{77CA8F7D-2127-44F3-99E8-F4FA17708C06}"; 
            }

            // An unknown GUID returns 404 with a plain text message and produces no page.
            ParamsBrowse paramsbrowse = GetGuidBrowses(_ComApi.Guid);

            if (paramsbrowse == null)
            {
                _HttpResponse.ConfigureResponse(System.Net.HttpStatusCode.NotFound);
                StringBuilder Erreur = new StringBuilder();
                Erreur.Append("Le GUID n'est reconnu par le serveur");
                return Erreur;
            }

            // A null selection becomes an empty array, so Variable can read its Length.
            if (_ComApi.NoSelection == null)
            {
                _ComApi.NoSelection = new long[] { };
            }

            // Stored before the builders run, because they all read it.
            _Paramsbrowse = paramsbrowse;

            // The tile view is used only when requested (IndiceVue 1) and allowed by the browse.
            // The same test recurs throughout the file.
            if (_ComApi.IndiceVue == 1 && paramsbrowse.View)
            {
                _Variableliste = "$(\"#listView\").data(\"kendoListView\")";
                _blockSelect = "div";
                _VariablelisteActive = "$(\"#listView_lv_active\")";
            }
            else
            {
                _Variableliste = "$(\"#grid\").data(\"kendoGrid\")";
                _blockSelect = "tr";
                _VariablelisteActive = "$(\"#grid_active_cell\")";
            }

            // When the SQL filter contains the quarantine exclusion fragment, quarantine mode is
            // off. In every other case it is on.
            if (_ComApi.SQLWhere.IndexOf(@"quarantaine, 0) ) = 0)") >= 0)
            {
                _isquarantaine = false;
            }
            else
            {
                _isquarantaine = true;
            }
            // A quarantine or explicit filter counts as filtered. This drives the border, the
            // clear button and the 2 px size reduction.
            _isfiltre = _isquarantaine || _ComApi.IsFiltre;

            // Sizes must be computed before building, since the markup, scripts and CSS embed
            // them. This call can also change PhotoSize and AffichePhoto on _ComApi.
            CalculTaille(_ComApi, paramsbrowse, ref _taillephoto, ref _tailleblockW, ref _tailleblockH, ref _pageSize, ref _taillelisteh, _isfiltre);

            StringBuilder Result = new StringBuilder();

            // Toolbar: search type combo, active-search tags, filter buttons and photo size
            // slider.
            Result.Append(@"
<div class=""blockliste"">
    <div class=""edit-buttons"">  
        <div class=""btn-left"">         
            <input id=""combo_cherche"" placeholder=""Recherche""/>  
        </div>  
        <div class=""btn-left"">        
            <select id=""rechercheencourt"" style=""width: 500px; "" ></select>            
        </div>  
        <button id=""btn-filtreclear"" class=""btn-right k-button  btn-x""></button>
        <button id=""btn-filtre"" class=""btn-right k-button  btn-x""></button>        
        <input id=""gauge-taillephoto"" class=""btn-right taillephoto"">");

            // The view toggle and menu button exist only when the browse allows the tile view.
            // Their scripts still run otherwise.
            if (paramsbrowse.View)
            {
                Result.Append(@"
        <div id=""btn-vue"" class=""btn-right k-button"">
            <span id=""btn-vue-list btn-x"" class=""btn-x"" data-icon=""grid-layout"">
            </span>
            <span id=""btn-vue-view"" class=""btn-x"" data-icon=""grid"">
            </span>
        </div>
        <button id=""btn-menu"" class=""btn-right k-button btn-x""></button>");
            }

            Result.Append(@"        
    </div>");

            // Creates the container for the chosen layout: a list view with its pager, or a grid.
            if (_ComApi.IndiceVue == 1 && paramsbrowse.View)
            {
                Result.Append(@"
<div id=""listView""></div>
<div id=""pager"" class=""k-pager-wrap""></div>
");
            }
            else
            {
                Result.Append(@"
<div id=""grid"" ></div>
");
            }
            Result.Append(@"
</div>");

            // The menu list, command divs and templates must be in the DOM before the scripts that
            // turn them into widgets.
            Result.Append(MenuContextuel());

            Result.Append(CommandParID());

            Result.Append(Template());

            // Opens a first script block. Its storage keys join the GUID without braces and the
            // profile number: GUID {ABC} with profile 3 gives "ABC-3-sort" and "ABC-3-col", so
            // each browse and profile keeps its own layout.
            Result.AppendFormat(@"
<script type=""text/javascript"">", "");

            // ID du profil pour conserver les paramètres pour un utilisateur
            Result.AppendFormat(@"
    var storageSort = '{0}-{1}-sort';
    var storageCol = '{0}-{1}-col';", EncodeJsString(_ComApi.Guid.Trim(new char[] { '}', '{' })), EncodeJsString(Convert.ToString(_ComApi.NoProfil)));

            // isGrid makes the script build the column menu only in the grid layout.
            Result.AppendFormat(@"
    var isGrid = {0};
            ", (_ComApi.IndiceVue != 1 || !_Paramsbrowse.View).ToString().ToLower());

            // Tells the grid's dataBound whether to strike through quarantined rows.
            Result.AppendFormat(@"
    var isQuarantaine = {0};
            ", _isquarantaine.ToString().ToLower());



            Result.AppendFormat(@"
    var GrilList = '{0}';
            ", _ComApi.IndiceVue == 1 && _Paramsbrowse.View ? "listView" : "grid");

            Result.AppendFormat(@"
</script>", "");

            // Second script block, with French culture formats for Kendo.
            Result.AppendFormat(@"
<script type=""text/javascript"">
    kendo.culture(""fr-FR"");", "");

            // State, functions and both data sources are declared at top level, before the ready
            // handler that refers to them.
            Result.Append(Variable());
            Result.Append(Fonctions());
            Result.Append(ConnecteurGrid());
            Result.Append(ConnecteurRecherche());

            // The rest runs once the DOM is ready.
            Result.AppendFormat(@"
    $(document).ready(function() {{", "");

            // The widget is created before FonctionsReady because loadetat and the column menu
            // read it.
            Result.Append(Grid(ContexteMetier.UserParams));
            Result.Append(FonctionsReady());

            Result.AppendFormat(@";
    }});
</script>", paramsbrowse.GUID);

            // The styles come last and use the sizes computed earlier.
            Result.Append(Style());

            TimeSpan b = DateTime.UtcNow - a;

            return Result;
        }

        /// <summary>
        /// Derives the photo edge, item size, list height and page size from the client size and
        /// browse settings. In the tile view it lowers the photo size until at least one tile fits.
        /// </summary>
        public void CalculTaille(ComAPIBrowser comapi, ParamsBrowse paramsbrowse, ref int taillephoto, ref int tailleblockW, ref int tailleblockH, ref int pageSize, ref int taillelisteh, bool isfiltre)
        {
            // With photos hidden, the size falls back to XS. In the grid the edge is then zeroed
            // below.
            if (comapi.AffichePhoto == false)
            {
                comapi.PhotoSize = PhotoSize.XS;
            }
            // Maps each size to a square edge in pixels. A value outside these cases leaves
            // taillephoto as it was.
            switch (comapi.PhotoSize)
            {
                case PhotoSize.XS:
                    taillephoto = 64;
                    break;
                case PhotoSize.Petite:
                    taillephoto = 128;
                    break;
                case PhotoSize.Moyenne:
                    taillephoto = 256;
                    break;
                case PhotoSize.Grande:
                    taillephoto = 512;
                    break;
                case PhotoSize.XL:
                    taillephoto = 1024;
                    break;
            }

            int W;
            int BoderSize;
            // The tile view always shows photos. A tile is the photo plus 6 px margin, plus
            // ViewBlockHPlusPhoto in height (at least ViewBlockMinH) and plus ViewBlockW in width.
            if (comapi.IndiceVue == 1 && paramsbrowse.View)
            {
                comapi.AffichePhoto = true;

                // Example: an XS photo of 64 px gives photoplus 70. With ViewBlockHPlusPhoto 10
                // and ViewBlockW 100 the tile is 170 wide and 80 high.
                int photoplus = taillephoto + 6;

                tailleblockH = photoplus + paramsbrowse.ViewBlockHPlusPhoto;

                if (tailleblockH < paramsbrowse.ViewBlockMinH)
                {
                    tailleblockH = paramsbrowse.ViewBlockMinH;
                }
                tailleblockW = paramsbrowse.ViewBlockW + photoplus;

                // 82 px are kept for the toolbar and pager. The grid keeps 42.
                taillelisteh = comapi.Height - 82;
            }
            else
            {
                // A grid row is the photo plus 4 px, with photos counting as 0 when hidden, and is
                // never shorter than ListMinH.
                if (comapi.AffichePhoto == false)
                {
                    taillephoto = 0;
                }
                tailleblockW = 0;



                tailleblockH = taillephoto + 4;

                if (tailleblockH < paramsbrowse.ListMinH)
                {
                    tailleblockH = paramsbrowse.ListMinH;
                }
                taillelisteh = comapi.Height - 42;
            }

            W = comapi.Width;

            // The red filter border takes 2 px from both the height and the width.
            if (isfiltre)
            {
                taillelisteh = taillelisteh - 2;
                W = W - 2;
            }


            // Each item is counted with 4 px of border.
            BoderSize = 4;
            // Continuing the example with width 720 and height 390: W becomes 704, so 704 / 174
            // gives 4 columns, and 308 / 84 gives 3 rows, for a page size of 12.
            if (comapi.IndiceVue == 1 && paramsbrowse.View)
            {
                W = W - 16;
                int nbcol = W / (tailleblockW + BoderSize);
                if (nbcol > 0)
                {
                    pageSize = nbcol * (taillelisteh / (tailleblockH + BoderSize));
                    // The 8 leftover pixels are shared out, 8 / 4 = 2, making the tiles 172 wide.
                    tailleblockW = tailleblockW + (W - (nbcol * (tailleblockW + BoderSize))) / nbcol;
                    // When the tiles would reach the row width less one pixel per column (176 × 4
                    // = 704 ≥ 700), they shrink by 1 to 171 so they still fit on one line.
                    if ((tailleblockW + BoderSize) * nbcol >= W - nbcol)
                    {
                        tailleblockW = tailleblockW - 1;
                    }
                }
                // If no tile fits, the photo size steps down one level and the whole calculation
                // runs again. The recursion stops at XS.
                if ((pageSize <= 0 || nbcol <= 0) && comapi.PhotoSize > PhotoSize.XS)
                {
                    comapi.PhotoSize -= 1;
                    CalculTaille(comapi, paramsbrowse, ref taillephoto, ref tailleblockW, ref tailleblockH, ref pageSize, ref taillelisteh, isfiltre);
                    return;
                }
            }
            else
            {
                // Grid page size is the visible rows plus one, but never below 50. A 390 px client
                // with XS photos gives 348 / 72 + 1 = 5, raised to 50 to feed the virtual
                // scrolling.
                pageSize = (taillelisteh / (tailleblockH + BoderSize)) + 1;

                if (pageSize < 50)
                {
                    pageSize = 50;
                }
            }
        }
    }
}
