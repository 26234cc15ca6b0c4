/*
 * Tests configuration loading and DataValidator. DordaTecConfigService keeps one config per
 * process, built from the settings files and then the environment. The test run supplies the
 * values asserted here. The second test clears the private cached instance through reflection and
 * restores both private fields and the environment variable in finally, because the other tests
 * share that singleton and run one at a time.
 */
using DordaTec.Common;
using System;
using System.Reflection;
using Xunit;

namespace DordaTec.Common.Tests
{
    public class ConfigAndValidationTests
    {
        [Fact]
        public void Config_BindsFilesInOrder_EnvironmentWins()
        {
            DordaTecConfig config = DordaTecConfigService.GetConfig();

            // A second call must return the same cached object.
            Assert.Same(config, DordaTecConfigService.GetConfig());
            Assert.Equal("Test", config.Enviroment);
            // 20 comes from the environment-named file. Without it, the next test expects 10.
            Assert.Equal(20, config.CacheInterval);
            Assert.Equal("shared.test", config.SharedDomain);
            Assert.Equal(3, config.DordaTecConfigServer.ServerID);
            // The environment variable overrides the file value, in both the bound object and the
            // raw configuration.
            Assert.Equal("FromEnvironment", config.DordaTecConfigServer.MobileSuffix);
            Assert.Equal("FromEnvironment", DordaTecConfigService.GetConfiguration()["DordaTecConfigServer:MobileSuffix"]);
        }

        [Fact]
        public void Config_WithoutEnvironmentName_ReadsTheOtherFiles()
        {
            var instance = typeof(DordaTecConfigService).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
            var configuration = typeof(DordaTecConfigService).GetField("_configuration", BindingFlags.NonPublic | BindingFlags.Static);
            var saved = (instance.GetValue(null), configuration.GetValue(null));
            string environment = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT");
            try
            {
                // Only the instance is cleared. The configuration field is still saved, so it can
                // be put back after GetConfig rebuilds it.
                instance.SetValue(null, null);
                Environment.SetEnvironmentVariable("ASPNETCORE_ENVIRONMENT", null);

                Assert.Equal(10, DordaTecConfigService.GetConfig().CacheInterval);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ASPNETCORE_ENVIRONMENT", environment);
                instance.SetValue(null, saved.Item1);
                configuration.SetValue(null, saved.Item2);
            }
        }

        /// <summary>
        /// TZ accepts only a nine-digit value that passes its check: the ten-digit and null cases
        /// fail. Passport accepts any text, and Undefined accepts even null.
        /// </summary>
        [Theory]
        [InlineData(DataValidator.ValidationType.TZ, "123456782", true)]
        [InlineData(DataValidator.ValidationType.TZ, "123456789", false)]
        [InlineData(DataValidator.ValidationType.TZ, "1234567820", false)]
        [InlineData(DataValidator.ValidationType.TZ, null, false)]
        [InlineData(DataValidator.ValidationType.Email, "john.doe@mail.example.com", true)]
        [InlineData(DataValidator.ValidationType.Email, "john.doe@[10.1.2.3]", true)]
        [InlineData(DataValidator.ValidationType.Email, "john.doe.example.com", false)]
        [InlineData(DataValidator.ValidationType.Email, "john@doe@example.com", false)]
        [InlineData(DataValidator.ValidationType.Phone, "+972 (3) 123-4567*1", true)]
        [InlineData(DataValidator.ValidationType.Phone, "03-1234a", false)]
        [InlineData(DataValidator.ValidationType.Passport, "anything", true)]
        [InlineData(DataValidator.ValidationType.Undefined, null, true)]
        public void Validate_AppliesTheRuleOfEachType(DataValidator.ValidationType type, string value, bool expected)
        {
            Assert.Equal(expected, DataValidator.Validate(type, value));
            // The int overload must give the same answer for each case.
            Assert.Equal(expected, DataValidator.Validate((int)type, value));
        }

        [Fact]
        public void Validate_UnhandledTypeThrows()
        {
            // A known type with no rule, and a number that is not in the enum, both throw
            // DordaTecException.
            Assert.Throws<DordaTecException>(() => DataValidator.Validate(DataValidator.ValidationType.Guid, "x"));
            Assert.Throws<DordaTecException>(() => DataValidator.Validate(42, "x"));
        }
    }
}
