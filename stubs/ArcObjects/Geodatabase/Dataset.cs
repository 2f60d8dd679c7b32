// Stand-in of ArcObjects' workspaces for the add-in's callers: datasets and their names by type,
// renames, store events, and edit operations that can be aborted (the rows as they were when the
// operation started are put back).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriWorkspaceType { esriFileSystemWorkspace = 0, esriLocalDatabaseWorkspace = 1, esriRemoteDatabaseWorkspace = 2 }

    public partial interface IDataset
    {
        IName FullName { get; }
        bool CanDelete();
        bool CanRename();
        void Rename(string Name);
    }

    public partial interface IWorkspace
    {
        esriWorkspaceType Type { get; }
        IEnumDataset get_Datasets(esriDatasetType DatasetType);
        IEnumDatasetName get_DatasetNames(esriDatasetType DatasetType);
    }

    public interface IWorkspace2 : IWorkspace
    {
        bool get_NameExists(esriDatasetType Type, string Name);
    }

    public partial interface IWorkspaceEdit
    {
        void AbortEditOperation();
    }

    public interface IWorkspaceEditControl
    {
        void SetStoreEventsRequired();
    }

    public partial interface IFeatureDataset
    {
        IEnumDataset Subsets { get; }
    }

    public interface IEnumDataset
    {
        IDataset Next();
        void Reset();
    }

    public interface IDatasetName
    {
        string Name { get; }
        esriDatasetType Type { get; }
        IWorkspaceName WorkspaceName { get; }
    }

    public interface IEnumDatasetName
    {
        IDatasetName Next();
        void Reset();
    }

    internal class Elenco<T> : IEnumDataset, IEnumDatasetName where T : class
    {
        readonly List<T> elementi;
        int prossimo;
        internal Elenco(IEnumerable<T> elementi) { this.elementi = elementi.ToList(); }
        internal T Prossimo() => prossimo < elementi.Count ? elementi[prossimo++] : null;
        IDataset IEnumDataset.Next() => (IDataset)Prossimo();
        IDatasetName IEnumDatasetName.Next() => (IDatasetName)Prossimo();
        public void Reset() => prossimo = 0;
    }

    /// <summary>The name of a dataset of a workspace: opening it opens the dataset.</summary>
    internal class NomeDataset : IDatasetName, IName
    {
        readonly Workspace ws;
        internal NomeDataset(Workspace ws, string nome, esriDatasetType tipo) { this.ws = ws; Name = nome; Type = tipo; }
        public string Name { get; }
        public esriDatasetType Type { get; }
        public IWorkspaceName WorkspaceName => ws.Nome;
        public object Open() => Type == esriDatasetType.esriDTFeatureDataset ? (object)ws.OpenFeatureDataset(Name) : ws.OpenTable(Name);
    }

    internal partial class Workspace : IWorkspace2, IWorkspaceEditControl
    {
        Dictionary<DataTable, Dictionary<DataRow, object[]>> operazione;

        /// <summary>The workspace fires the edit events of every store (an insert cursor's rows included).</summary>
        internal bool EventiStore { get; private set; }

        public esriWorkspaceType Type => this is DataSourcesFile.WorkspaceShapefile ? esriWorkspaceType.esriFileSystemWorkspace : esriWorkspaceType.esriLocalDatabaseWorkspace;

        internal IWorkspaceName Nome
        {
            get
            {
                IWorkspaceFactory fabbrica;
                if (this is DataSourcesFile.WorkspaceShapefile) fabbrica = new DataSourcesFile.ShapefileWorkspaceFactoryClass();
                else if (PathName.EndsWith(".gdb", StringComparison.OrdinalIgnoreCase)) fabbrica = new DataSourcesGDB.FileGDBWorkspaceFactoryClass();
                else fabbrica = new DataSourcesGDB.AccessWorkspaceFactoryClass();
                return new DataSourcesGDB.NomeWorkspace(PathName, fabbrica);
            }
        }

        IEnumerable<string> NomiFeatureDataset => Dati.ExtendedProperties.Keys.Cast<string>().Where(k => k.StartsWith("FeatureDataset.")).Select(k => k.Substring(15));

        /// <summary>The datasets of a type at the workspace's top level (feature classes of a feature dataset are its subsets).</summary>
        IEnumerable<NomeDataset> Datasets(esriDatasetType tipo)
        {
            var nomi = new List<NomeDataset>();
            if (tipo == esriDatasetType.esriDTAny || tipo == esriDatasetType.esriDTFeatureDataset)
                nomi.AddRange(NomiFeatureDataset.Select(n => new NomeDataset(this, n, esriDatasetType.esriDTFeatureDataset)));
            foreach (DataTable dati in Dati.Tables)
            {
                if (dati.ExtendedProperties.ContainsKey(Tabella.Dataset)) continue;
                var t = dati.ExtendedProperties.ContainsKey(Tabella.Forma) ? esriDatasetType.esriDTFeatureClass : esriDatasetType.esriDTTable;
                if (tipo == esriDatasetType.esriDTAny || tipo == t) nomi.Add(new NomeDataset(this, dati.TableName, t));
            }
            return nomi;
        }

        public IEnumDataset get_Datasets(esriDatasetType DatasetType) => new Elenco<object>(Datasets(DatasetType).Select(n => n.Open()));
        public IEnumDatasetName get_DatasetNames(esriDatasetType DatasetType) => new Elenco<object>(Datasets(DatasetType));

        public bool get_NameExists(esriDatasetType Type, string Name)
        {
            if (Type == esriDatasetType.esriDTFeatureDataset) return NomiFeatureDataset.Any(n => string.Equals(n, Name, StringComparison.OrdinalIgnoreCase));
            Tabella tabella = Trova(Name);
            return tabella != null && (Type == esriDatasetType.esriDTAny || (Type == esriDatasetType.esriDTFeatureClass) == tabella is IFeatureClass);
        }

        public void SetStoreEventsRequired() => EventiStore = true;

        /// <summary>Remembers every row's values: an aborted operation puts them back.</summary>
        void InizioOperazione()
        {
            operazione = Dati.Tables.Cast<DataTable>().ToDictionary(t => t, t => t.Rows.Cast<DataRow>()
                .Where(r => r.RowState != DataRowState.Deleted).ToDictionary(r => r, r => r.ItemArray));
        }

        public void AbortEditOperation()
        {
            if (operazione == null) throw new COMException("Nessuna operazione di modifica aperta", unchecked((int)0x80040353));
            foreach (var tabella in operazione)
            {
                foreach (DataRow riga in tabella.Key.Rows.Cast<DataRow>().Where(r => r.RowState == DataRowState.Added && !tabella.Value.ContainsKey(r)).ToList())
                    tabella.Key.Rows.Remove(riga);
                foreach (var prima in tabella.Value)
                {
                    if (prima.Key.RowState == DataRowState.Detached) { tabella.Key.Rows.Add(prima.Value); continue; }   // added in the session, then deleted
                    if (prima.Key.RowState == DataRowState.Deleted) prima.Key.RejectChanges();
                    if (!prima.Key.ItemArray.SequenceEqual(prima.Value)) prima.Key.ItemArray = prima.Value;
                }
            }
            operazione = null;
        }

        internal void Rinomina(Tabella tabella, string nome)
        {
            if (Trova(nome) != null) throw new COMException("Il dataset " + nome + " esiste già", unchecked((int)0x80040352));
            tabelle.Remove(tabella.Name);
            if (this is DataSourcesFile.WorkspaceShapefile)
                foreach (string file in Directory.GetFiles(PathName, tabella.Name + ".*"))
                    File.Move(file, Path.Combine(PathName, nome + Path.GetExtension(file)));
            tabella.Dati.TableName = nome;
            Conferma();
        }
    }

    internal partial class Tabella
    {
        public IName FullName => new NomeDataset(Ws, Name, this is IFeatureClass ? esriDatasetType.esriDTFeatureClass : esriDatasetType.esriDTTable);
        public bool CanDelete() => true;
        public bool CanRename() => true;
        public void Rename(string Name) => Ws.Rinomina(this, Name);
    }

    internal partial class FeatureDataset
    {
        public IName FullName => new NomeDataset(ws, Name, esriDatasetType.esriDTFeatureDataset);
        /// <summary>
        /// Here a feature dataset can be neither deleted nor renamed. A geodatabase in ArcObjects
        /// allows both.
        /// </summary>
        public bool CanDelete() => false;
        public bool CanRename() => false;
        public void Rename(string Name) => throw new NotSupportedException("IFeatureDataset.Rename");

        public IEnumDataset Subsets => new Elenco<object>(ws.Dati.Tables.Cast<DataTable>()
            .Where(t => (t.ExtendedProperties[Tabella.Dataset] as string) == Name).Select(t => (object)ws.Trova(t.TableName)));
    }
}
