/*
 * Extends PhoneService so that fetching the secure folder key logs the user out when the server
 * answers 401 Unauthorized. Both overloads delegate to the base call. On an HttpRequestException
 * with that status, they resolve LogoutCommand from the service provider and execute it. The
 * exception is always rethrown, so callers still see the failure after logout.
 */
using AlvoNor.Commands;
using BrariZo.Factories;
using BrariZo.Models.ResponseModels;
using BrariZo.Models.RequestModels;
using BrariZo.Services;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace AlvoNor.Services
{
    class AuthorizedPhoneService : PhoneService
    {
        /// <summary>
        /// Used to resolve LogoutCommand only when it is needed, rather than at construction.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        public AuthorizedPhoneService(IMessageService messageService,
                                        ISessionService sessionService,
                                        INotificationService notificationService,
                                        IIPCServerProtocol ipcServerProtocol,
                                        IServiceProvider serviceProvider,
                                        ILocalizationFactory localizationFactory) :
            base(messageService, sessionService, notificationService, ipcServerProtocol, localizationFactory)
        {
            _serviceProvider = serviceProvider;
        }
        public async override Task<GetSecureFolderKeyResponse> GetSecureFolderKey(bool withAccessRequest = false)
        {
            try
            {
                return await base.GetSecureFolderKey(withAccessRequest);
            }
            catch (HttpRequestException ex)
            {
                // Other status codes, or a null StatusCode, skip logout and only rethrow.
                if (ex.StatusCode == HttpStatusCode.Unauthorized)
                {
                    LogoutCommand command = _serviceProvider.GetRequiredService<LogoutCommand>();
                    command.Execute(null);
                }
                throw;
            }

        }
        public async override Task<GetSecureFolderKeyResponse> GetSecureFolderKey(RequestModel request, bool withAccessRequest = false)
        {
            try
            {
                return await base.GetSecureFolderKey(request, withAccessRequest);
            }
            catch (HttpRequestException ex)
            {
                // Same handling as the first overload, with the request passed through unchanged.
                if (ex.StatusCode == HttpStatusCode.Unauthorized)
                {
                    LogoutCommand command = _serviceProvider.GetRequiredService<LogoutCommand>();
                    command.Execute(null);
                }
                throw;
            }

        }
    }
}
