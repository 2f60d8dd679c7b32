namespace LANRATEC.DBTopo.EditorArcGIS.Proxy {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="DBTRLoginServicePortBinding", Namespace="http://ejb.dbtr.service.example/")]
    public partial class DBTRLoginService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback loginOperationCompleted;
        
        /// <remarks/>
        public DBTRLoginService() {
            this.Url = AddInExtension_EditorDBTopo.Settings.Servizio_Regionale_Login;
        }
        
        /// <remarks/>
        public event loginCompletedEventHandler loginCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("loginResponse", Namespace="http://ejb.dbtr.service.example/")]
        public loginResponse login([System.Xml.Serialization.XmlElementAttribute("login", Namespace="http://ejb.dbtr.service.example/")] login login1) {
            object[] results = this.Invoke("login", new object[] {
                        login1});
            return ((loginResponse)(results[0]));
        }
        
        /// <remarks/>
        public void loginAsync(login login1) {
            this.loginAsync(login1, null);
        }
        
        /// <remarks/>
        public void loginAsync(login login1, object userState) {
            if ((this.loginOperationCompleted == null)) {
                this.loginOperationCompleted = new System.Threading.SendOrPostCallback(this.OnloginOperationCompleted);
            }
            this.InvokeAsync("login", new object[] {
                        login1}, this.loginOperationCompleted, userState);
        }
        
        private void OnloginOperationCompleted(object arg) {
            if ((this.loginCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.loginCompleted(this, new loginCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="PrenotaPropostaServicePortBinding", Namespace="http://ejb.dbtr.service.example/")]
    public partial class PrenotaPropostaService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback dbtrPrenotaPropostaOperationCompleted;
        
        /// <remarks/>
        public PrenotaPropostaService() {
            this.Url = AddInExtension_EditorDBTopo.Settings.Servizio_Regionale_Prenotazione;
        }
        
        /// <remarks/>
        public event dbtrPrenotaPropostaCompletedEventHandler dbtrPrenotaPropostaCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("dbtrPrenotaPropostaResponse", Namespace="http://ejb.dbtr.service.example/")]
        public dbtrPrenotaPropostaResponse dbtrPrenotaProposta([System.Xml.Serialization.XmlElementAttribute("dbtrPrenotaProposta", Namespace="http://ejb.dbtr.service.example/")] dbtrPrenotaProposta dbtrPrenotaProposta1) {
            object[] results = this.Invoke("dbtrPrenotaProposta", new object[] {
                        dbtrPrenotaProposta1});
            return ((dbtrPrenotaPropostaResponse)(results[0]));
        }
        
        /// <remarks/>
        public void dbtrPrenotaPropostaAsync(dbtrPrenotaProposta dbtrPrenotaProposta1) {
            this.dbtrPrenotaPropostaAsync(dbtrPrenotaProposta1, null);
        }
        
        /// <remarks/>
        public void dbtrPrenotaPropostaAsync(dbtrPrenotaProposta dbtrPrenotaProposta1, object userState) {
            if ((this.dbtrPrenotaPropostaOperationCompleted == null)) {
                this.dbtrPrenotaPropostaOperationCompleted = new System.Threading.SendOrPostCallback(this.OndbtrPrenotaPropostaOperationCompleted);
            }
            this.InvokeAsync("dbtrPrenotaProposta", new object[] {
                        dbtrPrenotaProposta1}, this.dbtrPrenotaPropostaOperationCompleted, userState);
        }
        
        private void OndbtrPrenotaPropostaOperationCompleted(object arg) {
            if ((this.dbtrPrenotaPropostaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.dbtrPrenotaPropostaCompleted(this, new dbtrPrenotaPropostaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ElaboraUploadConsegnaServicePortBinding", Namespace="http://ejb.dbtr.service.example/")]
    public partial class ElaboraUploadConsegnaService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback uploadNuovaConsegnaOperationCompleted;
        
        private System.Threading.SendOrPostCallback uploadFormaleOperationCompleted;
        
        /// <remarks/>
        public ElaboraUploadConsegnaService() {
            this.Url = AddInExtension_EditorDBTopo.Settings.Servizio_Regionale_Upload;
        }
        
        /// <remarks/>
        public event uploadNuovaConsegnaCompletedEventHandler uploadNuovaConsegnaCompleted;
        
        /// <remarks/>
        public event uploadFormaleCompletedEventHandler uploadFormaleCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://ejb.dbtr.service.example/", ResponseNamespace="http://ejb.dbtr.service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string uploadNuovaConsegna([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] parameterWSUploadConsegna arg0) {
            object[] results = this.Invoke("uploadNuovaConsegna", new object[] {
                        arg0});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void uploadNuovaConsegnaAsync(parameterWSUploadConsegna arg0) {
            this.uploadNuovaConsegnaAsync(arg0, null);
        }
        
        /// <remarks/>
        public void uploadNuovaConsegnaAsync(parameterWSUploadConsegna arg0, object userState) {
            if ((this.uploadNuovaConsegnaOperationCompleted == null)) {
                this.uploadNuovaConsegnaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnuploadNuovaConsegnaOperationCompleted);
            }
            this.InvokeAsync("uploadNuovaConsegna", new object[] {
                        arg0}, this.uploadNuovaConsegnaOperationCompleted, userState);
        }
        
        private void OnuploadNuovaConsegnaOperationCompleted(object arg) {
            if ((this.uploadNuovaConsegnaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.uploadNuovaConsegnaCompleted(this, new uploadNuovaConsegnaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://ejb.dbtr.service.example/", ResponseNamespace="http://ejb.dbtr.service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string uploadFormale([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] parameterWSUploadFormale arg0) {
            object[] results = this.Invoke("uploadFormale", new object[] {
                        arg0});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void uploadFormaleAsync(parameterWSUploadFormale arg0) {
            this.uploadFormaleAsync(arg0, null);
        }
        
        /// <remarks/>
        public void uploadFormaleAsync(parameterWSUploadFormale arg0, object userState) {
            if ((this.uploadFormaleOperationCompleted == null)) {
                this.uploadFormaleOperationCompleted = new System.Threading.SendOrPostCallback(this.OnuploadFormaleOperationCompleted);
            }
            this.InvokeAsync("uploadFormale", new object[] {
                        arg0}, this.uploadFormaleOperationCompleted, userState);
        }
        
        private void OnuploadFormaleOperationCompleted(object arg) {
            if ((this.uploadFormaleCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.uploadFormaleCompleted(this, new uploadFormaleCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
}
