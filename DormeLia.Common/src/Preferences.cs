/*
 * Settings holder of five strings for identity server, code, user, API and API path.
 */
namespace DormeLia.Common
{
    public class Preferences
    {
        public string IdentityServer { get; set; }
        public string Code { get; set; }
        public string User { get; set; }
        public string Api { get; set; }
        public string ApiPath { get; set; }
    }
}
