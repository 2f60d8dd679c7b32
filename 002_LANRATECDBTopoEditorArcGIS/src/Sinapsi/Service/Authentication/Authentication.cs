namespace LANRATEC.DBTopo.EditorArcGIS.Sinapsi.Service.Authentication {
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    public delegate void processCompletedEventHandler(object sender, processCompletedEventArgs e);
}
