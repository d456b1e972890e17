/*
 * Service contract for querying login state and logging in with username, password and domain.
 */
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.Threading.Tasks;
using JallaBex.Channels;

namespace JallaBex.API
{
    [ServiceContract]
    public interface ILoginService
    {
        [OperationContract]
        bool IsLoggedIn();

        /// <summary>
        /// Login runs asynchronously and delivers its bool result through a Task.
        /// </summary>
        [AsyncOperation]
        [OperationContract]
        Task<bool> Login(string username, string password, string domain);
    }
}
