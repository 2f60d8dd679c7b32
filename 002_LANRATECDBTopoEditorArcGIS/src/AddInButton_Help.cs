/*
 * Help button whose constructor, click and update handlers are all empty, so a click does nothing
 * and ArcMap's default enabled state applies.
 */
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Geodatabase;

using LANRATEC.DBTopo.EditorArcGIS.DBInterface;
using LANRATEC.DBTopo.EditorArcGIS.Controlli;
using LANRATEC.DBTopo.EditorArcGIS.Properties;

namespace LANRATEC.DBTopo.EditorArcGIS
{
	public class AddInButton_Help : ESRI.ArcGIS.Desktop.AddIns.Button
	{
		public AddInButton_Help()
		{				
		}

		protected override void OnClick()
		{
			
		}

		protected override void OnUpdate()
		{
		}
	}

}
