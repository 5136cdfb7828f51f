namespace EvbeDex.Web.WebServices {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ProductInfoSoap", Namespace="http://www.productvendor.example/services/")]
    public class ProductInfo : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GetSmarterMailSyncProductsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetSmarterMailSyncProductsExOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetProductVariablesOperationCompleted;
        
        public ProductInfo() {
            this.Url = "http://www.productvendor.example/services/productinfo.asmx";
        }
        
        public event GetSmarterMailSyncProductsCompletedEventHandler GetSmarterMailSyncProductsCompleted;
        
        public event GetSmarterMailSyncProductsExCompletedEventHandler GetSmarterMailSyncProductsExCompleted;
        
        public event GetProductVariablesCompletedEventHandler GetProductVariablesCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.productvendor.example/services/GetSmarterMailSyncProducts", RequestNamespace="http://www.productvendor.example/services/", ResponseNamespace="http://www.productvendor.example/services/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public MasterProductInfo[] GetSmarterMailSyncProducts() {
            object[] results = this.Invoke("GetSmarterMailSyncProducts", new object[0]);
            return ((MasterProductInfo[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetSmarterMailSyncProducts(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetSmarterMailSyncProducts", new object[0], callback, asyncState);
        }
        
        public MasterProductInfo[] EndGetSmarterMailSyncProducts(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((MasterProductInfo[])(results[0]));
        }
        
        public void GetSmarterMailSyncProductsAsync() {
            this.GetSmarterMailSyncProductsAsync(null);
        }
        
        public void GetSmarterMailSyncProductsAsync(object userState) {
            if ((this.GetSmarterMailSyncProductsOperationCompleted == null)) {
                this.GetSmarterMailSyncProductsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetSmarterMailSyncProductsOperationCompleted);
            }
            this.InvokeAsync("GetSmarterMailSyncProducts", new object[0], this.GetSmarterMailSyncProductsOperationCompleted, userState);
        }
        
        private void OnGetSmarterMailSyncProductsOperationCompleted(object arg) {
            if ((this.GetSmarterMailSyncProductsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetSmarterMailSyncProductsCompleted(this, new GetSmarterMailSyncProductsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.productvendor.example/services/GetSmarterMailSyncProductsEx", RequestNamespace="http://www.productvendor.example/services/", ResponseNamespace="http://www.productvendor.example/services/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public MasterProductInfoEx[] GetSmarterMailSyncProductsEx(string[] properties) {
            object[] results = this.Invoke("GetSmarterMailSyncProductsEx", new object[] {
                        properties});
            return ((MasterProductInfoEx[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetSmarterMailSyncProductsEx(string[] properties, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetSmarterMailSyncProductsEx", new object[] {
                        properties}, callback, asyncState);
        }
        
        public MasterProductInfoEx[] EndGetSmarterMailSyncProductsEx(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((MasterProductInfoEx[])(results[0]));
        }
        
        public void GetSmarterMailSyncProductsExAsync(string[] properties) {
            this.GetSmarterMailSyncProductsExAsync(properties, null);
        }
        
        public void GetSmarterMailSyncProductsExAsync(string[] properties, object userState) {
            if ((this.GetSmarterMailSyncProductsExOperationCompleted == null)) {
                this.GetSmarterMailSyncProductsExOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetSmarterMailSyncProductsExOperationCompleted);
            }
            this.InvokeAsync("GetSmarterMailSyncProductsEx", new object[] {
                        properties}, this.GetSmarterMailSyncProductsExOperationCompleted, userState);
        }
        
        private void OnGetSmarterMailSyncProductsExOperationCompleted(object arg) {
            if ((this.GetSmarterMailSyncProductsExCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetSmarterMailSyncProductsExCompleted(this, new GetSmarterMailSyncProductsExCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.productvendor.example/services/GetProductVariables", RequestNamespace="http://www.productvendor.example/services/", ResponseNamespace="http://www.productvendor.example/services/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] GetProductVariables(string[] properties) {
            object[] results = this.Invoke("GetProductVariables", new object[] {
                        properties});
            return ((string[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetProductVariables(string[] properties, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetProductVariables", new object[] {
                        properties}, callback, asyncState);
        }
        
        public string[] EndGetProductVariables(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        public void GetProductVariablesAsync(string[] properties) {
            this.GetProductVariablesAsync(properties, null);
        }
        
        public void GetProductVariablesAsync(string[] properties, object userState) {
            if ((this.GetProductVariablesOperationCompleted == null)) {
                this.GetProductVariablesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetProductVariablesOperationCompleted);
            }
            this.InvokeAsync("GetProductVariables", new object[] {
                        properties}, this.GetProductVariablesOperationCompleted, userState);
        }
        
        private void OnGetProductVariablesOperationCompleted(object arg) {
            if ((this.GetProductVariablesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetProductVariablesCompleted(this, new GetProductVariablesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.productvendor.example/services/")]
    public class MasterProductInfo {
        
        private string productNameField;
        
        private string productIDField;
        
        public string DisplayName {
            get {
                return this.productNameField;
            }
            set {
                this.productNameField = value;
            }
        }
        
        public string ProductID {
            get {
                return this.productIDField;
            }
            set {
                this.productIDField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.productvendor.example/services/")]
    public class MasterProductInfoEx {
        
        private string productNameField;
        
        private string productIDField;
        
        private string[] variablesField;
        
        public string DisplayName {
            get {
                return this.productNameField;
            }
            set {
                this.productNameField = value;
            }
        }
        
        public string ProductID {
            get {
                return this.productIDField;
            }
            set {
                this.productIDField = value;
            }
        }

        public string[] Variables
        {
            get
            {
                return this.variablesField;
            }
            set
            {
                this.variablesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GetSmarterMailSyncProductsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal GetSmarterMailSyncProductsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public MasterProductInfo[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((MasterProductInfo[])(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GetSmarterMailSyncProductsExCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal GetSmarterMailSyncProductsExCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public MasterProductInfoEx[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((MasterProductInfoEx[])(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GetProductVariablesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal GetProductVariablesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string[])(this.results[0]));
            }
        }
    }
}
