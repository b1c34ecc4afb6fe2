[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public class DCRMPluginLicenseAddOnIServiceClient : System.ServiceModel.ClientBase<DCRMPluginLicenseAddOnIService>, DCRMPluginLicenseAddOnIService {
    
    public DCRMPluginLicenseAddOnIServiceClient() {
    }
    
    public DCRMPluginLicenseAddOnIServiceClient(string endpointConfigurationName) : 
            base(endpointConfigurationName) {
    }
    
    public DCRMPluginLicenseAddOnIServiceClient(string endpointConfigurationName, string remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }
    
    public DCRMPluginLicenseAddOnIServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }
    
    public DCRMPluginLicenseAddOnIServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(binding, remoteAddress) {
    }
    
    public string AddPluginLicenseKey(string encryptedData, string templicensekey, string crmzoneid) {
        return base.Channel.AddPluginLicenseKey(encryptedData, templicensekey, crmzoneid);
    }
    
    public System.Threading.Tasks.Task<string> AddPluginLicenseKeyAsync(string encryptedData, string templicensekey, string crmzoneid) {
        return base.Channel.AddPluginLicenseKeyAsync(encryptedData, templicensekey, crmzoneid);
    }

    public string GetLicenseKey(string firstname, string lastname, string email, string domain, string sku, string licencetype, string crmzoneid) {
        return base.Channel.GetLicenseKey(firstname, lastname, email, domain, sku, licencetype, crmzoneid);
    }
    
    public System.Threading.Tasks.Task<string> GetLicenseKeyAsync(string firstname, string lastname, string email, string domain, string sku, string licencetype, string crmzoneid) {
        return base.Channel.GetLicenseKeyAsync(firstname, lastname, email, domain, sku, licencetype, crmzoneid);
    }
}
