namespace EvbeDex.Web.WebServices {
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using Microsoft.Win32;
    using EvbeDex.Common;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    public delegate void GetSmarterMailSyncProductsCompletedEventHandler(object sender, GetSmarterMailSyncProductsCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    public delegate void GetProductVariablesCompletedEventHandler(object sender, GetProductVariablesCompletedEventArgs e);
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    public delegate void GetSmarterMailSyncProductsExCompletedEventHandler(object sender, GetSmarterMailSyncProductsExCompletedEventArgs e);
}
