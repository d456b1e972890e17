/*
 * Checks stored or given credentials by asking the REST service for a fresh token, and a non-null
 * token counts as logged in.
 */
using System.Threading.Tasks;
using RestSharp;
using JallaBex.Device.Manager;
using JallaBex.Events;
using JallaBex.Support;

namespace JallaBex.API
{
    public class LoginService : RestService, ILoginService
    {
        public LoginService(ISettingsService settingsService, EventBroker eventBroker) : base(settingsService, eventBroker)
        {
        }

        public bool IsLoggedIn()
        {
            var settings = this.settingsService.Load();
            // A missing Domain, Label or Password returns false without any network call.
            if (settings.Domain == null || settings.Label == null || settings.Password == null)
                return false;

            var restClient = this.CreateClient(settings.Domain);
            // WaitForResult blocks the caller until the token request ends.
            var token = this.RefreshToken(restClient, settings.Id, settings.Label, settings.Password.ToSecureString()).WaitForResult();

            return token != null;
        }

        public async Task<bool> Login(string username, string password, string domain)
        {
            var restClient = this.CreateClient(domain);
            // Passes -1 where IsLoggedIn passes the stored settings Id.
            var token = await this.RefreshToken(restClient, -1, username, password.ToSecureString());

            return token != null;
        }
    }
}
