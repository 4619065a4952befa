/*
 * Holds the sign-in settings for a test and a production tenant. GetAuthoritySignin picks one pair
 * by its flag and builds the authority URL, appending policySignin. With production false, both
 * the host prefix and the path segment come from the test pair.
 */
namespace Torlelia.Dorlavan.Core.Helpers.AzureAdB2c
{
    public static class Constants
    {
        public const string TestTenantName = "sampletenanttest";
        public const string TestClientId = "YOUR_TEST_CLIENT_ID";
        public const string TestTenantId = "sampletenanttest.onmicrosoft.com";

        public const string ProductionTenantName = "sampletenant";
        public const string ProductionClientId = "YOUR_PRODUCTION_CLIENT_ID";
        public const string ProductionTenantId = "sampletenant.onmicrosoft.com";

        public static string GetAuthoritySignin(bool production) => $"https://{(production ? ProductionTenantName : TestTenantName)}.b2clogin.com/tfp/{(production ? ProductionTenantId : TestTenantId)}/{policySignin}";

        public const string policySignin = "B2C_1A_WB_SIGNIN";
        public static string[] Scopes { get; } = { "" };
    }
}
