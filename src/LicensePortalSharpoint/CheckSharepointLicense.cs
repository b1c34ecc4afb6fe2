/*
 * A CRM plug-in that checks a licence: given a reference to a new_briritiadatacall record, it
 * follows that record's new_datatableid to a new_briritiadata record. It sends that record's
 * stored values and the caller's time zone name to a remote licence service over WCF, then parses
 * the JSON reply into GetTrialPluginResponse. On a successful reply that has an expiry date, it
 * overwrites the data record with the returned values and reformats the date with the user's date
 * format. Once both records are found, the result or the caught error is written as one
 * comma-separated string to the CheckSharepointLicenseResponse output parameter. EncryptString and
 * DecryptString are a matching AES pair that Execute does not call.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;


namespace LicensePortalSharpoint
{
    /// <summary>
    /// CRM creates the plug-in through one of its constructors and then calls Execute for each
    /// triggering message.
    /// </summary>
    public class CheckSharepointLicense : IPlugin
    {
        // The licence service's address; a non-empty unsecure configuration of the plug-in step
        // replaces it.
        private readonly string licenseServiceAddress = "https://licensing.example/DCRMPluginLicenseAddOn.svc";

        /// <summary>
        /// Keeps the built-in default service address.
        /// </summary>
        public CheckSharepointLicense()
        {
        }

        // CRM hands the plug-in step's unsecure and secure configuration to this constructor.
        public CheckSharepointLicense(string unsecureConfig, string secureConfig)
        {
            // A null or empty configuration leaves the default address in place.
            if (!string.IsNullOrEmpty(unsecureConfig))
            {
                licenseServiceAddress = unsecureConfig;
            }
        }

        /// <summary>
        /// Returns nothing directly; the caller reads the output parameter. Nothing is written when
        /// Target is missing or is not an EntityReference, or when either lookup finds no row.
        /// </summary>
        public void Execute(IServiceProvider serviceProvider)
        {
            // Set to the stored new_product value just before the service call, so error strings
            // produced after that point end with it; earlier errors end with an empty field.
            string Encryptedvalues = "";
            //Extract the tracing service for use in debugging sandboxed plug-ins.
            ITracingService tracer = (ITracingService)serviceProvider.GetService(typeof(ITracingService));
            IPluginExecutionContext context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            // The InputParameters collection contains all the data passed in the message request.
            if (context.InputParameters.Contains("Target") && context.InputParameters["Target"] is EntityReference)
            {
                // Obtain the target entity from the input parameters.  
                EntityReference entity = (EntityReference)context.InputParameters["Target"];
                // Obtain the organization service reference which you will need for    
                IOrganizationServiceFactory factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
                // Queries and updates run with the calling user's rights.
                IOrganizationService service = factory.CreateOrganizationService(context.UserId);
                //  web service calls.     
                try
                {
                    string strToken = string.Empty;
                    string Domain = "";
                    Guid entityid = entity.Id;

                    // Filters on the record's own id, so at most one row comes back; only the link
                    // to the data record is read.
                    var queryexpressionbriritiadatacall = new QueryExpression
                    {
                        Distinct = false,
                        EntityName = "new_briritiadatacall",
                        
                        ColumnSet = new ColumnSet("new_datatableid"),
                        Criteria = {
                            Conditions = {
                                 new ConditionExpression("new_briritiadatacallid",ConditionOperator.Equal,entityid)
                            }
                        }
                    };
                    
                    var briritiadatacall = service.RetrieveMultiple(queryexpressionbriritiadatacall);

                    // With no matching call record the method ends silently.
                    if (briritiadatacall.Entities.Count > 0)
                    {

                        // The stored value's text is parsed into the GUID of the new_briritiadata
                        // record read next.
                        Guid dataguid = new Guid((string)briritiadatacall.Entities[0].Attributes["new_datatableid"].ToString());


                        var queryexpressionbriritiadata = new QueryExpression
                        {
                            Distinct = false,
                            EntityName = "new_briritiadata",

                            ColumnSet = new ColumnSet("new_product", "new_value", "new_tempdata"),
                            Criteria = {
                            Conditions = {
                                 new ConditionExpression("new_briritiadataid",ConditionOperator.Equal,dataguid)
                            }
                        }
                        };

                        // new_value and new_product are later indexed directly. If either is
                        // absent, that throws inside the inner try and produces the error string.
                        var apildata = service.RetrieveMultiple(queryexpressionbriritiadata);

                        if (apildata.Entities.Count > 0)
                        {


                            ChannelFactory<DCRMPluginLicenseAddOnIService> channelFactory = null;
                            DCRMPluginLicenseAddOnIService channel = null;

                            try
                            {

                                string userid = context.UserId.ToString();
                                string standardname = "";
                                // A value wrapped in braces loses its first and last characters,
                                // leaving the bare GUID text the usersettings filter compares
                                // against.
                                if (userid.Contains("{"))
                                {
                                    userid = userid.Substring(1, userid.Length - 2);
                                }

                                // The caller's usersettings row supplies the date format used for
                                // the expiry date and the time zone code used to look up the
                                // zone's name.
                                var queryexpresionsystemuser = new QueryExpression
                                {

                                    EntityName = "usersettings",

                                    ColumnSet = new ColumnSet("dateformatstring", "localeid", "timezonecode"),
                                    Criteria = {
                                        Conditions = {
                                        new ConditionExpression("systemuserid", ConditionOperator.Equal, userid)
                                        }
                                    }
                                };

                                var systemuser = service.RetrieveMultiple(queryexpresionsystemuser);

                                // The time zone name is looked up only when all three settings are
                                // present and non-null. Otherwise standardname stays empty and is
                                // sent to the service empty.
                                if (systemuser.Entities[0].Attributes.Contains("dateformatstring") && systemuser.Entities[0].Attributes["dateformatstring"] != null && systemuser.Entities[0].Attributes.Contains("localeid") && systemuser.Entities[0].Attributes["localeid"] != null && systemuser.Entities[0].Attributes.Contains("timezonecode") && systemuser.Entities[0].Attributes["timezonecode"] != null)
                                {
                                    string localeid = Convert.ToString(systemuser.Entities[0].Attributes["localeid"]);
                                    int timezonecode = Convert.ToInt32(systemuser.Entities[0].Attributes["timezonecode"]);

                                    QueryExpression query = new QueryExpression("timezonedefinition");
                                    query.ColumnSet = new ColumnSet("standardname");
                                    query.Criteria.AddCondition("timezonecode", ConditionOperator.Equal, timezonecode);

                                    EntityCollection timezonedefinitionresult = service.RetrieveMultiple(query);

                                    // Only an exact single match is used; zero or several rows
                                    // leave standardname empty.
                                    if (timezonedefinitionresult.Entities.Count == 1)
                                    {
                                        standardname = (timezonedefinitionresult.Entities[0]["standardname"]).ToString();
                                    }
                                }

                                string field1 = apildata.Entities[0].Attributes["new_value"].ToString();
                                string field2 = apildata.Entities[0].Attributes["new_product"].ToString();
                                string strtemplicense = "";

                                if (apildata.Entities[0].Attributes.Contains("new_tempdata") && apildata.Entities[0].Attributes["new_tempdata"] != null)
                                {
                                    strtemplicense = Convert.ToString(apildata.Entities[0].Attributes["new_tempdata"]);
                                }

                                // Captured so the error output can still report the stored product
                                // value.
                                Encryptedvalues = field2;
                                // An HTTPS-only custom binding; keep-alive is off, so the
                                // connection is not kept open for reuse after the call.
                                channelFactory = new ChannelFactory<DCRMPluginLicenseAddOnIService>(new CustomBinding(new HttpsTransportBindingElement { KeepAliveEnabled = false }), new EndpointAddress(licenseServiceAddress));
                                channel = channelFactory.CreateChannel();
                                // The stored new_value goes as encryptedData, new_tempdata (or
                                // empty) as the temporary key, and the time zone name as
                                // crmzoneid. Because the same columns are overwritten from the
                                // reply, the next check sends what this call returned.
                                string Response = channel.AddPluginLicenseKey(
                                        field1,
                                        strtemplicense, standardname);

                                // Reply keys are matched to GetTrialPluginResponse property names.
                                // A reply that is not valid JSON throws here and ends in the error
                                // string.
                                DataContractJsonSerializer json = new DataContractJsonSerializer(typeof(GetTrialPluginResponse));
                                MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(Response));

                                GetTrialPluginResponse obj = (GetTrialPluginResponse)json.ReadObject(ms);

                                string expirydate = "";
                                // Only a successful reply whose message does not contain "wrong
                                // license key" in any letter case changes stored data. Any other
                                // reply is reported as received, with an empty expiry field.
                                if (obj.IsSuccess)
                                {
                                    if (!obj.Message.ToLower().Contains("wrong license key"))
                                    {
                                        // A dated reply is persisted and formatted. An undated one
                                        // is downgraded to a failure instead.
                                        if (obj.ExpiryDate != null && obj.ExpiryDate != "")
                                        {
                                            // Re-reads the data record and replaces its three
                                            // columns with the reply's encrypted data, SKU and
                                            // licence key.
                                            Entity accountUpdate = service.Retrieve("new_briritiadata", dataguid, new ColumnSet("new_product", "new_value", "new_tempdata"));
                                            accountUpdate.Attributes["new_value"] = obj.EncryptedData;
                                            accountUpdate.Attributes["new_product"] = obj.SKU;
                                            accountUpdate.Attributes["new_tempdata"] = obj.LicenseKey;
                                            service.Update(accountUpdate);

                                            // The raw reply string is kept as the reported date
                                            // unless it can be reformatted below.
                                            expirydate = obj.ExpiryDate;
                                            if (systemuser.Entities.Count() > 0)
                                            {
                                                if (systemuser.Entities[0].Attributes.Contains("dateformatstring") && systemuser.Entities[0].Attributes["dateformatstring"] != null)
                                                {

                                                    // Takes the part before the first space and splits
                                                    // it on '-' into year, month and day, in that order.
                                                    // These build a DateTime, which is printed with the
                                                    // user's .NET format string, such as dd/MM/yyyy.
                                                    // Fewer than three parts or non-numeric parts throw
                                                    // and end in the error string.
                                                    string[] fullDate = obj.ExpiryDate.Split(' ');
                                                    string[] myDate = fullDate[0].Split('-');

                                                    string dateformatstring = Convert.ToString(systemuser.Entities[0].Attributes["dateformatstring"]);
                                                    int year = Convert.ToInt32(myDate[0]);
                                                    int month = Convert.ToInt32(myDate[1]);
                                                    int day = Convert.ToInt32(myDate[2]);
                                                    DateTime lexpirydate = new DateTime(year, month, day);
                                                    expirydate = lexpirydate.ToString(dateformatstring);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // The chained assignment sets all three flags to
                                            // false, so the output reports failure even though the
                                            // service said success.
                                            obj.IsSuccess = obj.IsTrial = obj.IsActive = false;
                                            obj.Message = "There is no valid upto date.";
                                            obj.ExpiryDate = "";
                                        }
                                    }
                                }
                                // Nine fields in fixed order: IsSuccess, IsActive, IsTrial,
                                // PortalSharepointLicense, LicenseKey, expiry date, LicenseStatus,
                                // Message, SKU. Null strings print as empty fields.
                                context.OutputParameters["CheckSharepointLicenseResponse"] = obj.IsSuccess.ToString() + "," + obj.IsActive.ToString() + "," + obj.IsTrial.ToString() + "," + obj.PortalSharepointLicense.ToString() + "," + obj.LicenseKey + "," + expirydate + "," + obj.LicenseStatus + "," + obj.Message + "," + obj.SKU;

                            }
                            catch (Exception ex)
                            {

                                // Ends the channel factory abruptly, because the call or parsing
                                // failed partway.
                                channelFactory?.Abort();

                                // "False" followed by seven commas gives eight fields, with the
                                // exception message filling the eighth. The appended product value
                                // becomes the ninth, so Message and SKU keep the same positions as
                                // in the success layout.
                                context.OutputParameters["CheckSharepointLicenseResponse"] = (false).ToString() + ",,,,,,," + ex.Message + "," + Encryptedvalues;

                            }
                            finally
                            {
                                // Runs after success or failure. The factory is still null when
                                // the failure came before it was created, so the call is skipped.
                                channelFactory?.Close();
                            }
                        }
                    }
                }
                catch (FaultException<Microsoft.Xrm.Sdk.OrganizationServiceFault> ex)
                {

                    // Catches only organization-service faults from the two lookups before the
                    // inner try, so the last field here is the still-empty product value.
                    context.OutputParameters["CheckSharepointLicenseResponse"] = (false).ToString() + ",,,,,,," + ex.Message + "," + Encryptedvalues;

                }
            }



        }





        /// <summary>
        /// Shape of the licence service's JSON reply. Keys absent from the reply leave strings null
        /// and flags false.
        /// </summary>
        public class GetTrialPluginResponse
        {
            public string LicenseKey { get; set; }
            public string EncryptedData { get; set; }
            public string SKU { get; set; }
            public string Domain { get; set; }
            public bool IsSuccess { get; set; }
            public bool IsTrial { get; set; }
            public bool IsActive { get; set; }
            public string ExpiryDate { get; set; }
            public string LicenseStatus { get; set; }
            public string Message { get; set; }
            /// <summary>
            /// Stays false unless the reply sets it.
            /// </summary>
            public bool PortalSharepointLicense { get; set; } = false;

        }



        public class JSONLicense
        {
            public string LicenseKey { get; set; }
            public string SKU { get; set; }
            public string Domain { get; set; }
            public bool IsTrial { get; set; }
            public bool IsActive { get; set; }
            public string ExpiryDate { get; set; }
        }

        /// <summary>
        /// AES in CBC mode with a 32-byte key taken from the SHA-256 of the password's ASCII bytes,
        /// giving AES-256, and a 16-byte IV identical to DecryptString's. The text is
        /// ASCII-encoded, so non-ASCII characters become '?'. Default PKCS7 padding rounds the
        /// ciphertext up to whole 16-byte blocks; for example, a 5-character input becomes 16 bytes
        /// and 24 Base64 characters.
        /// </summary>
        public string EncryptString(string plainText)
        {
            string password = "YOUR_ENCRYPTION_PASSWORD";

            var sha256 = SHA256.Create();
            byte[] key = sha256.ComputeHash(Encoding.ASCII.GetBytes(password));
            byte[] iv = new byte[16];
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Key = key;
            aes.IV = iv;
            MemoryStream memoryStream = new MemoryStream();
            ICryptoTransform encryptor = aes.CreateEncryptor();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

            byte[] encrypteddata = Encoding.ASCII.GetBytes(plainText);
            cryptoStream.Write(encrypteddata, 0, encrypteddata.Length);
            // Writes the padded last block; without it the final partial block would be missing
            // from the buffer read next.
            cryptoStream.FlushFinalBlock();
            byte[] encryptedMessageBytes = memoryStream.ToArray();

            memoryStream.Close();
            cryptoStream.Close();

            string encryptedmessage = Convert.ToBase64String(encryptedMessageBytes, 0, encryptedMessageBytes.Length);

            return encryptedmessage;
        }
        /// <summary>
        /// Reverses EncryptString with the same key and IV. Text that is not Base64 throws
        /// FormatException, and ciphertext with bad padding or made with another key throws
        /// CryptographicException. In both cases the streams are closed and the exception reaches
        /// the caller.
        /// </summary>
        public string DecryptString(string cipherText)
        {
            string password = "YOUR_ENCRYPTION_PASSWORD";
            var sha256 = SHA256.Create();
            byte[] key = sha256.ComputeHash(Encoding.ASCII.GetBytes(password));
            byte[] iv = new byte[16];
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Key = key;
            aes.IV = iv;
            MemoryStream memoryStream = new MemoryStream();
            ICryptoTransform decryptor = aes.CreateDecryptor();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Write);
            string DecryptedString = string.Empty;
            try
            {
                byte[] decrypteddata = Convert.FromBase64String(cipherText);
                cryptoStream.Write(decrypteddata, 0, decrypteddata.Length);
                // Decrypts the last block, checks its padding and strips it, so the bytes read
                // next contain only the original text.
                cryptoStream.FlushFinalBlock();

                byte[] decryptedBytes = memoryStream.ToArray();
                DecryptedString = Encoding.ASCII.GetString(decryptedBytes, 0, decryptedBytes.Length);

            }
            finally
            {
                memoryStream.Close();
                cryptoStream.Close();
            }
            return DecryptedString;
        }


    }

}
