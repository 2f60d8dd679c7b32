namespace LANRATEC.DBTopo.EditorArcGIS.ACI.Service.AggiornaGeometrie {
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    public delegate void updateCompletedEventHandler(object sender, updateCompletedEventArgs e);
}

namespace LANRATEC.DBTopo.EditorArcGIS.ACI.Service.RicercaAtto {
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    public delegate void findCompletedEventHandler(object sender, findCompletedEventArgs e);
}

namespace LANRATEC.DBTopo.EditorArcGIS.ACI.Service.VisuraAtto {
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    public delegate void viewCompletedEventHandler(object sender, viewCompletedEventArgs e);
}

namespace LANRATEC.DBTopo.EditorArcGIS.ACI.Service.VisuraCivico {
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    public delegate void viewCompletedEventHandler(object sender, viewCompletedEventArgs e);
}

namespace LANRATEC.DBTopo.EditorArcGIS.ACI.Service.VisuraEdificio {
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    public delegate void viewCompletedEventHandler(object sender, viewCompletedEventArgs e);
}

namespace LANRATEC.DBTopo.EditorArcGIS.ACI.Service.VisuraLotto {
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    public delegate void viewCompletedEventHandler(object sender, viewCompletedEventArgs e);
}

namespace LANRATEC.DBTopo.EditorArcGIS.ACI.Service.VisuraVia {
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    public delegate void viewCompletedEventHandler(object sender, viewCompletedEventArgs e);
}
