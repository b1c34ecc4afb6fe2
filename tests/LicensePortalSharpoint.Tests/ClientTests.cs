using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using Xunit;

[Collection("licence service")]
public class ClientTests
{
    [Fact]
    public async Task The_client_gets_the_refusal_with_what_it_sent_echoed()
    {
        var client = new DCRMPluginLicenseAddOnIServiceClient(
            new CustomBinding(new HttpsTransportBindingElement()), new EndpointAddress(LicenseServiceFixture.Address));

        Assert.Equal(
            """{"LicenseKey":null,"SKU":"portal-sku","Domain":"contoso.example","IsSuccess":false,"IsActive":false,"IsTrial":false,"Message":"License refused"}""",
            client.GetLicenseKey("Ann", "Lee", "ann@contoso.example", "contoso.example", "portal-sku", "trial", "UTC"));
        // Here only LicenseKey is echoed, as temp-key, so SKU and Domain stay null.
        Assert.Equal(
            """{"LicenseKey":"temp-key","SKU":null,"Domain":null,"IsSuccess":false,"IsActive":false,"IsTrial":false,"Message":"License refused"}""",
            await client.AddPluginLicenseKeyAsync("encrypted", "temp-key", "UTC"));
        client.Close();
    }
}
