/*
 * Tests DWDataProtectionKeyRepository as the Data Protection key store. A key that one provider
 * creates is posted to the BO server, and a separate provider must fetch it from there to
 * unprotect the text. The error test points the static BOUrlResolver at bad addresses and restores
 * it in finally.
 */
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Net.Http;
using System.Xml.Linq;
using Xunit;

namespace DordaTec.Common.Tests
{
    public class DataProtectionTests
    {
        /// <summary>
        /// A host's set-up: Data Protection keeps its keys through the repository, on the BO server.
        /// </summary>
        static IDataProtector NewProtector()
        {
            // Each call builds its own provider with no key in memory, so the second one must read
            // the key through the repository. The same application name and purpose are needed for
            // Unprotect to succeed.
            var services = new ServiceCollection();
            services.AddDataProtection().SetApplicationName("dordatec-tests");
            services.Configure<KeyManagementOptions>(options => options.XmlRepository = new DWDataProtectionKeyRepository());
            return services.BuildServiceProvider().GetRequiredService<IDataProtectionProvider>().CreateProtector("tests");
        }

        [Fact]
        public void KeyStoredOnTheBOServer_UnprotectsInAFreshProvider()
        {
            string protectedText = NewProtector().Protect("secret text");

            Assert.Equal("secret text", NewProtector().Unprotect(protectedText));
        }

        [Fact]
        public void NonSuccessStatusOrUnreachableServer_Throws()
        {
            var resolver = ServerUrlGenerator.BOUrlResolver;
            try
            {
                // An unknown route answers with a non-success status, which must surface as
                // HttpRequestException from both the read and the store.
                ServerUrlGenerator.BOUrlResolver = () => "http://127.0.0.1:5481/no-such-route";
                Assert.Throws<HttpRequestException>(() => new DWDataProtectionKeyRepository().GetAllElements());
                Assert.Throws<HttpRequestException>(() => new DWDataProtectionKeyRepository().StoreElement(new XElement("key"), "key"));

                // Port 1 is expected to refuse the connection, so any exception is accepted.
                ServerUrlGenerator.BOUrlResolver = () => "http://127.0.0.1:1";
                Assert.ThrowsAny<Exception>(() => new DWDataProtectionKeyRepository().GetAllElements());
            }
            finally
            {
                ServerUrlGenerator.BOUrlResolver = resolver;
            }
        }
    }
}
