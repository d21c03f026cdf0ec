/*
 * Contract for getting the secure folder key, optionally with a request model or an access
 * request, and for removing keys.
 */
using System;
using System.Threading.Tasks;
using BrariZo.Models.ResponseModels;
using BrariZo.Models.RequestModels;

namespace BrariZo.Services;

public interface IPhoneService
{
    Task<GetSecureFolderKeyResponse> GetSecureFolderKey(bool withAccessRequest = false);
    Task<GetSecureFolderKeyResponse> GetSecureFolderKey(RequestModel request, bool withAccessRequest = false);
    void RemoveKeys();

    /// <summary>
    /// The timeout is given as a TimeSpan.
    /// </summary>
    void SetNotificationTimeout(TimeSpan notificationTimeout);
}
