/*
 * Checks that EncryptString and DecryptString on CheckSharepointLicense round-trip a string, that
 * the cipher differs from the plain text, and that decrypting non-Base64 text throws.
 */
using System;
using LicensePortalSharpoint;
using Xunit;

public class EncryptionTests
{
    [Fact]
    public void DecryptString_gives_back_what_EncryptString_made()
    {
        var plugin = new CheckSharepointLicense();
        var cipher = plugin.EncryptString("portal licence 42");
        Assert.NotEqual("portal licence 42", cipher);
        Assert.Equal("portal licence 42", plugin.DecryptString(cipher));
    }

    [Fact]
    public void DecryptString_of_text_that_is_not_Base64_throws()
    {
        Assert.ThrowsAny<Exception>(() => new CheckSharepointLicense().DecryptString("not base64!"));
    }
}
