using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.Extensions.DependencyInjection;
using System;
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
        public void GetAllElements_NonSuccessGivesNoKeys_UnreachableServerThrows()
        {
            var resolver = ServerUrlGenerator.BOUrlResolver;
            try
            {
                ServerUrlGenerator.BOUrlResolver = () => "http://127.0.0.1:5481/no-such-route";
                Assert.Empty(new DWDataProtectionKeyRepository().GetAllElements());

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
