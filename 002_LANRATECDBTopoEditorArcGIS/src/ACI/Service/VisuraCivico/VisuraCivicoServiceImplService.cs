namespace LANRATEC.DBTopo.EditorArcGIS.ACI.Service.VisuraCivico {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;

    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="VisuraCivicoServiceBinding", Namespace="http://service.aci.vendor.example/")]
    public partial class VisuraCivicoServiceImplService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback viewOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public VisuraCivicoServiceImplService() {
            this.Url = AddInExtension_EditorDBTopo.Settings.Servizio_ACI_VisuraCivico;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event viewCompletedEventHandler viewCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("viewResponse", Namespace="http://service.aci.vendor.example/")]
        public viewResponse view([System.Xml.Serialization.XmlElementAttribute("view", Namespace="http://service.aci.vendor.example/")] view view1) {
            object[] results = this.Invoke("view", new object[] {
                        view1});
            return ((viewResponse)(results[0]));
        }
        
        /// <remarks/>
        public void viewAsync(view view1) {
            this.viewAsync(view1, null);
        }
        
        /// <remarks/>
        public void viewAsync(view view1, object userState) {
            if ((this.viewOperationCompleted == null)) {
                this.viewOperationCompleted = new System.Threading.SendOrPostCallback(this.OnviewOperationCompleted);
            }
            this.InvokeAsync("view", new object[] {
                        view1}, this.viewOperationCompleted, userState);
        }
        
        private void OnviewOperationCompleted(object arg) {
            if ((this.viewCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.viewCompleted(this, new viewCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
}
