/*
 * Wraps geodatabase search cursors as lazy sequences of features or rows. The cursor is opened on
 * the first step of enumeration, not when the method is called. It is released in a finally block
 * when enumeration ends.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using System.Collections;

namespace LANRATEC.DBTopo
{
    public static class Extensions
    {
        #region metodi di search modificati
        /// <summary>
        /// Lazy wrapper over a search cursor. The cursor is released when enumeration ends, also
        /// when a consumer stops early, with break or an exception.
        /// </summary>
        public static IEnumerable<IFeature> SearchIter(this IFeatureClass featureClass, IQueryFilter queryFilter = null, bool recycling = false)
        {
            IFeatureCursor cursor;
            try
            {
                // Because this is an iterator, Search runs only on the first MoveNext. Any failure
                // there surfaces at that point, replaced by an exception with a fixed message and
                // no inner exception.
                cursor = featureClass.Search(queryFilter, recycling);   
            }
            catch(Exception )
            {
                throw new Exception("Controllare che la sintassi della query sia corretta");
            }
            
            IFeature feat;
            try
            {
                while ((feat = cursor.NextFeature()) != null)
                    yield return feat;
            }
            finally
            {
                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursor);
            }
            // Sits outside the finally, so it runs only when the cursor is exhausted, not after a
            // break or an exception.
            GC.Collect();
        }

        /// <summary>
        /// Same contract as the feature overload, for plain table rows through ICursor.NextRow.
        /// </summary>
        public static IEnumerable<IRow> SearchIter(this ITable table, IQueryFilter queryFilter = null, bool recycling = false)
        {
            ICursor cursor;
            try
            {
                cursor = table.Search(queryFilter, recycling);
            }
            catch (Exception)
            {
                throw new Exception("Controllare che la sintassi della query sia corretta");
            }

            IRow row;
            try
            {
                while ((row = cursor.NextRow()) != null)
                    yield return row;
            }
            finally
            {
                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(cursor);
            }
            GC.Collect();

        }
        #endregion
    }
}
