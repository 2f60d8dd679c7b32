using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public partial class AddInExtension_EditorDBTopo
    {
        /// <summary>
        /// Aggancia gli eventi del documento: nuovo documento e apertura di un documento (la proposta
        /// corrente decade) e cambio della selezione nella vista attiva (l'editor degli attributi si
        /// ricarica se è visibile). La vista attiva cambia con il documento, quindi l'evento di
        /// selezione viene riagganciato a ogni nuovo documento.
        /// </summary>
        private void SetUpDocumentEvent(IDocument myDocument)
        {
            m_docEvents = myDocument as IDocumentEvents_Event;
            m_docEvents.NewDocument += OnNewDocument;
            m_docEvents.OpenDocument += OnOpenDocument;
            m_docEvents.NewDocument += () => SetUpActiveViewEvent(myDocument);
            m_docEvents.OpenDocument += () => SetUpActiveViewEvent(myDocument);
            SetUpActiveViewEvent(myDocument);
        }

        private void SetUpActiveViewEvent(IDocument myDocument)
        {
            if (m_avEvents != null) m_avEvents.SelectionChanged -= m_avEvents_SelectionChanged;
            m_avEvents = ((IMxDocument)myDocument).ActiveView as IActiveViewEvents_Event;
            m_avEvents.SelectionChanged += m_avEvents_SelectionChanged;
        }
    }
}
