// Stand-in of ArcMap's map documents (.mxd, .mxt) and layer files (.lyr), kept in a plain XML format
// of the stand-in's own:
//   <DocumentoMappa percorsiRelativi="true|false">
//     <Mappa nome="Layers" riferimento="EPSG:3003" unita="esriMeters" unitaDistanza="esriMeters" estensione="xmin ymin xmax ymax">
//       <Strato nome workspace dataset visibile selezionabile definizione minScala maxScala espressione espressioneSemplice
//               etichette scalaSimboli>                       a feature layer (workspace: a .mdb, a .gdb, a folder
//         <Vestizione>...</Vestizione>                          of shapefiles or in_memory, relative to the document
//         <Etichette>...</Etichette>                            when percorsiRelativi); renderer and labels are kept as given
//         <Campo nome alias visibile solaLettura/>
//         <Relazione nome origine datasetOrigine chiaveOrigine destinazione datasetDestinazione chiaveEsterna
//                    avanti indietro cardinalita/>             a relate (origine, destinazione: workspaces)
//       </Strato>
//       <Gruppo nome visibile espanso minScala maxScala> layers </Gruppo>
//       <Wms nome visibile/>
//       <Tabella nome workspace dataset espressione> Campo, Relazione </Tabella>
//     </Mappa>
//   </DocumentoMappa>
// A layer file holds one Strato or Gruppo element. A layer whose data can't be opened is kept, not valid.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Carto
{
    public class MapDocumentClass : IMapDocument
    {
        List<Mappa> mappe = new List<Mappa>();
        public int MapCount => mappe.Count;
        public IMap get_Map(int mapIndex) => mappe[mapIndex];

        /// <summary>
        /// The password is ignored, and the file is read in this stub's own XML format. ArcObjects
        /// opens binary map documents and uses the password for protected ones.
        /// </summary>
        public void Open(string sDocument, string bsPassword)
        {
            bool relativi;
            mappe = FormatoDocumento.Leggi(sDocument, out relativi);
        }

        public void Close() => mappe = new List<Mappa>();
    }

    internal static class FormatoDocumento
    {
        static readonly CultureInfo C = CultureInfo.InvariantCulture;

        internal static List<Mappa> Leggi(string file, out bool relativi)
        {
            file = file.Replace('\\', '/');
            XElement radice = XDocument.Load(file).Root;
            relativi = (bool?)radice.Attribute("percorsiRelativi") ?? false;
            string cartella = Path.GetDirectoryName(Path.GetFullPath(file));
            return radice.Elements("Mappa").Select(m => LeggiMappa(m, cartella)).ToList();
        }

        internal static void Scrivi(string file, IEnumerable<Mappa> mappe, bool relativi)
        {
            file = file.Replace('\\', '/');
            string cartella = relativi ? Path.GetDirectoryName(Path.GetFullPath(file)) : null;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            new XDocument(new XElement("DocumentoMappa", new XAttribute("percorsiRelativi", relativi), mappe.Select(m => ScriviMappa(m, cartella)))).Save(file);
        }

        /// <summary>The layer of a layer file.</summary>
        internal static ILayer LeggiStrato(string file)
        {
            file = file.Replace('\\', '/');
            return LeggiStrato(XDocument.Load(file).Root, Path.GetDirectoryName(Path.GetFullPath(file)));
        }

        static Mappa LeggiMappa(XElement m, string cartella)
        {
            var mappa = new Mappa { Name = (string)m.Attribute("nome") ?? "Layers" };
            if (m.Attribute("riferimento") != null) mappa.SpatialReference = new RiferimentoSpaziale((string)m.Attribute("riferimento"));
            mappa.MapUnits = Enum.TryParse((string)m.Attribute("unita"), out esriUnits u) ? u : esriUnits.esriUnknownUnits;
            mappa.DistanceUnits = Enum.TryParse((string)m.Attribute("unitaDistanza"), out esriUnits d) ? d : esriUnits.esriUnknownUnits;
            mappa.Strati.AddRange(m.Elements().Where(e => e.Name != "Tabella").Select(e => LeggiStrato(e, cartella)));
            mappa.Tabelle.AddRange(m.Elements("Tabella").Select(e => LeggiTabella(e, cartella)));
            if (m.Attribute("estensione") != null)
            {
                double[] e = ((string)m.Attribute("estensione")).Split(' ').Select(v => double.Parse(v, C)).ToArray();
                var busta = new EnvelopeClass { SpatialReference = mappa.SpatialReference };
                busta.PutCoords(e[0], e[1], e[2], e[3]);
                mappa.Extent = busta;
            }
            return mappa;
        }

        static XElement ScriviMappa(Mappa mappa, string cartella)
        {
            var m = new XElement("Mappa", new XAttribute("nome", mappa.Name), new XAttribute("unita", mappa.MapUnits), new XAttribute("unitaDistanza", mappa.DistanceUnits));
            if (mappa.SpatialReference != null) m.Add(new XAttribute("riferimento", mappa.SpatialReference.Name));
            IEnvelope e = mappa.Schermo.VisibleBounds;
            if (e != null && !e.IsEmpty) m.Add(new XAttribute("estensione", string.Join(" ", new[] { e.XMin, e.YMin, e.XMax, e.YMax }.Select(v => v.ToString("R", C)))));
            m.Add(mappa.Strati.Select(s => ScriviStrato(s, cartella)), mappa.Tabelle.Select(t => ScriviTabella(t, cartella)));
            return m;
        }

        static void Comuni(XElement e, ILayer strato)
        {
            strato.Visible = (bool?)e.Attribute("visibile") ?? true;
            strato.MinimumScale = (double?)e.Attribute("minScala") ?? 0;
            strato.MaximumScale = (double?)e.Attribute("maxScala") ?? 0;
        }

        static ILayer LeggiStrato(XElement e, string cartella)
        {
            ILayer strato;
            if (e.Name == "Gruppo")
            {
                var gruppo = new GroupLayerClass { Expanded = (bool?)e.Attribute("espanso") ?? false };
                gruppo.Strati.AddRange(e.Elements().Select(f => LeggiStrato(f, cartella)));
                strato = gruppo;
            }
            else if (e.Name == "Wms") strato = new WMSMapLayerClass();
            else
            {
                var feature = new FeatureLayerClass { Sorgente = e };
                feature.FeatureClass = Dataset(e, "workspace", "dataset", cartella) as IFeatureClass;
                feature.Selectable = (bool?)e.Attribute("selezionabile") ?? true;
                feature.DefinitionExpression = (string)e.Attribute("definizione");
                feature.DisplayAnnotation = (bool?)e.Attribute("etichette") ?? false;
                feature.ScaleSymbols = (bool?)e.Attribute("scalaSimboli") ?? false;
                if (e.Element("Vestizione") != null) feature.Renderer = new ValoreConservato(e.Element("Vestizione").ToString());
                if (e.Element("Etichette") != null) feature.AnnotationProperties = new ValoreConservato(e.Element("Etichette").ToString());
                Vista(e, feature.Info, feature.Espressione, feature, cartella);
                strato = feature;
            }
            strato.Name = (string)e.Attribute("nome");
            Comuni(e, strato);
            return strato;
        }

        static XElement ScriviStrato(ILayer strato, string cartella)
        {
            XElement e;
            if (strato is GroupLayerClass gruppo)
                e = new XElement("Gruppo", new XAttribute("espanso", gruppo.Expanded), gruppo.Strati.Select(s => ScriviStrato(s, cartella)));
            else if (strato is FeatureLayerClass feature)
            {
                e = new XElement("Strato", Sorgente((ITable)feature.FeatureClass, "workspace", "dataset", cartella, feature.Sorgente),
                                 new XAttribute("selezionabile", feature.Selectable), new XAttribute("etichette", feature.DisplayAnnotation),
                                 new XAttribute("scalaSimboli", feature.ScaleSymbols));
                if (!string.IsNullOrEmpty(feature.DefinitionExpression)) e.Add(new XAttribute("definizione", feature.DefinitionExpression));
                if (feature.Renderer is ValoreConservato v) e.Add(XElement.Parse(v.Testo));
                if (feature.AnnotationProperties is ValoreConservato a) e.Add(XElement.Parse(a.Testo));
                ScriviVista(e, feature.Info, feature.Espressione, feature, cartella);
            }
            else if (strato is WMSMapLayerClass) e = new XElement("Wms");
            else throw new NotSupportedException("Map document with a layer of type " + strato.GetType().Name);
            e.Add(new XAttribute("nome", strato.Name ?? ""), new XAttribute("visibile", strato.Visible));
            if (strato.MinimumScale != 0) e.Add(new XAttribute("minScala", strato.MinimumScale));
            if (strato.MaximumScale != 0) e.Add(new XAttribute("maxScala", strato.MaximumScale));
            return e;
        }

        static IStandaloneTable LeggiTabella(XElement e, string cartella)
        {
            var tabella = new StandaloneTableClass { Table = Dataset(e, "workspace", "dataset", cartella), Name = (string)e.Attribute("nome"), Sorgente = e };
            Vista(e, tabella.Info, tabella.Espressione, tabella, cartella);
            return tabella;
        }

        static XElement ScriviTabella(IStandaloneTable t, string cartella)
        {
            var tabella = (StandaloneTableClass)t;
            var e = new XElement("Tabella", new XAttribute("nome", tabella.Name ?? ""), Sorgente(tabella.Table, "workspace", "dataset", cartella, tabella.Sorgente));
            ScriviVista(e, tabella.Info, tabella.Espressione, tabella, cartella);
            return e;
        }

        static void Vista(XElement e, InfoCampi info, EspressioneVisualizzazione espressione, IRelationshipClassCollectionEdit relazioni, string cartella)
        {
            espressione.Expression = (string)e.Attribute("espressione");
            espressione.IsExpressionSimple = (bool?)e.Attribute("espressioneSemplice") ?? true;
            foreach (XElement c in e.Elements("Campo"))
                info.Imposta((string)c.Attribute("nome"), (string)c.Attribute("alias"), (bool?)c.Attribute("visibile") ?? true, (bool?)c.Attribute("solaLettura"));
            foreach (XElement r in e.Elements("Relazione"))
            {
                var origine = Dataset(r, "origine", "datasetOrigine", cartella) as IObjectClass;
                var destinazione = Dataset(r, "destinazione", "datasetDestinazione", cartella) as IObjectClass;
                if (origine == null || destinazione == null) continue;
                relazioni.AddRelationshipClass(new MemoryRelationshipClassFactoryClass().Open((string)r.Attribute("nome"), origine, (string)r.Attribute("chiaveOrigine"),
                    destinazione, (string)r.Attribute("chiaveEsterna"), (string)r.Attribute("avanti"), (string)r.Attribute("indietro"),
                    (esriRelCardinality)Enum.Parse(typeof(esriRelCardinality), (string)r.Attribute("cardinalita"))));
            }
        }

        static void ScriviVista(XElement e, InfoCampi info, EspressioneVisualizzazione espressione, IRelationshipClassCollection relazioni, string cartella)
        {
            if (espressione.Expression != null) e.Add(new XAttribute("espressione", espressione.Expression), new XAttribute("espressioneSemplice", espressione.IsExpressionSimple));
            e.Add(info.Impostati.Select(c => new XElement("Campo", new XAttribute("nome", c.Key), new XAttribute("alias", c.Value.Alias ?? ""),
                                                        new XAttribute("visibile", c.Value.Visible), new XAttribute("solaLettura", c.Value.Readonly))));
            IEnumRelationshipClass elenco = relazioni.RelationshipClasses;
            for (IRelationshipClass r = elenco.Next(); r != null; r = elenco.Next())
                e.Add(new XElement("Relazione", new XAttribute("nome", (r as ClasseRelazione)?.Nome ?? r.ForwardPathLabel + r.BackwardPathLabel),
                    Sorgente((ITable)r.OriginClass, "origine", "datasetOrigine", cartella, null), new XAttribute("chiaveOrigine", r.OriginPrimaryKey),
                    Sorgente((ITable)r.DestinationClass, "destinazione", "datasetDestinazione", cartella, null), new XAttribute("chiaveEsterna", r.OriginForeignKey),
                    new XAttribute("avanti", r.ForwardPathLabel ?? ""), new XAttribute("indietro", r.BackwardPathLabel ?? ""), new XAttribute("cardinalita", r.Cardinality)));
        }

        /// <summary>The table or feature class an element names, or null when it can't be opened.</summary>
        static ITable Dataset(XElement e, string attributoWorkspace, string attributoDataset, string cartella)
        {
            string percorso = (string)e.Attribute(attributoWorkspace), nome = (string)e.Attribute(attributoDataset);
            if (percorso == null || nome == null) return null;
            if (percorso != "in_memory" && !Path.IsPathRooted(percorso)) percorso = Path.GetFullPath(Path.Combine(cartella, percorso));
            return Catalogo.Dataset(percorso + "/" + nome);
        }

        /// <summary>The attributes naming a dataset; a layer whose data was missing keeps the names it was read with.</summary>
        static object[] Sorgente(ITable tabella, string attributoWorkspace, string attributoDataset, string cartella, XElement letto)
        {
            var dataset = tabella as IDataset;
            if (dataset == null)
                return letto == null ? new object[0] : new object[] { letto.Attribute(attributoWorkspace), letto.Attribute(attributoDataset) }.Where(a => a != null).ToArray();
            string percorso = dataset.Workspace.PathName;
            if (cartella != null && percorso != "in_memory")
                percorso = Uri.UnescapeDataString(new Uri(cartella.TrimEnd('/') + "/").MakeRelativeUri(new Uri(percorso)).ToString());
            return new object[] { new XAttribute(attributoWorkspace, percorso), new XAttribute(attributoDataset, dataset.Name) };
        }
    }
}
