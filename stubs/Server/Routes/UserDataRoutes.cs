// Stand-in for the MitaNex API server: what the app sends about its user (alert and document receipts, favourites, app sort
// orders, support logs) and the assignments of forms and libraries to users. Each is stored and served back by a GET resource.
using MitaNex.Mobile.Models.API.RequestModel;
using MitaNex.Mobile.Models.API.ResponseModel;
using MitaNex.Server.Json;
using MitaNex.Server.Store;
using SortOrderRequest = MitaNex.Mobile.Models.API.RequestModel.AppSortOrderModel;
using KeptSortOrder = MitaNex.Mobile.Models.API.ResponseModel.AppSortOrderModel;

namespace MitaNex.Server.Routes;

internal static class UserDataRoutes
{
    public static void Map(IEndpointRouteBuilder api, ApiStore store)
    {
        api.MapPost("/AlertReceiveds", async (HttpContext context) =>
        {
            var received = await ApiJson.ReadAsync<AlertReceivedModel>(context.Request);
            lock (store.Gate)
            {
                RequireAlert(store, received.AlertId);
                return Keep(store, context.CurrentUser(), "AlertReceivedReceipts", "AlertId", received.AlertId, new AlertReceivedReceiptModel
                {
                    AlertId = received.AlertId,
                    ReceivedTimeStamp = received.ReceivedTimeStamp,
                    ReceivedTimeZone = received.ReceivedTimeZone
                });
            }
        });

        api.MapPost("/AlertReads", async (HttpContext context) =>
        {
            var read = await ApiJson.ReadAsync<AlertReadModel>(context.Request);
            lock (store.Gate)
            {
                RequireAlert(store, read.AlertId);
                return Keep(store, context.CurrentUser(), "AlertReadReceipts", "AlertId", read.AlertId, new AlertReadReceiptModel
                {
                    AlertId = read.AlertId,
                    ReadTimeStamp = read.ReadTimeStamp,
                    ReadTimeZone = read.ReadTimeZone
                });
            }
        });

        api.MapPost("/DocumentReads", async (HttpContext context) =>
        {
            var read = await ApiJson.ReadAsync<DocumentReadRequestModel>(context.Request);
            lock (store.Gate)
            {
                var user = context.CurrentUser();
                RequireDocument(store, user, read.DocumentReferenceId);
                return Keep(store, user, "DocumentReads", "DocumentReferenceId", read.DocumentReferenceId, new DocumentReadModel
                {
                    DocumentReferenceId = read.DocumentReferenceId,
                    ClientReadTimeStamp = read.ReadTimeStamp,
                    ClientReadTimeZone = read.TimeZone
                });
            }
        });

        api.MapPost("/DocumentFavourites", async (HttpContext context) =>
        {
            var favourite = await ApiJson.ReadAsync<DocumentFavouriteRequestModel>(context.Request);
            lock (store.Gate)
            {
                var user = context.CurrentUser();
                RequireDocument(store, user, favourite.DocumentReferenceId);
                return Keep(store, user, "DocumentFavourites", "DocumentReferenceId", favourite.DocumentReferenceId, new DocumentFavouriteModel
                {
                    DocumentReferenceId = favourite.DocumentReferenceId
                });
            }
        });

        api.MapDelete("/DocumentFavourites", async (HttpContext context) =>
        {
            var favourite = await ApiJson.ReadAsync<DocumentFavouriteRequestModel>(context.Request);
            lock (store.Gate)
            {
                var user = context.CurrentUser();
                var removed = store["DocumentFavourites"].Entries
                    .RemoveAll(e => e.UserId == user.UserId && e.Matches("DocumentReferenceId", favourite.DocumentReferenceId.ToString()));
                return removed == 0
                    ? ApiJson.Message(StatusCodes.Status404NotFound, "That document is not a favourite")
                    : ApiJson.Message(StatusCodes.Status200OK, "Removed from favourites");
            }
        });

        api.MapPost("/AppSortOrders", async (HttpContext context) => KeepSortOrders(store, context.CurrentUser(), [await ApiJson.ReadAsync<SortOrderRequest>(context.Request)]));
        api.MapPut("/AppSortOrders", async (HttpContext context) => KeepSortOrders(store, context.CurrentUser(), [await ApiJson.ReadAsync<SortOrderRequest>(context.Request)]));
        api.MapPut("/AppSortOrders/Collection", async (HttpContext context) => KeepSortOrders(store, context.CurrentUser(), await ApiJson.ReadAsync<List<SortOrderRequest>>(context.Request)));

        api.MapPost("/SupportLogs", async (HttpContext context) =>
        {
            var log = await ApiJson.ReadAsync<SupportLogRequestModel>(context.Request);
            if (log.Content == null || log.Content.Length == 0)
            {
                return ApiJson.Message(StatusCodes.Status400BadRequest, "The support log is empty");
            }
            lock (store.Gate)
            {
                store.Add("SupportLogs", log, userId: context.CurrentUser().UserId);
            }
            return ApiJson.Message(StatusCodes.Status200OK, "Support log received");
        });

        api.MapPost("/DataCollectorAssignments", async (HttpContext context) =>
        {
            var assignment = await ApiJson.ReadAsync<DataCollectorAssignmentRequestModel>(context.Request);
            lock (store.Gate)
            {
                var user = RequireAssigner(store, context.CurrentUser(), assignment.UserId);
                var form = store["Forms"].Entries.Select(e => e.As<FormModel>()).FirstOrDefault(f => f.FormId == assignment.FormId)
                    ?? throw new ApiProblem(StatusCodes.Status404NotFound, $"No form {assignment.FormId}");
                store.GrantForm(form, assignment.UserId);
                store.Add("DataCollectorAssignments", assignment, userId: user.UserId).With("FormReferenceId", form.FormReferenceId);
                return ApiJson.Ok(assignment);
            }
        });

        api.MapPost("/DocumentDistributorAssignments", async (HttpContext context) =>
        {
            var assignment = await ApiJson.ReadAsync<DocumentDistributorAssignmentRequestModel>(context.Request);
            lock (store.Gate)
            {
                RequireAssigner(store, context.CurrentUser(), assignment.UserId);
                if (!store["DocumentDistributors"].Entries.Any(e => e.Matches("DocumentDistributorId", assignment.DocumentDistributorId.ToString())))
                {
                    throw new ApiProblem(StatusCodes.Status404NotFound, $"No document library {assignment.DocumentDistributorId}");
                }
                store.AssignLibrary(assignment.DocumentDistributorId, assignment.UserId);
                return ApiJson.Ok(assignment);
            }
        });

        // A user may take a library off their own list; taking it from others needs the right to assign apps
        api.MapDelete("/DocumentDistributorAssignments", async (HttpContext context) =>
        {
            var assignment = await ApiJson.ReadAsync<DocumentDistributorAssignmentRequestModel>(context.Request);
            lock (store.Gate)
            {
                var user = context.CurrentUser();
                if (assignment.UserId != user.UserId)
                {
                    RequireAssigner(store, user, assignment.UserId);
                }
                var removed = store["DocumentDistributorAssignments"].Entries
                    .RemoveAll(e => e.Matches("UserId", assignment.UserId.ToString()) && e.Matches("DocumentDistributorId", assignment.DocumentDistributorId.ToString()));
                return removed == 0
                    ? ApiJson.Message(StatusCodes.Status404NotFound, $"User {assignment.UserId} is not assigned to document library {assignment.DocumentDistributorId}")
                    : ApiJson.Message(StatusCodes.Status200OK, "Removed from the document library");
            }
        });
    }

    /// <summary>Stores the user's record, replacing the one with the same key.</summary>
    private static IResult Keep(ApiStore store, ApiUser user, string resource, string key, object keyValue, object model)
    {
        store[resource].Entries.RemoveAll(e => e.UserId == user.UserId && e.Matches(key, keyValue.ToString()));
        store.Add(resource, model, userId: user.UserId);
        return ApiJson.Ok(model);
    }

    private static IResult KeepSortOrders(ApiStore store, ApiUser user, List<SortOrderRequest> sortOrders)
    {
        lock (store.Gate)
        {
            var kept = store["AppSortOrders"];
            foreach (var sortOrder in sortOrders)
            {
                kept.Entries.RemoveAll(e => e.UserId == user.UserId
                    && e.Matches("AppId", sortOrder.AppId.ToString())
                    && e.Matches("AppTypeId", sortOrder.AppTypeId.ToString()));
                store.Add("AppSortOrders", new KeptSortOrder
                {
                    AppId = sortOrder.AppId,
                    AppTypeId = sortOrder.AppTypeId,
                    SortOrder = sortOrder.SortOrder,
                    LastModified = sortOrder.LastModified
                }, userId: user.UserId);
            }
            return ApiJson.Message(StatusCodes.Status200OK, $"{sortOrders.Count} sort orders kept");
        }
    }

    private static void RequireAlert(ApiStore store, int alertId)
    {
        if (!store["Alerts"].Entries.Any(e => e.Matches("AlertId", alertId.ToString())))
        {
            throw new ApiProblem(StatusCodes.Status404NotFound, $"No alert {alertId}");
        }
    }

    private static void RequireDocument(ApiStore store, ApiUser user, Guid documentReferenceId)
    {
        var document = store["ValidDateRangeDocuments"].Entries.FirstOrDefault(e => e.Matches("DocumentReferenceId", documentReferenceId.ToString()));
        if (document == null || !store.MayUseLibrary(user, document.Get("DocumentDistributorId")))
        {
            throw new ApiProblem(StatusCodes.Status404NotFound, $"No document {documentReferenceId}");
        }
    }

    private static ApiUser RequireAssigner(ApiStore store, ApiUser user, int assigneeId)
    {
        if (!user.CanAssignAppsFromMobile)
        {
            throw new ApiProblem(StatusCodes.Status403Forbidden, "You may not assign apps to users");
        }
        if (!store.Users.Any(u => u.UserId == assigneeId))
        {
            throw new ApiProblem(StatusCodes.Status404NotFound, $"No user {assigneeId}");
        }
        return user;
    }
}
