/*
 * Sends one typed request and awaits a typed response, both constrained to the request and
 * response base models; the caller supplies a transaction id and a ble flag per call.
 */
using BrariZo.Models.ResponseModels;
using BrariZo.Models.RequestModels;
using System;
using System.Threading.Tasks;

namespace BrariZo.Services
{
    public interface IMessageService
    {
        Task<TResponseModel> SendMessage<TResponseModel, TRequestModel>(TRequestModel requestModel, Guid transaction, bool ble)
            where TResponseModel : ResponseModel
            where TRequestModel : RequestModel;
    }
}
