// Stand-in for the MitaNex API server: fills the store from the seed file (Data/seed.json). Parts nest under what they
// belong to (form > pages > sections > fields > options/validations/calculations), so parent references come from the nesting.
using MitaNex.Mobile.Models.API.ResponseModel;
using MitaNex.Server.Json;
using Microsoft.AspNetCore.StaticFiles;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MitaNex.Server.Store;

internal static class SeedLoader
{
    private static readonly (string Property, string Resource, Type Model)[] _validations =
    [
        ("DateValidation", "FieldDateValidations", typeof(FieldDateValidationModel)),
        ("NumberValidation", "FieldNumberValidations", typeof(FieldNumberValidationModel)),
        ("TextValidation", "FieldTextValidations", typeof(FieldTextValidationModel)),
        ("TimeValidation", "FieldTimeValidations", typeof(FieldTimeValidationModel)),
        ("PhotoValidation", "FieldPhotoValidations", typeof(FieldPhotoValidationModel)),
        ("VideoValidation", "FieldVideoValidations", typeof(FieldVideoValidationModel))
    ];

    private static readonly JsonSerializer _serializer = JsonSerializer.Create(ApiJson.Settings);

    public static void Load(ApiStore store, string path)
    {
        var folder = Path.GetDirectoryName(Path.GetFullPath(path));
        var seed = JObject.Parse(File.ReadAllText(path));
        var now = DateTime.UtcNow;

        foreach (var key in Items(seed, "ApiKeys"))
        {
            store.ApiKeys.Add(key.Value<string>());
        }
        store.MinimumPasswordLength = seed.Value<int?>("MinimumPasswordLength") ?? store.MinimumPasswordLength;
        store.MobileVersion = seed["MobileVersionRelease"]?.ToObject<VersionRelease>(_serializer) ?? store.MobileVersion;

        foreach (var node in Items(seed, "Users"))
        {
            LoadUser(store, node, Stamp(node, now));
        }
        foreach (var node in Items(seed, "TooltipDocuments"))
        {
            store.Files[Guid.Parse(node.Value<string>("ReferenceId"))] = ReadFile(folder, node.Value<string>("File"));
        }
        foreach (var node in Items(seed, "MediaUploads"))
        {
            store.MediaUploads[Guid.Parse(node.Value<string>("ReferenceId"))] = ReadFile(folder, node.Value<string>("File"));
        }
        foreach (var node in Items(seed, "GlobalDataFields"))
        {
            LoadGlobalDataField(store, node, Stamp(node, now));
        }
        foreach (var node in Items(seed, "Forms"))
        {
            LoadForm(store, node, Stamp(node, now));
        }
        foreach (var node in Items(seed, "DocumentDistributors"))
        {
            LoadLibrary(store, folder, node, Stamp(node, now));
        }
        foreach (var node in Items(seed, "Alerts"))
        {
            var alert = node.ToObject<AlertModel>(_serializer);
            store.Add("Alerts", alert, alert.CreatedTimeStamp.ToUniversalTime());
        }
    }

    private static void LoadUser(ApiStore store, JToken node, DateTime modified)
    {
        // The seed holds plain test passwords; only their hashes are kept
        var user = node.ToObject<ApiUser>(_serializer);
        user.SetPassword(node.Value<string>("Password"));
        store.Users.Add(user);
        store.Add("AppUsers", new AppUserModel
        {
            UserId = user.UserId,
            Username = user.Username,
            FirstName = user.FirstName,
            Surname = user.Surname,
            LastModifiedInUTC = modified
        }, modified);
    }

    private static void LoadGlobalDataField(ApiStore store, JToken node, DateTime modified)
    {
        var field = node.ToObject<GlobalDataFieldModel>(_serializer);
        store.Add("GlobalDataFields", field, modified);

        foreach (var option in Models<GlobalDataFieldOptionModel>(node, "Options"))
        {
            option.GlobalDataFieldId = field.GlobalDataFieldId;
            option.PdfUrl = store.AbsoluteUrl(option.PdfUrl);
            store.Add("GlobalDataFieldOptions", option, modified);
        }
        foreach (var column in Models<GlobalDataFieldCascadingColumnModel>(node, "CascadingColumns"))
        {
            column.GlobalDataFieldId = field.GlobalDataFieldId;
            store.Add("GlobalDataFieldCascadingColumns", column, modified);
        }
        foreach (var option in Models<GlobalDataFieldCascadingOptionModel>(node, "CascadingOptions"))
        {
            option.GlobalDataFieldId = field.GlobalDataFieldId;
            option.PdfUrl = store.AbsoluteUrl(option.PdfUrl);
            store.Add("GlobalDataFieldCascadingOptions", option, modified);
        }
    }

    private static void LoadForm(ApiStore store, JToken node, DateTime modified)
    {
        var form = node.ToObject<FormModel>(_serializer);
        form.SummaryFields ??= new List<FormSummaryFieldModel>();

        Entry Add(string resource, object model) => store.Add(resource, model, modified)
            .With("FormId", form.FormId)
            .With("FormReferenceId", form.FormReferenceId);

        Add("Forms", form);
        foreach (var userId in Items(node, "UserIds"))
        {
            store.GrantForm(form, userId.Value<int>(), modified);
        }
        foreach (var summaryField in form.SummaryFields)
        {
            Add("FormSummaryFields", summaryField);
        }

        foreach (var pageNode in Items(node, "Pages"))
        {
            var page = pageNode.ToObject<PageModel>(_serializer);
            page.FormReferenceId = form.FormReferenceId;
            Add("Pages", page);

            foreach (var sectionNode in Items(pageNode, "Sections"))
            {
                var section = sectionNode.ToObject<SectionModel>(_serializer);
                Add("Sections", section).With("PageReferenceId", page.PageReferenceId);

                foreach (var fieldNode in Items(sectionNode, "Fields"))
                {
                    var field = fieldNode.ToObject<FieldModel>(_serializer);
                    field.SectionReferenceId = section.SectionReferenceId;
                    Add("Fields", field);

                    foreach (var option in Models<OptionModel>(fieldNode, "Options"))
                    {
                        option.FormReferenceId = form.FormReferenceId;
                        option.FieldReferenceId = field.FieldReferenceId;
                        Add("Options", option);
                    }
                    foreach (var (property, resource, model) in _validations)
                    {
                        if (fieldNode[property] is JObject validation)
                        {
                            Add(resource, validation.ToObject(model, _serializer)).With("FieldReferenceId", field.FieldReferenceId);
                        }
                    }
                    foreach (var calculation in Models<CalculationModel>(fieldNode, "Calculations"))
                    {
                        Add("Calculations", calculation).With("CalculationFieldReferenceId", field.FieldReferenceId);
                    }
                    foreach (var calculation in Models<DateCalculationModel>(fieldNode, "DateCalculations"))
                    {
                        Add("DateCalculations", calculation).With("CalculationFieldReferenceId", field.FieldReferenceId);
                    }
                }
            }
        }

        foreach (var rule in Models<RuleModel>(node, "Rules"))
        {
            Add("Rules", rule);
        }
        foreach (var report in Models<ReportModel>(node, "Reports"))
        {
            Add("Reports", report);
        }
    }

    private static void LoadLibrary(ApiStore store, string folder, JToken node, DateTime modified)
    {
        var library = node.ToObject<DocumentDistributorModel>(_serializer);
        store.Add("DocumentDistributors", library, modified);
        foreach (var userId in Items(node, "UserIds"))
        {
            store.AssignLibrary(library.DocumentDistributorId, userId.Value<int>(), modified);
        }

        foreach (var libraryFolder in Models<DocumentDistributorFolderModel>(node, "Folders"))
        {
            libraryFolder.DocumentDistributorReferenceId = library.DocumentDistributorReferenceId;
            store.Add("DocumentDistributorFolders", libraryFolder, modified).With("DocumentDistributorId", library.DocumentDistributorId);
        }

        foreach (var documentNode in Items(node, "Documents"))
        {
            var document = documentNode.ToObject<FolderDocument>(_serializer);
            document.DocumentDistributorReferenceId = library.DocumentDistributorReferenceId;
            document.Keywords ??= new List<string>();
            store.Add("ValidDateRangeDocuments", document, document.Created == default ? modified : document.Created.ToUniversalTime())
                .With("DocumentDistributorId", library.DocumentDistributorId);
            store.Files[document.DocumentReferenceId] = ReadFile(folder, documentNode.Value<string>("File"));
        }
    }

    private static StoredFile ReadFile(string folder, string relativePath)
    {
        var path = Path.Combine(folder, relativePath);
        var mimeType = new FileExtensionContentTypeProvider().TryGetContentType(path, out var type) ? type : "application/octet-stream";
        return new StoredFile(Path.GetFileName(path), mimeType, File.ReadAllBytes(path));
    }

    private static DateTime Stamp(JToken node, DateTime fallback)
    {
        return node.Value<DateTime?>("Modified")?.ToUniversalTime() ?? fallback;
    }

    private static IEnumerable<JToken> Items(JToken node, string name)
    {
        return node[name] as JArray ?? Enumerable.Empty<JToken>();
    }

    private static IEnumerable<T> Models<T>(JToken node, string name)
    {
        return Items(node, name).Select(item => item.ToObject<T>(_serializer));
    }
}
