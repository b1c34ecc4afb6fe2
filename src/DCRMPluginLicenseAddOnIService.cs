#pragma warning disable 1591

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="DCRMPluginLicenseAddOnIService")]
public interface DCRMPluginLicenseAddOnIService {
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DCRMPluginLicenseAddOnIService/AddPluginLicenseKey", ReplyAction="http://tempuri.org/DCRMPluginLicenseAddOnIService/AddPluginLicenseKeyResponse")]
    string AddPluginLicenseKey(string encryptedData, string templicensekey, string crmzoneid);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DCRMPluginLicenseAddOnIService/AddPluginLicenseKey", ReplyAction="http://tempuri.org/DCRMPluginLicenseAddOnIService/AddPluginLicenseKeyResponse")]
    System.Threading.Tasks.Task<string> AddPluginLicenseKeyAsync(string encryptedData, string templicensekey, string crmzoneid);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DCRMPluginLicenseAddOnIService/GetLicenseKey", ReplyAction="http://tempuri.org/DCRMPluginLicenseAddOnIService/GetLicenseKeyResponse")]
    string GetLicenseKey(string firstname, string lastname, string email, string domain, string sku, string licencetype, string crmzoneid);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DCRMPluginLicenseAddOnIService/GetLicenseKey", ReplyAction="http://tempuri.org/DCRMPluginLicenseAddOnIService/GetLicenseKeyResponse")]
    System.Threading.Tasks.Task<string> GetLicenseKeyAsync(string firstname, string lastname, string email, string domain, string sku, string licencetype, string crmzoneid);
}

#pragma warning restore 1591
