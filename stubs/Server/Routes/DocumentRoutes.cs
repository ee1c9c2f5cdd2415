// Stand-in for the MitaNex API server: document libraries' documents (metadata, upload, files), tooltip documents and the
// public MediaUploads folder (uploaded media, global data field option PDFs).
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Models.API.RequestModel;
using MitaNex.Mobile.Models.API.ResponseModel;
using MitaNex.Server.Json;
using MitaNex.Server.Store;

namespace MitaNex.Server.Routes;

internal static class DocumentRoutes
{
    private const int ReferenceLength = 36;

    public static void Map(IEndpointRouteBuilder api, ApiStore store)
    {
        api.MapGet("/Documents", (HttpContext context) =>
        {
            var libraryId = context.Request.Query["DocumentDistributorID"].ToString();
            var reference = context.Request.Query["DocumentReferenceID"].ToString();
            if (libraryId.Length == 0 || reference.Length == 0)
            {
                return ApiJson.Message(StatusCodes.Status400BadRequest, "Give DocumentDistributorID and DocumentReferenceID");
            }

            lock (store.Gate)
            {
                var document = store["ValidDateRangeDocuments"].Entries
                    .FirstOrDefault(e => e.Matches("DocumentDistributorId", libraryId) && e.Matches("DocumentReferenceId", reference));
                return document == null || !store.MayUseLibrary(context.CurrentUser(), libraryId)
                    ? ApiJson.Message(StatusCodes.Status404NotFound, $"No document {reference} in library {libraryId}")
                    : ApiJson.Ok(document.Model);
            }
        });

        api.MapPost("/Documents", async (HttpContext context) =>
        {
            var upload = await ApiJson.ReadAsync<DocumentUploadRequestModel>(context.Request);
            lock (store.Gate)
            {
                return Upload(store, context.CurrentUser(), upload);
            }
        });

        api.MapGet("/DocumentFiles", (HttpContext context) =>
        {
            var query = context.Request.Query;
            var fileReference = query["fileReferenceId"].ToString();
            var appReference = query["appReferenceId"].ToString();
            if (!TryReadReference(fileReference, out var reference) || !Enum.TryParse<AppType>(query["appType"], true, out var appType))
            {
                return ApiJson.Message(StatusCodes.Status400BadRequest, "Give fileReferenceId, appReferenceId and appType");
            }

            lock (store.Gate)
            {
                var user = context.CurrentUser();
                var allowed = appType switch
                {
                    AppType.DocumentDistributor or AppType.UnreadDocument or AppType.FavouriteDocument => store["ValidDateRangeDocuments"].Entries.Any(e =>
                        e.Matches("DocumentReferenceId", reference.ToString())
                        && e.Matches("DocumentDistributorReferenceId", appReference)
                        && store.MayUseLibrary(user, e.Get("DocumentDistributorId"))),
                    AppType.DataCollector => store.MayUseForm(user, appReference)
                        && (store["Fields"].Entries.Concat(store["Sections"].Entries).Any(e => e.Matches("FormReferenceId", appReference) && IsTooltip(e, reference))),
                    AppType.Alert => store["Alerts"].Entries.Any(e => e.Matches("AlertId", appReference) && IsTooltip(e, reference)),
                    _ => false
                };

                return allowed && store.Files.TryGetValue(reference, out var file)
                    ? ApiJson.Ok(new FileModel { FileContent = file.Content, FileName = file.FileName, MimeType = file.MimeType })
                    : ApiJson.Message(StatusCodes.Status404NotFound, $"No document {fileReference} for {appType} {appReference}");
            }
        });
    }

    /// <summary>GET MediaUploads/{reference}{.suffix}: public, as a web view or image loader fetches it without headers.</summary>
    public static void MapMediaUploads(IEndpointRouteBuilder routes, ApiStore store)
    {
        routes.MapGet("/MediaUploads/{name}", (string name) =>
        {
            lock (store.Gate)
            {
                return TryReadReference(name, out var reference) && store.MediaUploads.TryGetValue(reference, out var file)
                    ? Results.File(file.Content, file.MimeType, file.FileName)
                    : Results.NotFound();
            }
        });
    }

    private static IResult Upload(ApiStore store, ApiUser user, DocumentUploadRequestModel upload)
    {
        var library = store["DocumentDistributors"].Entries.Select(e => e.As<DocumentDistributorModel>())
            .FirstOrDefault(d => d.DocumentDistributorId == upload.DocumentDistributorId || d.DocumentDistributorReferenceId == upload.DocumentDistributorReferenceId);
        if (library == null || !store.MayUseLibrary(user, library.DocumentDistributorId))
        {
            throw new ApiProblem(StatusCodes.Status404NotFound, $"No document library {upload.DocumentDistributorId} for this user");
        }
        if (upload.FolderReferenceId != Guid.Empty && !store["DocumentDistributorFolders"].Entries.Any(e =>
            e.Matches("DocumentDistributorFolderReferenceId", upload.FolderReferenceId.ToString()) && e.Matches("DocumentDistributorId", library.DocumentDistributorId.ToString())))
        {
            throw new ApiProblem(StatusCodes.Status400BadRequest, $"No folder {upload.FolderReferenceId} in library {library.Name}");
        }
        if (upload.Content == null || upload.Content.Length == 0)
        {
            throw new ApiProblem(StatusCodes.Status400BadRequest, "The document is empty");
        }

        // A document sent again with its reference is a new version of it
        var reference = upload.ReferenceId == Guid.Empty ? Guid.NewGuid() : upload.ReferenceId;
        store["ValidDateRangeDocuments"].Entries.RemoveAll(e => e.Matches("DocumentReferenceId", reference.ToString()));
        store.Add("ValidDateRangeDocuments", new FolderDocument
        {
            DocumentReferenceId = reference,
            DocumentDistributorReferenceId = library.DocumentDistributorReferenceId,
            DocumentDistributorFolderReferenceId = upload.FolderReferenceId,
            Name = upload.Name,
            Author = upload.Author,
            Suffix = upload.Suffix,
            Version = upload.Version,
            ValidFrom = upload.ValidFrom,
            ValidTo = upload.ValidTo,
            Created = DateTime.UtcNow,
            Keywords = new List<string>()
        }).With("DocumentDistributorId", library.DocumentDistributorId).With("UploadedBy", user.UserId);

        var extension = string.IsNullOrEmpty(upload.Suffix) ? string.Empty : "." + upload.Suffix.TrimStart('.');
        store.Files[reference] = new StoredFile(upload.FileName ?? upload.Name + extension, upload.MimeType ?? "application/pdf", upload.Content);
        return ApiJson.Ok(new DocumentInsertResult { Success = true });
    }

    /// <summary>A tooltip or library file is named by its reference: the first 36 characters of the name.</summary>
    private static bool TryReadReference(string name, out Guid reference)
    {
        reference = Guid.Empty;
        return name != null && name.Length >= ReferenceLength && Guid.TryParse(name[..ReferenceLength], out reference);
    }

    private static bool IsTooltip(Entry entry, Guid reference)
    {
        return TryReadReference(entry.Get("ToolTipDocumentFileName") as string, out var tooltip) && tooltip == reference;
    }
}
