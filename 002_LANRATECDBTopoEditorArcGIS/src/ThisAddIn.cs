/*
 * Holds the add-in's fixed descriptive values, the string identifiers of its components, and a
 * helper that wraps a string in a COM UID. Every member is a static getter returning a literal, so
 * nothing is cached or computed. AddInCombo_MapTopo, for example, passes
 * IDs.AddInExtension_EditorDBTopo to AddIn.FromID to reach the extension instance. In several
 * cases the property name and the text it returns differ, so callers must use the property and not
 * rebuild the string from the name.
 */
using System;

using ESRI.ArcGIS.esriSystem;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Elenca i tipi delle add-in presenti, restituendo il mini descrittore
    /// </summary>
    internal static class ThisAddIn
    {
        /// <summary>
        /// Returns the same text as the namespace these classes are declared in.
        /// </summary>
        internal static string Name { get { return "LANRATEC.DBTopo.EditorArcGIS"; } }

        /// <summary>
        /// The braced GUID literal is returned unchanged on every read.
        /// </summary>
        internal static string AddInID {
            get { return "{c3686638-51bd-4f45-955c-bb3460563c38}"; }
        }

        /// <summary>
        /// Version and Date are plain strings, not parsed values, so any comparison on them is
        /// textual.
        /// </summary>
        internal static string Company { get { return "Quaratec Public Services"; } }
        internal static string Version { get { return "4.0.0"; } }
        internal static string Description { get { return "Editor ArcGIS per il DB Topografico Regionale"; } }
        internal static string Author { get { return "Laboratorio"; } }
        internal static string Date { get { return "06/02/2019"; } }

        /// <summary>
        /// Converte una stringa in IUID
        /// </summary>
        internal static UID ToUID(this string id)
        {
            // Extension method that makes a new UIDClass on every call and sets its Value. For
            // example, "esriEditor.Editor".ToUID() yields the same UID that ArcMap.Editor builds
            // by hand.
            UID uid = new UIDClass();
            uid.Value = id;
            return uid;
        }

        /// <summary>
        /// Contiene gli identificativi dei plugin presenti
        /// </summary>
        internal class IDs
        {
            /// <summary>
            /// The key AddInCombo_MapTopo uses to reach the extension that provides the topology
            /// list and the current proposal. Every identifier below starts with this same prefix
            /// before its suffix.
            /// </summary>
            internal static string AddInExtension_EditorDBTopo
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInExtension_EditorDBTopo"; } }

            /// <summary>
            /// The suffix after the shared prefix matches the property name here, and for the
            /// buttons that follow unless noted.
            /// </summary>
            internal static string AddInButton_Info
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_Info"; } }

            internal static string AddInButton_Errori
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_Errori"; } }

            /// <summary>
            /// Differs from AddInDock_AttributeEditor only in its AddInButton_ part, so the button
            /// and the dock are separate keys.
            /// </summary>
            internal static string AddInButton_AttributeEditor
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_AttributeEditor"; } }

            internal static string AddInButton_Associa
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_Associa"; } }

            /// <summary>
            /// The returned suffix is MapTopology, not MapTopo, so neither the class name nor the
            /// property name can be used to guess this key.
            /// </summary>
            internal static string AddInCombo_MapTopo
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInCombo_MapTopology"; } }

            internal static string AddInButton_AggregaGeometriaNuova
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_AggregaGeometriaNuova"; } }

            internal static string AddInButton_AggregaGeometriaEsistente
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_AggregaGeometriaEsistente"; } }

            internal static string AddInButton_AggiornaGeometrieAggregate
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_AggiornaGeometrieAggregate"; } }

            internal static string AddInButton_SelezionaGeometrieAggregate
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_SelezionaGeometrieAggregate"; } }

            internal static string AddInButton_ProiettaAccesso
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_ProiettaAccesso"; } }

            internal static string AddInButton_CopiaESostituisci
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_CopiaESostituisci"; } }

            internal static string AddInButton_ApriLogCopiaSostituzione
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_ApriLogCopiaSostituzione"; } }

            internal static string AddInTool_Split
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInTool_Split"; } }

            internal static string AddInButton_Merge
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_Merge"; } }

            internal static string AddInButton_ImpostaResaGrafica
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_ImpostaResaGrafica"; } }

            internal static string AddInTool_CopiaResaGrafica
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInTool_CopiaResaGrafica"; } }

            internal static string AddInButton_CaricaWmsWfs
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_CaricaWmsWfs"; } }

            /// <summary>
            /// The returned suffix is CreaProposta, without Aggiornamento.
            /// </summary>
            internal static string AddInButton_CreaPropostaAggiornamento
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_CreaProposta"; } }

            internal static string AddInButton_DownloadProposta
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_DownloadProposta"; } }

            /// <summary>
            /// The returned suffix is LoadProposta, without Aggiornamento.
            /// </summary>
            internal static string AddInButton_LoadPropostaAggiornamento
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_LoadProposta"; } }

            internal static string AddInButton_ModificaProposta
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_ModificaProposta"; } }

            internal static string AddInButton_CancellaProposta
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_CancellaProposta"; } }

            /// <summary>
            /// The returned suffix is StartEditingClassi, which pairs it with StartEditingStrati
            /// below.
            /// </summary>
            internal static string AddInButton_StartEditing
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_StartEditingClassi"; } }

            /// <summary>
            /// The returned suffix is ValidazioneClassi, which pairs it with ValidazioneStrati
            /// below.
            /// </summary>
            internal static string AddInButton_Validazione
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_ValidazioneClassi"; } }

            /// <summary>
            /// The returned suffix is StartEditingStrati, not EditingStrati.
            /// </summary>
            internal static string AddInButton_EditingStrati
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_StartEditingStrati"; } }

            internal static string AddInButton_RimuoviStratiToc
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_RimuoviStratiToc"; } }

            internal static string AddInButton_ValidazioneStrati
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_ValidazioneStrati"; } }

            /// <summary>
            /// The returned suffix is UploadProposta, not Upload.
            /// </summary>
            internal static string AddInButton_Upload
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_UploadProposta"; } }

            internal static string AddInButton_Automa
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_Automa"; } }

            /// <summary>
            /// The returned suffix is InvioFormaleProposta, not InvioFormale.
            /// </summary>
            internal static string AddInButton_InvioFormale
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_InvioFormaleProposta"; } }

            internal static string AddInButton_ChiusuraProposta
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_ChiusuraProposta"; } }

            internal static string AddInButton_Azioni
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_Azioni"; } }

            internal static string AddInButton_CalcoloResaGrafica
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_CalcoloResaGrafica"; } }

            /// <summary>
            /// The returned suffix is RicercaAttiACI, not RicercaAtti.
            /// </summary>
            internal static string AddInButton_RicercaAtti
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_RicercaAttiACI"; } }

            internal static string AddInButton_ImportACI
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_ImportACI"; } }

            internal static string AddInButton_ExportGeometrieACI
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_ExportGeometrieACI"; } }

            internal static string AddInButton_Help 
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_Help"; } }

            internal static string AddInButton_VerificaDatabase
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_VerificaDatabase"; } }

            internal static string AddInButton_CreaBackup 
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_CreaBackup"; } }

            internal static string AddInButton_RipristinaBackup
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_RipristinaBackup"; } }

            /// <summary>
            /// Differs from ImportaPropostaRidotta and EsportaPropostaRidotta below, each of which
            /// has its own key.
            /// </summary>
            internal static string AddInButton_CreaPropostaRidotta
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_CreaPropostaRidotta"; } }

            internal static string AddInButton_CaricamentoDatiImport
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_CaricamentoDatiImport"; } }

            internal static string AddInButton_Sostituzione
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_Sostituzione"; } }

            internal static string AddInButton_ImportaPropostaRidotta
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_ImportaPropostaRidotta"; } }

            internal static string AddInButton_EsportaPropostaRidotta
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_EsportaPropostaRidotta"; } }

            internal static string AddInButton_RimuoviDatiImport
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInButton_RimuoviDatiImport"; } }



            /// <summary>
            /// Dockable window identifiers. For all eight, the suffix after the shared prefix
            /// equals the property name.
            /// </summary>
            internal static string AddInDock_AttributeEditor
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInDock_AttributeEditor"; } }

            internal static string AddInDock_WmsWfsList
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInDock_WmsWfsList"; } }

            internal static string AddInDock_NuovaProposta
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInDock_NuovaProposta"; } }

            internal static string AddInDock_ModificaProposta
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInDock_ModificaProposta"; } }

            internal static string AddInDock_ExportACI
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInDock_ExportACI"; } }

            internal static string AddInDock_ImportACI
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInDock_ImportACI"; } }

            internal static string AddInDock_CopiaSostituisci
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInDock_CopiaSostituisci"; } }

            internal static string AddInDock_AzioniEditor
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInDock_AzioniEditor"; } }



            /// <summary>
            /// A key of its own for the editor extension, different from the one returned by
            /// AddInExtension_EditorDBTopo.
            /// </summary>
            internal static string AddInEditorExtension
            { get { return "Obrarel_LANRATEC_DBTopo_EditorArcGIS_AddInEditorExtension"; } }
        }
    }
}
