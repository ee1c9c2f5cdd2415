// Stand-in for the MitaNex API server: records filled in on forms (submissions, their responses, repeated sections and
// media), their media files, the PDF reports built from them and the library documents of records published in a library.
using System.Globalization;
using System.Xml.Linq;
using MitaNex.Mobile.Models.API.RequestModel;
using MitaNex.Mobile.Models.API.ResponseModel;
using MitaNex.Server.Json;
using MitaNex.Server.Pdf;
using MitaNex.Server.Store;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MitaNex.Server.Routes;

internal static class SubmissionRoutes
{
    public static void Map(IEndpointRouteBuilder api, ApiStore store)
    {
        api.MapPost("/FormSubmissions", async (HttpContext context) =>
        {
            var request = await ApiJson.ReadAsync<FormSubmissionInsertRequestModel>(context.Request);
            lock (store.Gate)
            {
                return ApiJson.Ok(Insert(store, context.CurrentUser(), request));
            }
        });

        api.MapPut("/FormSubmissions", async (HttpContext context) =>
        {
            var request = await ApiJson.ReadAsync<FormSubmissionUpdateRequestModel>(context.Request);
            lock (store.Gate)
            {
                return ApiJson.Ok(Update(store, context.CurrentUser(), request));
            }
        });

        api.MapPatch("/FormSubmissions", async (HttpContext context) =>
        {
            var changes = await ApiJson.ReadAsync<JObject>(context.Request);
            lock (store.Gate)
            {
                var entry = FindSubmission(store, context.CurrentUser(), changes);
                JsonConvert.PopulateObject(changes.ToString(), entry.Model, ApiJson.Settings);
                entry.Modified = DateTime.UtcNow;
                return ApiJson.Ok(entry.Model);
            }
        });

        api.MapDelete("/FormSubmissions", async (HttpContext context) =>
        {
            var record = await ApiJson.ReadAsync<JObject>(context.Request);
            lock (store.Gate)
            {
                var user = context.CurrentUser();
                var entry = FindSubmission(store, user, record);
                if (!user.CanEditDeleteData && !entry.Matches("CreatedBy", user.UserId.ToString()))
                {
                    throw new ApiProblem(StatusCodes.Status403Forbidden, "You may not delete this record");
                }
                entry.As<FormSubmissionModel>().IsDeleted = true;
                entry.Modified = DateTime.UtcNow;
                return ApiJson.Ok(entry.Model);
            }
        });

        api.MapPost("/FormMedia", async (HttpContext context) =>
        {
            var upload = await ApiJson.ReadAsync<FormMediaUploadRequestModel>(context.Request);
            lock (store.Gate)
            {
                return ApiJson.Ok(Upload(store, context.CurrentUser(), upload));
            }
        });

        api.MapPut("/FormMedia", async (HttpContext context) => UpdateMedia(store, context.CurrentUser(), await ApiJson.ReadAsync<FormMediaUpdateRequestModel>(context.Request)));
        api.MapPatch("/FormMedia", async (HttpContext context) => UpdateMedia(store, context.CurrentUser(), await ApiJson.ReadAsync<FormMediaUpdateRequestModel>(context.Request)));

        // For each primary form the user may use, whether they have sent a record to it since ?fromDateTime= (the start of their day)
        api.MapGet("/PrimaryAppSubmissionStatus", (HttpContext context) =>
        {
            var since = RecordRoutes.ParseUtc(context.Request.Query["fromDateTime"].ToString());
            lock (store.Gate)
            {
                var user = context.CurrentUser();
                var sent = store["FormSubmissions"].VisibleTo(user)
                    .Where(e => e.Matches("CreatedBy", user.UserId.ToString()) || e.As<FormSubmissionModel>().ModifiedBy == user.UserId)
                    .Select(e => e.As<FormSubmissionModel>())
                    .Where(s => !s.IsDeleted && (s.CompletedTimeStamp ?? s.UploadedTimeStamp).UtcDateTime >= since)
                    .ToList();
                var statuses = store["Forms"].VisibleTo(user)
                    .Select(e => e.As<FormModel>())
                    .Where(f => f.PrimaryDataCollector)
                    .Select(f => new PrimaryAppSubmissionStatusModel
                    {
                        FormId = f.FormId,
                        FormReferenceId = f.FormReferenceId,
                        HasSubmittedEntryToday = sent.Any(s => s.FormId == f.FormId)
                    })
                    .ToList();
                return ApiJson.Ok(new { Results = statuses });
            }
        });

        api.MapGet("/MediaFiles", (HttpContext context) =>
        {
            var mediaReference = context.Request.Query["mediaReferenceId"].ToString();
            var submissionReference = context.Request.Query["submissionReferenceId"].ToString();
            lock (store.Gate)
            {
                var media = store["FormMedia"].VisibleTo(context.CurrentUser())
                    .FirstOrDefault(e => e.Matches("FormMediaReferenceId", mediaReference) && e.Matches("FormSubmissionReferenceId", submissionReference));
                if (media == null || !store.MediaUploads.TryGetValue(media.As<FormMediaModel>().FormMediaReferenceId, out var file))
                {
                    return ApiJson.Message(StatusCodes.Status404NotFound, $"No media {mediaReference} in record {submissionReference}");
                }
                return ApiJson.Ok(new FileModel { FileContent = file.Content, FileName = file.FileName, MimeType = file.MimeType });
            }
        });

        api.MapGet("/ReportFiles", (HttpContext context) =>
        {
            var query = context.Request.Query;
            lock (store.Gate)
            {
                var submission = store["FormSubmissions"].VisibleTo(context.CurrentUser())
                    .FirstOrDefault(e => e.Matches("FormSubmissionId", query["formSubmissionId"].ToString()))?.As<FormSubmissionModel>()
                    ?? throw new ApiProblem(StatusCodes.Status404NotFound, $"No record {query["formSubmissionId"]}");
                var report = store["Reports"].Entries
                    .FirstOrDefault(e => e.Matches("ReportId", query["reportId"].ToString()) && e.Matches("FormId", submission.FormId.ToString()))?.As<ReportModel>()
                    ?? throw new ApiProblem(StatusCodes.Status404NotFound, $"No report {query["reportId"]} for this record's form");

                return ApiJson.Ok(new FileModel
                {
                    FileContent = TextPdf.Create(report.ReportName, ReportLines(store, submission)),
                    FileName = $"{report.ReportName} {submission.FormSubmissionId}.pdf",
                    MimeType = "application/pdf"
                });
            }
        });
    }

    #region Submissions

    private static FormSubmissionModel Insert(ApiStore store, ApiUser user, FormSubmissionInsertRequestModel request)
    {
        var form = store["Forms"].VisibleTo(user).Select(e => e.As<FormModel>()).FirstOrDefault(f => f.FormId == request.FormId)
            ?? throw new ApiProblem(StatusCodes.Status404NotFound, $"No form {request.FormId} for this user");

        // Sent again after a lost answer: the record is already here
        var existing = store["FormSubmissions"].Entries.FirstOrDefault(e => e.Matches("ClientReferenceId", request.ClientReferenceId.ToString()));
        if (existing != null)
        {
            return existing.As<FormSubmissionModel>();
        }

        var now = DateTimeOffset.UtcNow;
        var submission = new FormSubmissionModel
        {
            FormSubmissionId = store.NextId("FormSubmissions", "FormSubmissionId"),
            FormSubmissionReferenceId = Guid.NewGuid(),
            ClientReferenceId = request.ClientReferenceId.ToString(),
            FormSubmissionStaticReferenceId = request.FormSubmissionStaticReferenceId ?? Guid.NewGuid(),
            FormId = form.FormId,
            FormReferenceId = form.FormReferenceId,
            FormVersion = request.FormVersion,
            RevisionNumber = 1,
            Author = user.FullName,
            ModifiedBy = user.UserId,
            ClientCreatedTimeStamp = request.ClientCreatedTimeStamp,
            ClientCreatedTimeZone = request.ClientCreatedTimeZone,
            CompletedTimeStamp = request.ClientCompletedTimeStamp,
            CompletedTimeZone = request.ClientCompletedTimeZone,
            UploadedTimeStamp = now,
            UploadedTimeZone = request.ClientUploadedTimeZone,
            IsOneToManySubmission = request.IsOneToManySubmission,
            IsLinkedAppChild = request.IsLinkedAppChild,
            LinkedAppParentSubmissionStaticReferenceId = request.LinkedAppParentSubmissionStaticReferenceId
        };
        Publish(store, submission, request.FileFromSiteDocumentDistributorId);
        Assign(store, user, submission, request.AssignedTo, request.AssignedTimeStamp, request.AssignedTimeZone);

        store.Add("FormSubmissions", submission).With("CreatedBy", user.UserId);
        KeepResponses(store, submission, request.FormResponses, request.RepeatedSections);
        FileInLibrary(store, submission);
        return submission;
    }

    private static FormSubmissionModel Update(ApiStore store, ApiUser user, FormSubmissionUpdateRequestModel request)
    {
        var entry = store["FormSubmissions"].VisibleTo(user).FirstOrDefault(e => e.Matches("FormSubmissionId", request.FormSubmissionId.ToString()))
            ?? throw new ApiProblem(StatusCodes.Status404NotFound, $"No record {request.FormSubmissionId}");
        var submission = entry.As<FormSubmissionModel>();
        if (request.RevisionNumber < submission.RevisionNumber)
        {
            throw new ApiProblem(StatusCodes.Status409Conflict, $"A newer revision ({submission.RevisionNumber}) of this record is on the server");
        }

        submission.RevisionNumber++;
        submission.FormVersion = request.FormVersion;
        submission.ModifiedBy = user.UserId;
        submission.ClientModifiedTimeStamp = request.ClientModifiedTimeStamp;
        submission.ClientModifiedTimeZone = request.ClientModifiedTimeZone;
        submission.CompletedTimeStamp = request.ClientCompletedTimeStamp ?? submission.CompletedTimeStamp;
        submission.CompletedTimeZone = request.ClientCompletedTimeZone ?? submission.CompletedTimeZone;
        submission.ClientSubmittedTimeStamp = request.ClientSubmittedTimeStamp;
        submission.ClientSubmittedTimeZone = request.ClientSubmittedTimeZone;
        submission.UploadedTimeStamp = DateTimeOffset.UtcNow;
        submission.UploadedTimeZone = request.ClientUploadedTimeZone;
        submission.IsOneToManySubmission = request.IsOneToManySubmission;
        submission.IsDraftAfterSubmission = request.IsDraftAfterSubmission ?? false;
        Publish(store, submission, request.FileFromSiteDocumentDistributorId);
        Assign(store, user, submission, request.AssignedTo, request.AssignedTimeStamp, request.AssignedTimeZone);

        entry.Modified = DateTime.UtcNow;
        KeepResponses(store, submission, request.FormResponses, request.RepeatedSections);
        FileInLibrary(store, submission);
        return submission;
    }

    private static Entry FindSubmission(ApiStore store, ApiUser user, JObject record)
    {
        var id = record.Value<string>("FormSubmissionId");
        var reference = record.Value<string>("FormSubmissionReferenceId");
        return store["FormSubmissions"].VisibleTo(user)
            .FirstOrDefault(e => (id != null && e.Matches("FormSubmissionId", id)) || (reference != null && e.Matches("FormSubmissionReferenceId", reference)))
            ?? throw new ApiProblem(StatusCodes.Status404NotFound, $"No record {id ?? reference}");
    }

    /// <summary>"Publish record in": the document library the record is filed in (0: do not publish).</summary>
    private static void Publish(ApiStore store, FormSubmissionModel submission, int? documentDistributorId)
    {
        submission.FileFromSiteDataCollectorId = documentDistributorId;
        submission.FileFromSiteDataCollectorName = documentDistributorId is > 0
            ? store["DocumentDistributors"].Entries.Select(e => e.As<DocumentDistributorModel>()).FirstOrDefault(d => d.DocumentDistributorId == documentDistributorId)?.Name
            : null;
    }

    private static void Assign(ApiStore store, ApiUser user, FormSubmissionModel submission, int? assignedTo, DateTimeOffset? assignedAt, string assignedTimeZone)
    {
        if (assignedTo == null || assignedTo == submission.AssignedTo)
        {
            return;
        }

        var assignee = store.Users.FirstOrDefault(u => u.UserId == assignedTo)
            ?? throw new ApiProblem(StatusCodes.Status404NotFound, $"No user {assignedTo} to assign the record to");
        submission.AssignedTo = assignee.UserId;
        submission.AssignedToName = assignee.FullName;
        submission.AssignedToTimeStamp = assignedAt ?? DateTimeOffset.UtcNow;
        submission.AssignedToTimeZone = assignedTimeZone;
        submission.AssignedBy = user.UserId;
        submission.AssignedByName = user.FullName;
        submission.AssignedByTimeStamp = assignedAt ?? DateTimeOffset.UtcNow;
        submission.AssignedByTimeZone = assignedTimeZone;
    }

    #endregion

    #region Responses

    /// <summary>Replaces the record's responses, options and repeated sections; a field keeps its response reference across revisions.</summary>
    private static void KeepResponses(ApiStore store, FormSubmissionModel submission, List<BaseFormResponseInsertUpdateRequestModel> responses, List<RepeatedSectionInsertUpdateRequestModel> sections)
    {
        var id = submission.FormSubmissionId.ToString();
        var previous = store["FormResponses"].Entries.Where(e => e.Matches("FormSubmissionId", id)).Select(e => e.As<FormResponseModel>()).ToList();
        foreach (var resource in new[] { "FormResponses", "FormResponseOptions", "FormSubmissionRepeatedSections" })
        {
            store[resource].Entries.RemoveAll(e => e.Matches("FormSubmissionId", id));
        }

        Entry AddPart(string resource, object model) => store.Add(resource, model)
            .With("FormSubmissionId", submission.FormSubmissionId)
            .With("FormSubmissionReferenceId", submission.FormSubmissionReferenceId)
            .With("FormId", submission.FormId)
            .With("FormReferenceId", submission.FormReferenceId);

        foreach (var response in responses?.Where(r => r != null) ?? [])
        {
            var model = new FormResponseModel
            {
                FormResponseReferenceId = previous.FirstOrDefault(p => p.FieldReferenceId == response.FieldReferenceId && p.SectionInstanceId == response.SectionInstanceId)?.FormResponseReferenceId ?? Guid.NewGuid(),
                DataCollectorSubmissionLocalReferenceID = submission.FormSubmissionReferenceId,
                FieldReferenceId = response.FieldReferenceId,
                SectionInstanceId = response.SectionInstanceId,
                FieldValueRaw = RawValue(response),
                LastUpdatedTimeStamp = response.ClientUpdatedTimeStamp,
                TimeZone = response.TimeZone,
                LinkedAppSubmissionStaticReferences = response switch
                {
                    SingleOptionFormResponseInsertUpdateRequestModel single => single.LinkedAppSubmissionStaticReferences,
                    GlobalDataFieldOptionFormResponseInsertUpdateRequestModel global => global.GlobalDataFieldLinkedAppSubmissionStaticReferences,
                    _ => null
                }
            };
            AddPart("FormResponses", model);

            foreach (var (reference, value) in Options(response))
            {
                AddPart("FormResponseOptions", new FormResponseOptionModel { OptionReferenceId = reference, OptionValue = value })
                    .With("FormResponseReferenceId", model.FormResponseReferenceId);
            }

            if (response is PhotoFormResponseInsertUpdateRequestModel { DeletedPhotoReferenceIds: not null } photo)
            {
                var deleted = photo.DeletedPhotoReferenceIds.ToHashSet();
                store["FormMedia"].Entries.RemoveAll(e => deleted.Contains(e.As<FormMediaModel>().FormMediaReferenceId));
                deleted.ToList().ForEach(reference => store.MediaUploads.Remove(reference));
            }
        }

        foreach (var section in sections ?? [])
        {
            AddPart("FormSubmissionRepeatedSections", new FormSubmissionRepeatedSectionModel
            {
                DataCollectorSubmissionLocalReferenceID = submission.FormSubmissionReferenceId,
                SectionReferenceId = section.SectionReferenceId,
                SectionInstanceId = section.SectionInstanceId,
                RepeatedSectionIndex = section.RepeatedSectionIndex
            });
        }

        foreach (var media in store["FormMedia"].Entries.Where(e => e.Matches("FormSubmissionReferenceId", submission.FormSubmissionReferenceId.ToString())
            || e.Matches("FormSubmissionReferenceId", submission.ClientReferenceId)).ToList())
        {
            LinkMedia(store, media, submission);
        }
    }

    /// <summary>The response's value as the app keeps it (dates "s", location "lat#long", timer as TimerValue XML).</summary>
    private static string RawValue(BaseFormResponseInsertUpdateRequestModel response)
    {
        var invariant = CultureInfo.InvariantCulture;
        return response switch
        {
            TextFormResponseInsertUpdateRequestModel text => text.TextValue,
            NoteFormResponseInsertUpdateRequestModel note => note.NoteValue,
            NumberFormRepsonseInsertUpdateRequestModel number => number.NumberValue.ToString(invariant),
            CurrencyFormResponseInsertUpdateRequestModel currency => currency.CurrencyValue.ToString(invariant),
            CalculationFormResponseInsertUpdateRequestModel calculation => calculation.CalculationValue.ToString(invariant),
            DateFormResponseInsertUpdateRequestModel date => date.DateValue.ToString("s", invariant),
            TimeFormResponseInsertUpdateRequestModel time => time.TimeValue.ToString("s", invariant),
            DateTimeFormResponseInsertUpdateRequestModel dateTime => dateTime.DateTimeValue.ToString("s", invariant),
            DateCalculationFormResponseInsertUpdateRequestModel dateCalculation => dateCalculation.Value,
            LocationFormResponseInsertUpdateRequestModel location => location.LatitudeValue.ToString(invariant) + "#" + location.LongitudeValue.ToString(invariant),
            TimerFormResponseInsertUpdateRequestModel timer => TimerXml(timer),
            PhotoFormResponseInsertUpdateRequestModel photo => photo.PhotoCount.ToString(invariant),
            SignatureFormResponseInsertUpdateRequestModel signature => signature.FileName,
            VideoFormResponseInsertUpdateRequestModel video => video.VideoFileName,
            SingleOptionFormResponseInsertUpdateRequestModel single => single.OptionValue,
            SetValueFormResponseInsertUpdateRequestModel setValue => setValue.SetValueOptionValue,
            _ => string.Join(", ", Options(response).Select(o => o.Value))
        };
    }

    private static IEnumerable<(Guid Reference, string Value)> Options(BaseFormResponseInsertUpdateRequestModel response)
    {
        return response switch
        {
            SingleOptionFormResponseInsertUpdateRequestModel single => [(single.OptionReferenceId, single.OptionValue)],
            SetValueFormResponseInsertUpdateRequestModel setValue => [(setValue.SetValueOptionReferenceId, setValue.SetValueOptionValue)],
            MultipleOptionFormResponseInsertUpdateRequestModel multiple => Choices(multiple.OptionReferenceIds, multiple.Options),
            GlobalDataFieldOptionFormResponseInsertUpdateRequestModel global => Choices(global.GlobalDataFieldOptionReferenceIds, global.GlobalDataFieldOptions),
            _ => []
        };
    }

    private static IEnumerable<(Guid, string)> Choices(List<Guid> references, Dictionary<Guid, string> titles)
    {
        return (references ?? titles?.Keys.ToList() ?? []).Select(r => (r, titles != null && titles.TryGetValue(r, out var title) ? title : null));
    }

    private static string TimerXml(TimerFormResponseInsertUpdateRequestModel timer)
    {
        var value = new XElement("TimerValue",
            new XElement("DurationInSeconds", timer.DurationInSeconds),
            new XElement("TimerStarted", timer.TimerStarted));
        if (timer.TimerCompleted.HasValue)
        {
            value.Add(new XElement("TimerCompleted", timer.TimerCompleted.Value));
        }
        if (timer.Latitude.HasValue && timer.Longitude.HasValue)
        {
            value.Add(new XElement("Latitude", timer.Latitude.Value), new XElement("Longitude", timer.Longitude.Value));
        }
        return value.ToString(SaveOptions.DisableFormatting);
    }

    #endregion

    #region Media

    private static FormMediaModel Upload(ApiStore store, ApiUser user, FormMediaUploadRequestModel upload)
    {
        if (upload.Content == null || upload.Content.Length == 0)
        {
            throw new ApiProblem(StatusCodes.Status400BadRequest, "The media file is empty");
        }

        var reference = Guid.NewGuid();
        var extension = string.IsNullOrEmpty(upload.Suffix) ? string.Empty : "." + upload.Suffix.TrimStart('.');
        store.MediaUploads[reference] = new StoredFile((upload.FileName ?? reference.ToString()) + extension, upload.MimeType ?? "application/octet-stream", upload.Content);

        var media = new FormMediaModel
        {
            FormMediaReferenceId = reference,
            DataCollectorSubmissionLocalReferenceID = upload.FormSubmissionReferenceId,
            Suffix = upload.Suffix,
            Url = store.AbsoluteUrl($"MediaUploads/{reference}{extension}"),
            ClientCreatedTimeStamp = upload.CreatedTimeStamp,
            UploadedTimeStamp = DateTime.UtcNow,
            Latitude = upload.Latitude,
            Longitude = upload.Longitude,
            SortOrder = upload.SortOrder,
            Comments = upload.Comments
        };
        var entry = store.Add("FormMedia", media)
            .With("FormSubmissionReferenceId", upload.FormSubmissionReferenceId)
            .With("FieldReferenceId", upload.FieldReferenceId)
            .With("SectionInstanceId", upload.SectionInstanceId)
            .With("UploadedBy", user.UserId);

        // Media may come before its record: it is linked when the record arrives
        var submission = store["FormSubmissions"].Entries.Select(e => e.As<FormSubmissionModel>())
            .FirstOrDefault(s => s.FormSubmissionReferenceId == upload.FormSubmissionReferenceId || s.ClientReferenceId == upload.FormSubmissionReferenceId.ToString());
        if (submission != null)
        {
            if (!store.MayUseForm(user, submission.FormReferenceId))
            {
                store["FormMedia"].Entries.Remove(entry);
                store.MediaUploads.Remove(reference);
                throw new ApiProblem(StatusCodes.Status403Forbidden, "You may not add media to this record");
            }
            LinkMedia(store, entry, submission);
        }
        return media;
    }

    private static void LinkMedia(ApiStore store, Entry entry, FormSubmissionModel submission)
    {
        var media = entry.As<FormMediaModel>();
        media.DataCollectorSubmissionLocalReferenceID = submission.FormSubmissionReferenceId;
        entry.With("FormSubmissionId", submission.FormSubmissionId)
            .With("FormSubmissionReferenceId", submission.FormSubmissionReferenceId)
            .With("FormId", submission.FormId)
            .With("FormReferenceId", submission.FormReferenceId);

        var response = store["FormResponses"].Entries
            .Where(e => e.Matches("FormSubmissionId", submission.FormSubmissionId.ToString()))
            .Select(e => e.As<FormResponseModel>())
            .FirstOrDefault(r => r.FieldReferenceId == (Guid)entry.Get("FieldReferenceId") && r.SectionInstanceId == (Guid?)entry.Get("SectionInstanceId"));
        if (response != null)
        {
            media.FormResponseReferenceId = response.FormResponseReferenceId;
        }
    }

    private static IResult UpdateMedia(ApiStore store, ApiUser user, FormMediaUpdateRequestModel update)
    {
        lock (store.Gate)
        {
            var entry = store["FormMedia"].VisibleTo(user).FirstOrDefault(e => e.Matches("FormMediaReferenceId", update.FormMediaReferenceId.ToString()))
                ?? throw new ApiProblem(StatusCodes.Status404NotFound, $"No media {update.FormMediaReferenceId}");
            var media = entry.As<FormMediaModel>();
            media.SortOrder = update.SortOrder;
            media.Comments = update.Comments;
            entry.Modified = DateTime.UtcNow;
            return ApiJson.Ok(media);
        }
    }

    #endregion

    #region Reports

    /// <summary>
    /// A submitted record published in a library becomes a PDF of it (as its reports are made) in the library's folder that
    /// its form files into, carrying the record's ids; each new revision replaces it.
    /// </summary>
    private static void FileInLibrary(ApiStore store, FormSubmissionModel submission)
    {
        var form = store["Forms"].Entries.Select(e => e.As<FormModel>()).First(f => f.FormId == submission.FormId);
        var folderNames = (form.FileFromSiteFolderNames ?? string.Empty).Split(['\n', '\r'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var folder = store["DocumentDistributorFolders"].Entries
            .Where(e => e.Matches("DocumentDistributorId", submission.FileFromSiteDataCollectorId?.ToString()))
            .Select(e => e.As<DocumentDistributorFolderModel>())
            .FirstOrDefault(f => folderNames.Contains(f.Name?.Trim(), StringComparer.OrdinalIgnoreCase));
        if (folder == null || submission.IsDraftAfterSubmission)
        {
            return;
        }

        var documents = store["ValidDateRangeDocuments"].Entries;
        var reference = documents.Select(e => e.Model).OfType<FolderDocument>()
            .FirstOrDefault(d => d.FileFromSiteFormSubmissionId == submission.FormSubmissionId)?.DocumentReferenceId ?? Guid.NewGuid();
        documents.RemoveAll(e => e.Matches("DocumentReferenceId", reference.ToString()));

        var now = DateTime.UtcNow;
        var document = new FolderDocument
        {
            DocumentReferenceId = reference,
            DocumentDistributorReferenceId = folder.DocumentDistributorReferenceId,
            DocumentDistributorFolderReferenceId = folder.DocumentDistributorFolderReferenceId,
            Name = $"{form.Title} {submission.FormSubmissionId}",
            Author = submission.Author,
            Suffix = "pdf",
            Version = submission.RevisionNumber.ToString(CultureInfo.InvariantCulture),
            ValidFrom = now.Date,
            ValidTo = now.Date.AddYears(1),
            Created = now,
            Keywords = new List<string>(),
            FileFromSiteFormId = form.FormId,
            FileFromSiteFormSubmissionId = submission.FormSubmissionId,
            FileFromSiteFormSubmissionReferenceId = submission.FormSubmissionReferenceId
        };
        store.Add("ValidDateRangeDocuments", document, now).With("DocumentDistributorId", submission.FileFromSiteDataCollectorId);
        store.Files[reference] = new StoredFile(document.Name + ".pdf", "application/pdf", TextPdf.Create(document.Name, ReportLines(store, submission)));
    }

    private static IEnumerable<string> ReportLines(ApiStore store, FormSubmissionModel submission)
    {
        var form = store["Forms"].Entries.Select(e => e.As<FormModel>()).First(f => f.FormId == submission.FormId);
        var id = submission.FormSubmissionId.ToString();
        var responses = store["FormResponses"].Entries.Where(e => e.Matches("FormSubmissionId", id)).Select(e => e.As<FormResponseModel>()).ToList();
        var options = store["FormResponseOptions"].Entries.Where(e => e.Matches("FormSubmissionId", id)).ToList();
        var media = store["FormMedia"].Entries.Where(e => e.Matches("FormSubmissionId", id)).Select(e => e.As<FormMediaModel>()).ToList();

        yield return $"Form: {form.Title} (version {submission.FormVersion})";
        yield return $"Record: {submission.FormSubmissionId} ({submission.FormSubmissionReferenceId}), revision {submission.RevisionNumber}";
        yield return $"Author: {submission.Author}";
        yield return $"Created: {submission.ClientCreatedTimeStamp:yyyy-MM-dd HH:mm} {submission.ClientCreatedTimeZone}";
        if (submission.CompletedTimeStamp.HasValue)
        {
            yield return $"Completed: {submission.CompletedTimeStamp:yyyy-MM-dd HH:mm} {submission.CompletedTimeZone}";
        }
        yield return $"Uploaded: {submission.UploadedTimeStamp:yyyy-MM-dd HH:mm} UTC";
        yield return string.Empty;

        // Fields in form order; a repeated section gives a field several responses
        var fields = store["Fields"].Entries.Where(e => e.Matches("FormId", form.FormId.ToString())).Select(e => e.As<FieldModel>()).ToList();
        foreach (var response in responses.OrderBy(r => fields.FindIndex(f => f.FieldReferenceId == r.FieldReferenceId) is var index and >= 0 ? index : int.MaxValue))
        {
            var title = fields.FirstOrDefault(f => f.FieldReferenceId == response.FieldReferenceId)?.Title ?? response.FieldReferenceId.ToString();
            var chosen = options.Where(o => o.Matches("FormResponseReferenceId", response.FormResponseReferenceId.ToString()))
                .Select(o => o.As<FormResponseOptionModel>().OptionValue)
                .ToList();
            var value = chosen.Count > 0 ? string.Join(", ", chosen) : response.FieldValueRaw;
            var files = media.Where(m => m.FormResponseReferenceId == response.FormResponseReferenceId).ToList();
            if (files.Count > 0)
            {
                value = $"{files.Count} file(s): " + string.Join(", ", files.Select(m => m.FormMediaReferenceId + "." + m.Suffix?.TrimStart('.')));
            }
            yield return $"{title}: {value}";
        }
    }

    #endregion
}
