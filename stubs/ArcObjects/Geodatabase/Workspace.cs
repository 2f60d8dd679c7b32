// Stand-in of an ArcObjects workspace: its datasets are System.Data tables of one DataSet; the kinds
// of workspace differ only in where they keep it (nowhere for in_memory, one XML document for a
// personal or file geodatabase, shapefiles for a folder).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    internal enum Modifica { Creata, Modificata, Cancellata, Inserita }   // Creata: an empty row (CreateRow), stored later; Inserita: by an insert cursor

    internal partial class Workspace : IWorkspace, IFeatureWorkspace, IWorkspaceEdit
    {
        internal readonly DataSet Dati = new DataSet("Geodatabase");
        readonly Dictionary<string, Tabella> tabelle = new Dictionary<string, Tabella>(StringComparer.OrdinalIgnoreCase);
        bool inModifica;

        internal Workspace(string percorso) { PathName = percorso; }

        public string PathName { get; }

        /// <summary>Every creation, change and deletion of a row passes here: an editor hooks its events on this.</summary>
        internal event Action<IRow, Modifica> RigaModificata;
        /// <summary>For the maps: a row of any workspace is deleted (ArcMap takes it out of the layers' selection).</summary>
        internal static event Action<IRow> Cancellazione;

        internal void Registra(IRow riga, Modifica modifica, bool rinvia = false)
        {
            RigaModificata?.Invoke(riga, modifica);
            if (modifica == Modifica.Cancellata) Cancellazione?.Invoke(riga);
            if (!rinvia) Conferma();
        }

        /// <summary>Outside an edit session every change is written at once.</summary>
        internal void Conferma()
        {
            if (inModifica) return;
            Dati.AcceptChanges();
            Salva();
        }

        protected virtual void Salva() { }
        /// <summary>Its data on disk were changed from outside since it read or wrote them (a folder of shapefiles).</summary>
        internal virtual bool Cambiato => false;
        protected virtual bool DistingueMaiuscole => true;
        internal virtual int PrimoOID => 1;

        internal Tabella Trova(string nome)
        {
            nome = nome.Substring(nome.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            Tabella tabella;
            if (tabelle.TryGetValue(nome, out tabella) && Dati.Tables.Contains(tabella.Dati.TableName)) return tabella;
            DataTable dati = Dati.Tables.Cast<DataTable>().FirstOrDefault(t => string.Equals(t.TableName, nome, StringComparison.OrdinalIgnoreCase));
            if (dati == null) return null;
            dati.CaseSensitive = DistingueMaiuscole;
            return tabelle[nome] = dati.ExtendedProperties.ContainsKey(Tabella.Forma) ? new ClasseFeature(this, dati) : new Tabella(this, dati);
        }

        Tabella Apri(string nome)
        {
            return Trova(nome) ?? throw new COMException("Dataset " + nome + " non trovato in " + PathName, unchecked((int)0x80040351));
        }

        internal void Rimuovi(Tabella tabella)
        {
            Dati.Tables.Remove(tabella.Dati);
            tabelle.Remove(tabella.Name);
            Conferma();
        }

        internal Tabella Crea(string nome, IFields campi, string campoForma, string featureDataset)
        {
            if (Trova(nome) != null) throw new COMException("Il dataset " + nome + " esiste già", unchecked((int)0x80040352));
            DataTable dati = Tabella.Schema(nome, campi, campoForma, this);
            if (featureDataset != null) dati.ExtendedProperties[Tabella.Dataset] = featureDataset;
            Dati.Tables.Add(dati);
            Conferma();
            return Trova(nome);
        }

        internal void RegistraDominio(IDomain dominio)
        {
            var codificato = dominio as CodedValueDomainClass ?? throw new NotSupportedException("IDomain of type " + dominio.Type);
            Dati.ExtendedProperties["Dominio." + dominio.Name] = codificato.Testo;
        }

        internal IDomain Dominio(string nome)
        {
            string testo = Dati.ExtendedProperties["Dominio." + nome] as string;
            return testo == null ? null : CodedValueDomainClass.DaTesto(nome, testo);
        }

        public IFeatureClass OpenFeatureClass(string name)
        {
            return Apri(name) as IFeatureClass ?? throw new COMException(name + " non è una feature class", unchecked((int)0x80040351));
        }

        public ITable OpenTable(string name) => Apri(name);

        public IFeatureDataset OpenFeatureDataset(string name)
        {
            if (!Dati.ExtendedProperties.ContainsKey("FeatureDataset." + name)) throw new COMException("Feature dataset " + name + " non trovato", unchecked((int)0x80040351));
            return new FeatureDataset(this, name);
        }

        /// <summary>
        /// This stub keeps only the spatial reference's name as text, unlike ArcObjects, where the
        /// feature dataset takes the spatial reference itself.
        /// </summary>
        public IFeatureDataset CreateFeatureDataset(string name, ISpatialReference spatialReference)
        {
            Dati.ExtendedProperties["FeatureDataset." + name] = spatialReference?.Name ?? "";
            Conferma();
            return new FeatureDataset(this, name);
        }

        /// <summary>
        /// CLSID, EXTCLSID, featureType and configKeyword are ignored here and in CreateTable,
        /// unlike ArcObjects, where they set the class's behavior and storage. Only the name,
        /// fields and shape field shape the table.
        /// </summary>
        public IFeatureClass CreateFeatureClass(string name, IFields fields, UID CLSID, UID EXTCLSID, esriFeatureType featureType, string shapeFieldName, string configKeyword)
        {
            return (IFeatureClass)Crea(name, fields, shapeFieldName, null);
        }

        public ITable CreateTable(string name, IFields fields, UID CLSID, UID EXTCLSID, string configKeyword) => Crea(name, fields, null, null);

        /// <summary>
        /// withUndoRedo is ignored in this stub, unlike ArcObjects, where it turns on undo and redo
        /// of edit operations. Here starting an edit session only accepts pending changes and makes
        /// Conferma hold later changes until StopEditing.
        /// </summary>
        public void StartEditing(bool withUndoRedo)
        {
            Dati.AcceptChanges();
            inModifica = true;
        }

        public void StopEditing(bool saveEdits)
        {
            if (!saveEdits) Dati.RejectChanges();
            inModifica = false;
            Conferma();
        }

        public void StartEditOperation()
        {
            if (!inModifica) throw new COMException("Nessuna sessione di modifica aperta", unchecked((int)0x80040353));
            InizioOperazione();
        }

        public void StopEditOperation() => operazione = null;
        public bool IsBeingEdited() => inModifica;
    }

    internal partial class FeatureDataset : IFeatureDataset, IDataset
    {
        readonly Workspace ws;
        internal FeatureDataset(Workspace ws, string nome) { this.ws = ws; Name = nome; }
        public string Name { get; }
        public string BrowseName => Name;
        public IWorkspace Workspace => ws;
        /// <summary>
        /// Delete always throws in this stub, unlike ArcObjects, where it deletes the feature
        /// dataset.
        /// </summary>
        public void Delete() => throw new NotSupportedException("IFeatureDataset.Delete");

        public IFeatureClass CreateFeatureClass(string name, IFields fields, UID CLSID, UID EXTCLSID, esriFeatureType featureType, string shapeFieldName, string configKeyword)
        {
            return (IFeatureClass)ws.Crea(name, fields, shapeFieldName, Name);
        }
    }

    /// <summary>A personal (.mdb) or file (.gdb) geodatabase, kept in one XML document (the .mdb file, or dati.xml in the .gdb folder).</summary>
    internal class WorkspaceXml : Workspace
    {
        readonly string file;

        internal WorkspaceXml(string percorso) : base(percorso)
        {
            file = percorso.EndsWith(".gdb", StringComparison.OrdinalIgnoreCase) ? global::System.IO.Path.Combine(percorso, "dati.xml") : percorso;
            if (global::System.IO.File.Exists(file)) Dati.ReadXml(file, XmlReadMode.ReadSchema);
            Dati.AcceptChanges();
        }

        protected override bool DistingueMaiuscole => file != PathName;   // Access compares text ignoring case

        protected override void Salva()
        {
            global::System.IO.Directory.CreateDirectory(global::System.IO.Path.GetDirectoryName(file));
            Dati.WriteXml(file, XmlWriteMode.WriteSchema);
        }
    }
}
