// Stand-in for the MitaNex API server: the resources it serves at api/{name}, with what ?id= and ?referenceId= mean for each.
// The names follow the app's CloudAPIClient: a model type's name less Model/Request/Insert/Update/Upload, made plural.
namespace MitaNex.Server.Store;

internal static class ResourceCatalog
{
    public static IEnumerable<Resource> Declare(ApiStore store)
    {
        bool FormUser(Entry entry, ApiUser user) => store.MayUseForm(user, entry.Get("FormReferenceId"));
        bool LibraryUser(Entry entry, ApiUser user) => store.MayUseLibrary(user, entry.Get("DocumentDistributorId"));

        // A form or library granted to a user later than its records changed counts as changed then, so a sync picks it up
        DateTime FormChanged(Entry entry, ApiUser user) => Later(entry.Modified, store.FormPermission(user, entry.Get("FormReferenceId"))?.Modified);
        DateTime LibraryChanged(Entry entry, ApiUser user) => Later(entry.Modified, store.LibraryAssignment(user, entry.Get("DocumentDistributorId"))?.Modified);

        Resource FormPart(string name, params string[] references) => new(name)
        {
            Id = "FormId",
            References = ["FormReferenceId", .. references],
            Visible = FormUser,
            ChangedFor = FormChanged
        };

        Resource SubmissionPart(string name, params string[] references) => new(name)
        {
            Id = "FormSubmissionId",
            References = ["FormSubmissionReferenceId", .. references],
            Visible = FormUser,
            ChangedFor = FormChanged
        };

        Resource Personal(string name, string id = null, params string[] references) => new(name)
        {
            Id = id,
            References = references,
            PerUser = true
        };

        return
        [
            // Forms ("data collectors") and their parts; seen by the users permitted on the form
            new Resource("Forms") { OwnId = "FormId", Id = "FormId", References = ["FormReferenceId"], Visible = FormUser, ChangedFor = FormChanged },
            FormPart("Pages"),
            FormPart("Sections", "PageReferenceId"),
            FormPart("Fields", "SectionReferenceId"),
            FormPart("Options", "FieldReferenceId"),
            FormPart("Rules"),
            FormPart("FormSummaryFields"),
            FormPart("FieldDateValidations", "FieldReferenceId"),
            FormPart("FieldNumberValidations", "FieldReferenceId"),
            FormPart("FieldTextValidations", "FieldReferenceId"),
            FormPart("FieldTimeValidations", "FieldReferenceId"),
            FormPart("FieldPhotoValidations", "FieldReferenceId"),
            FormPart("FieldVideoValidations", "FieldReferenceId"),
            FormPart("Calculations", "CalculationFieldReferenceId"),
            FormPart("DateCalculations", "CalculationFieldReferenceId"),
            new Resource("Reports") { OwnId = "ReportId", Id = "FormId", References = ["FormReferenceId"], Visible = FormUser, ChangedFor = FormChanged },
            FormPart("AppUserPermissions"),
            new Resource("DataCollectorAssignments") { Id = "FormId", References = ["FormReferenceId"] },

            // Records filled in on forms
            new Resource("FormSubmissions") { OwnId = "FormSubmissionId", Id = "FormId", References = ["FormReferenceId"], Visible = FormUser, ChangedFor = FormChanged },
            SubmissionPart("FormResponses"),
            SubmissionPart("FormResponseOptions", "FormResponseReferenceId"),
            SubmissionPart("FormMedia", "FormMediaReferenceId"),
            SubmissionPart("FormSubmissionRepeatedSections"),

            // Global data fields, for everyone
            new Resource("GlobalDataFields") { OwnId = "GlobalDataFieldId", Id = "GlobalDataFieldId", References = ["ReferenceId"] },
            new Resource("GlobalDataFieldOptions") { Id = "GlobalDataFieldId" },
            new Resource("GlobalDataFieldCascadingColumns") { Id = "GlobalDataFieldId" },
            new Resource("GlobalDataFieldCascadingOptions") { Id = "GlobalDataFieldId" },

            // Document libraries ("document distributors"); seen by the users assigned to the library
            new Resource("DocumentDistributors") { OwnId = "DocumentDistributorId", Id = "DocumentDistributorId", References = ["DocumentDistributorReferenceId"], Visible = LibraryUser, ChangedFor = LibraryChanged },
            new Resource("DocumentDistributorFolders") { Id = "DocumentDistributorId", References = ["DocumentDistributorReferenceId", "ParentFolderReferenceId"], Visible = LibraryUser, ChangedFor = LibraryChanged },
            new Resource("ValidDateRangeDocuments")
            {
                Id = "DocumentDistributorId",
                References = ["DocumentDistributorReferenceId", "DocumentDistributorFolderReferenceId"],
                Visible = (entry, user) => LibraryUser(entry, user) && IsValidNow(entry),
                ChangedFor = LibraryChanged
            },
            new Resource("DocumentDistributorAssignments") { Id = "DocumentDistributorId" },

            // Users and alerts, for everyone
            new Resource("AppUsers") { OwnId = "UserId", Id = "UserId" },
            new Resource("Alerts") { OwnId = "AlertId", Id = "AlertId" },

            // Each user's own records
            Personal("AlertReceivedReceipts", "AlertId"),
            Personal("AlertReadReceipts", "AlertId"),
            Personal("DocumentReads", null, "DocumentReferenceId"),
            Personal("DocumentFavourites", null, "DocumentReferenceId"),
            Personal("AppSortOrders", "AppId"),
            Personal("SupportLogs")
        ];
    }

    private static DateTime Later(DateTime modified, DateTime? granted)
    {
        return granted > modified ? granted.Value : modified;
    }

    private static bool IsValidNow(Entry entry)
    {
        var now = DateTime.UtcNow;
        return entry.Get("ValidFrom") is DateTime from && entry.Get("ValidTo") is DateTime to
            && from.ToUniversalTime() <= now && now <= to.ToUniversalTime();
    }
}
