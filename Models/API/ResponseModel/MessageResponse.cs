/*
 * Wraps a single Message string. Unlike most response models here it does not derive from
 * BaseResponseModel, so it cannot be a PaginatedResponse<T> item.
 */
using Newtonsoft.Json;

namespace MitaNex.Mobile.Models.API.ResponseModel;

public class MessageResponse
{
    public string Message { get; set; }
}
