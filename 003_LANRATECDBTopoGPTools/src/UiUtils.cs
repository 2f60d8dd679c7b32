/*
 * Writes validation errors as polygon features into an error feature class, and brackets
 * geodatabase edits with a start/stop pair. AvviaOperazione and ChiudiOperazione are called as a
 * pair: the bool returned by the first is passed to the second, so only a session opened by the
 * pair is saved and closed. FeatureError carries one error (identifier, type, description, code,
 * optional level and geometry) from the checking tools into the insert methods. Those methods copy
 * its values into named attributes and turn any non-polygon shape into a buffer polygon. Failures
 * inside their main block are rethrown as one generic exception about the error class.
 */
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.Carto;
using System;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using Microsoft.Win32;
using System.Collections.Generic;
using Helpers;
using Toolbox;
using System.Runtime.InteropServices;

namespace LANRATEC.DBTopo.GPTools
{
    public class UiUtils
    {      
        /// <summary>
        /// Starts an edit operation on the workspace of the data a tool updates. A session already
        /// open is used, and left open, as it is; otherwise one is opened here. Returns whether it
        /// was opened here, for ChiudiOperazione.
        /// </summary>
        public static bool AvviaOperazione(IWorkspaceEdit workspace)
        {
            // A null workspace yields false, so the matching ChiudiOperazione call, which also
            // returns on null, closes nothing.
            if (workspace == null) return false;
            bool avviaEdit = !workspace.IsBeingEdited();
            // avviaEdit is true only when no session is open; a tool run inside an edit session
            // someone else opened gets false and leaves that session to its owner.
            if (avviaEdit)
                workspace.StartEditing(false);
            workspace.StartEditOperation();
            return avviaEdit;
        }

        /// <summary>
        /// Stops the operation that AvviaOperazione started, and saves and closes the session only
        /// if AvviaOperazione opened it.
        /// </summary>
        public static void ChiudiOperazione(IWorkspaceEdit workspace, bool avviaEdit)
        {
            // A session that is already closed, or a null workspace, stops nothing, so a second
            // call after the session ends is harmless.
            if (workspace == null || !workspace.IsBeingEdited()) return;
            workspace.StopEditOperation();
            // Only a session opened by this pair is saved and closed; an outer session keeps its
            // edits pending.
            if (avviaEdit)
                workspace.StopEditing(true);
        }

        /// <summary>
        /// Creates and stores one error feature at once through CreateFeature, for callers that
        /// report a single error rather than a batch.
        /// </summary>
        public static void InserisciFeatureErroreClassi(string id_e, string _type, string _descrizione, string _codice, string _errorLevel, IFeatureClass _errori, ESRI.ArcGIS.Geometry.IGeometry _geometry)
        {
            try
            {
                IFeature featureErrori = _errori.CreateFeature();
                // Failures while setting attributes are swallowed, so the feature still gets its
                // shape and is stored, possibly with some attributes left unset.
                try
                {
                    int index = _errori.FindField("ID_E");
                    featureErrori.set_Value(index, id_e);
                    index = _errori.FindField("TY_E");
                    featureErrori.set_Value(index, _type);
                    index = _errori.FindField("DESC_ERR");
                    featureErrori.set_Value(index, _descrizione);
                    index = _errori.FindField("COD_ERR");
                    featureErrori.set_Value(index, _codice);
                    index = _errori.FindField("TIPO_ERR");
                    featureErrori.set_Value(index, _errorLevel);
                }
                catch (Exception) { }

                // Points and lines are replaced by a buffer of 1 map unit, so every stored error
                // shape is an area around the fault.
                if (_geometry.GeometryType != ESRI.ArcGIS.Geometry.esriGeometryType.esriGeometryPolygon)
                {
                    ESRI.ArcGIS.Geometry.ITopologicalOperator top = (ESRI.ArcGIS.Geometry.ITopologicalOperator)_geometry;
                    ESRI.ArcGIS.Geometry.IGeometry geo = top.Buffer(1);
                    featureErrori.Shape = geo;
                }
                else
                    featureErrori.Shape = _geometry;

                featureErrori.Store();
            }
            catch (Exception)
            {
                // The original exception is dropped; callers see only this message.
                throw new Exception("Problemi con la feature class degli errori");
            }
        }
    
        /// <summary>
        /// Batch insert: one feature buffer is reused for every item and sent through an insert
        /// cursor with buffering, so each item's values overwrite the previous ones before
        /// InsertFeature copies them.
        /// </summary>
        public static void InserisciFeatureErroreClassi(List<FeatureError> _listaErrori, string _errorLevel, IFeatureClass _errori)
        {
            IFeatureBuffer featureErrori = _errori.CreateFeatureBuffer();
            IFeatureCursor cursore = _errori.Insert(true);         

            try
            {
                foreach (FeatureError featureerrore in _listaErrori)
                {
                    // Field indexes are looked up by name for each item; the error class is read
                    // through the fields ID_E, TY_E, DESC_ERR, COD_ERR and TIPO_ERR.
                    int index = _errori.FindField("ID_E");
                    featureErrori.set_Value(index, featureerrore.Id_e);
                    index = _errori.FindField("TY_E");
                    featureErrori.set_Value(index, featureerrore.Ty_e);
                    index = _errori.FindField("DESC_ERR");
                    featureErrori.set_Value(index, featureerrore.Descrizione);
                    index = _errori.FindField("COD_ERR");
                    featureErrori.set_Value(index, featureerrore.Codice);
                    index = _errori.FindField("TIPO_ERR");                  
                    // The item's own Level wins when set. For example, items built with the
                    // five-argument FeatureError constructor have an empty Level, so every one of
                    // them gets _errorLevel.
                    string errorLevel = _errorLevel;
                    if(!string.IsNullOrEmpty(featureerrore.Level))
                        errorLevel = featureerrore.Level;
                    featureErrori.set_Value(index, errorLevel);

                    // Rows from plain tables have a null Shape. The buffer's shape is then cleared,
                    // so no geometry set by a previous item carries over to a table-row error.
                    if (featureerrore.Shape != null)
                    {                     

                        if (featureerrore.Shape.GeometryType == ESRI.ArcGIS.Geometry.esriGeometryType.esriGeometryPolygon)
                            featureErrori.Shape = featureerrore.Shape;
                        else
                        {
                            ESRI.ArcGIS.Geometry.ITopologicalOperator top = (ESRI.ArcGIS.Geometry.ITopologicalOperator)featureerrore.Shape;
                            // This batch uses a 0.2 map-unit buffer, where the single insert and
                            // the layer variant use 1.
                            ESRI.ArcGIS.Geometry.IGeometry geo = top.Buffer(.2);
                            featureErrori.Shape = geo;
                        }
                    }
                    else
                        featureErrori.Shape = null;
                    cursore.InsertFeature(featureErrori);
                }
                // Flush pushes the rows still held by the buffered cursor into the class before it
                // is released.
                cursore.Flush();
            }
            catch (Exception)
            {
                throw new Exception("Problemi con la feature class degli errori");
            }
            finally
            {
                // Runs in finally, so the cursor and buffer are freed even when an insert fails.
                ComReleaser.ReleaseCOMObject(cursore);
                ComReleaser.ReleaseCOMObject(featureErrori);
            }
        }

        /// <summary>
        /// Same batch insert for layer-level errors. Id_e goes to ID_F and Ty_e to ID_CV, every row
        /// gets _errorLevel whatever the item's Level, and non-polygon shapes are buffered by 1
        /// unit. Every item needs a Shape here, as there is no null branch.
        /// </summary>
        public static void InserisciFeatureErroreStrati(List<FeatureError> _listaErrori, string _errorLevel, IFeatureClass _errori)
        {
            IFeatureBuffer featureErrori = _errori.CreateFeatureBuffer();
            IFeatureCursor cursore = _errori.Insert(true);

            try
            {
                foreach (FeatureError featureerrore in _listaErrori)
                {
                    int index = _errori.FindField("ID_F");
                    featureErrori.set_Value(index, featureerrore.Id_e);
                    index = _errori.FindField("ID_CV");
                    featureErrori.set_Value(index, featureerrore.Ty_e);
                    index = _errori.FindField("DESC_ERR");
                    featureErrori.set_Value(index, featureerrore.Descrizione);
                    index = _errori.FindField("COD_ERR");
                    featureErrori.set_Value(index, featureerrore.Codice);
                    index = _errori.FindField("TIPO_ERR");
                    featureErrori.set_Value(index, _errorLevel);
                    if (featureerrore.Shape.GeometryType != ESRI.ArcGIS.Geometry.esriGeometryType.esriGeometryPolygon)
                    {
                        ESRI.ArcGIS.Geometry.ITopologicalOperator top = (ESRI.ArcGIS.Geometry.ITopologicalOperator)featureerrore.Shape;
                        ESRI.ArcGIS.Geometry.IGeometry geo = top.Buffer(1);
                        featureErrori.Shape = geo;
                    }
                    else
                        featureErrori.Shape = featureerrore.Shape;
                    cursore.InsertFeature(featureErrori);
                }
                cursore.Flush();
            }
            catch (Exception)
            {
                throw new Exception("Problemi con la feature class degli errori");
            }
            finally
            {
                ComReleaser.ReleaseCOMObject(cursore);
                ComReleaser.ReleaseCOMObject(featureErrori);
            }
        }

        
    }
    /// <summary>
    /// Read-only record of one error: values are fixed by a constructor and exposed only through
    /// getters.
    /// </summary>
    public class FeatureError
    {
        public string Id_e { get { return id_e; } }
        public string Ty_e { get { return ty_e; } }
        public string Descrizione { get { return descrizione; } }
        public string Codice { get { return codice; } }
        /// <summary>
        /// Empty unless the six-argument constructor sets it; InserisciFeatureErroreClassi treats
        /// an empty or null Level as "use the level passed in".
        /// </summary>
        public string Level { get { return level; } }
        public ESRI.ArcGIS.Geometry.IGeometry Shape { get { return shape; } }
        private string id_e;
        private string ty_e;
        private string descrizione;
        private string codice;
        private string level;
        private ESRI.ArcGIS.Geometry.IGeometry shape;



        // Errore senza geometria (righe di tabelle)
        public FeatureError(string _id_e, string _ty_e, string _descrizione, string _codice)
            : this(_id_e, _ty_e, _descrizione, _codice, null)
        {
        }
        /// <summary>
        /// Shape may be null for table rows; Level is set to empty so the batch insert falls back
        /// to its own level.
        /// </summary>
        public FeatureError(string _id_e, string _ty_e, string _descrizione, string _codice, ESRI.ArcGIS.Geometry.IGeometry _shape)
        {
            id_e = _id_e;
            ty_e = _ty_e;
            descrizione = _descrizione;
            codice = _codice;
            shape = _shape;
            level = string.Empty;
        }
        /// <summary>
        /// Sets an explicit level that overrides the batch level in InserisciFeatureErroreClassi,
        /// unless it is null or empty.
        /// </summary>
        public FeatureError(string _id_e, string _ty_e, string _descrizione, string _codice,string _level, ESRI.ArcGIS.Geometry.IGeometry _shape)
        {
            id_e = _id_e;
            ty_e = _ty_e;
            descrizione = _descrizione;
            codice = _codice;
            shape = _shape;
            level = _level;
        }
    }

}
