/*
 * Defines the API client contract: authentication and password calls, app version lookup, generic
 * reads by ID, reference or date, file downloads, and generic Post, Put, Patch and Delete writes.
 * Every method is asynchronous, and the generic reads and the typed writes return types
 * constrained to BaseResponseModel.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using MitaNex.Mobile.Models.API.ResponseModel;
using System;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Models.Database;

namespace MitaNex.Mobile.Interfaces
{
    public interface IAPIClient
	{
        Task<byte[]> DownloadFileAsync(string fileUrl);
        /// <summary>
        /// Returns the parsed response together with the HTTP status code as a tuple, so callers
        /// get both from one call.
        /// </summary>
        Task<(AuthenticationResponse authResponse, int httpStatus)> Login(string username, string password);
        Task<MessageResponse> ResetPassword(string username, string currentPassword, string newPassword);
        Task<MessageResponse> ForgottenPassword(string username, string mobileno);
        Task<MobileVersionReleaseModel> GetAppVersionStatus();
        /// <summary>
        /// additionalParams defaults to null, so callers can leave out extra parameters.
        /// </summary>
        Task<T> GetByIdAsync<T>(int id, Dictionary<string, string> additionalParams = null) where T : BaseResponseModel;
        Task<IList<T>> GetListByIdAsync<T>(int referenceId) where T : BaseResponseModel;
        /// <summary>
        /// Overload that also takes an idName alongside the reference ID.
        /// </summary>
        Task<IList<T>> GetListByIdAsync<T>(int referenceId, string idName) where T : BaseResponseModel;
        Task<List<T>> GetAllPagesByReferenceAsync<T>(Guid referenceId) where T : BaseResponseModel;
        Task<List<T>> GetAllPagesByIDAsync<T>(int id) where T : BaseResponseModel;
        Task<List<T>> GetAllPagesByFromDateTimeAsync<T>(DateTime? fromDateTime) where T : BaseResponseModel;
        Task<List<T>> GetAllPagesByReferenceAndFromDateAsync<T>(Guid referenceId, DateTime? fromDateTime) where T : BaseResponseModel;
        Task<FileModel> GetDocumentFileAsync(string fileReferendId, string appReferenceId, AppType appType);
        Task<FileModel> GetMediaFileAsync(string mediaReferendId, string submissionReferenceId);
        Task<FileModel> GetReportFileAsync(int formSubmissionId, bool isOneToMany, int reportId);
        Task<List<AppUserModel>> GetAllUsersWithoutFormPermissions(DateTime? fromDateTime);
        /// <summary>
        /// Post and Put each come in two forms: one returning only a Task, and one returning a T2
        /// result.
        /// </summary>
        Task Post<T>(T record);
        Task Put<T>(T record);
        Task<T2> Post<T, T2>(T record) where T2 : BaseResponseModel;
        Task<T2> Put<T, T2>(T record) where T2 : BaseResponseModel;
        Task PutCollection<T>(IEnumerable<T> records);
        Task Patch<T>(T record);
        Task Delete<T>(T record);
    }
}
