using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Database.Base;
using Alert = MitaNex.Mobile.Models.Database.Alert;
using DataCollectorOption = MitaNex.Mobile.Models.Database.DataCollectorOption;
using DataCollectorSection = MitaNex.Mobile.Models.Database.DataCollectorSection;
using DataCollectorSubmission = MitaNex.Mobile.Models.Database.DataCollectorSubmission;
using DataCollectorSubmissionField = MitaNex.Mobile.Models.Database.DataCollectorSubmissionField;
using DataCollectorSubmissionRepeatedSection = MitaNex.Mobile.Models.Database.DataCollectorSubmissionRepeatedSection;
using Configuration = MitaNex.Mobile.Models.Database.Configuration;

namespace MitaNex.Mobile.Interfaces;

/// <summary>
/// Implementations are disposable, so whoever creates an instance must dispose it once no further
/// calls will be made on it.
/// </summary>
public interface IDatabase : IDisposable
{
    /// <summary>
    /// This method is used to modify the visibility of the data collection 
    /// based upon the users operation. If the user taps on hide button when 
    /// a list of submitted items is displayed, it will simply hide all the 
    /// submissions and display a message instead. 
    /// 
    /// All the data collection for which this method is used for will still be 
    /// stored in the database but it will merely be hidden from the user 
    /// </summary>
    /// <param name="hide">bool value indicating visibility</param>
    /// <exception cref="Exception">this exception is thrown when there is an error in an SQL Operation</exception>
    Task SetDataCollectorVisibilityAsync(bool hide);

    /// <summary>
    /// This method is used to extract the name of all the data collection 
    /// along with their local reference ID.
    /// </summary>
    /// <returns>This method returns a tuple containing the name and the local reference ID.</returns>
    /// <exception cref="Exception">this exception is thrown when there is an error in an SQL Operation</exception>
    Task<List<Models.Domain.AppListItem>> GetAppListItemsAsync();
        
    /// <summary>
    /// Unlike GetAppUsersAsync below, this takes no form reference, so the result is not narrowed
    /// to users with access to a particular form.
    /// </summary>
    Task<List<Models.Domain.AppUser>> GetAllUsersAsync();
    /// <summary>
    /// Returns a list of app users who have access to a form
    /// </summary>
    /// <param name="formReferenceId">The form that users should have access to</param>
    /// <returns>List of app users</returns>
    Task<List<Models.Domain.AppUser>> GetAppUsersAsync(string formReferenceId);

    /// <summary>
    /// Returns a Task even though the name has no Async suffix, so it must be awaited before the
    /// stored sort orders can be relied on.
    /// </summary>
    Task PersistSortOrders(IEnumerable<AppSortOrder> sortOrders);

    /// <summary>
    /// Returns a Task despite the name, so callers must await it. The result is an IEnumerable
    /// rather than a list, so materialise it before enumerating it more than once.
    /// </summary>
    Task<IEnumerable<AppSortOrder>> GetSortOrders();

    /// <summary>
    /// This method is used to retrieve the name of an app by its app type and app id
    /// </summary>
    /// <param name="appType">The app type of the app such as DataCollector</param>
    /// <param name="appId">The id of the app</param>
    /// <returns>App name or null</returns>
    /// <exception cref="System.NotImplementedException">when AppType parameter value is not supported</exception>
    Task<string> GetAppNameAsync(AppType appType, int appId);

    /// <summary>
    /// The signature does not constrain the DateTime kind. Other timestamps in this interface are
    /// described as UTC Now, so passing a different kind here would make comparisons between them
    /// unreliable.
    /// </summary>
    Task SetLastSyncCompletion(DateTime completionDateTime);

    /// <summary>
    /// Takes Alert entities directly. The received and read receipts below take the same Alert
    /// type, so one type carries the alert and both receipt states.
    /// </summary>
    Task PersistAlertsAsync(IEnumerable<Alert> alerts);

    /// <summary>
    /// The receipts are passed as Alert instances, the same type that
    /// GetPendingAlertReceivedReceiptsAsync returns.
    /// </summary>
    Task PersistAlertReceivedReceiptsAsync(IEnumerable<Alert> alertReceivedReceipts);

    /// <summary>
    /// Mirrors PersistAlertReceivedReceiptsAsync for the read state. The receipts are again passed
    /// as Alert instances, matching what GetPendingAlertReadReceiptsAsync returns.
    /// </summary>
    Task PersistAlertReadReceiptsAsync(IEnumerable<Alert> alertReadReceipts);

    /// <summary>
    /// Returns all the alerts which have the RecievedSync flag set to false    
    /// </summary>
    /// <returns>the alerts to be synced where cloud has not been notified they have been received</returns>
    Task<IEnumerable<Alert>> GetPendingAlertReceivedReceiptsAsync();

    /// <summary>
    /// Confirms one alert per call by its int id. A batch from GetPendingAlertReceivedReceiptsAsync
    /// therefore needs one call for each alert whose receipt the cloud accepted.
    /// </summary>
    Task ConfirmSyncPendingAlertReceivedReceiptsAsync(int alertID);

    /// <summary>
    /// Returns all the alerts which have the ReadSync flag set to false    
    /// </summary>
    /// <returns>the alerts to be synced where cloud has not been notified they have been read</returns>
    Task<IEnumerable<Alert>> GetPendingAlertReadReceiptsAsync();

    /// <summary>
    /// Same one-alert-per-call pattern as the received receipts, paired with
    /// GetPendingAlertReadReceiptsAsync.
    /// </summary>
    Task ConfirmSyncPendingAlertReadReceiptsAsync(int alertID);

    /// <summary>
    /// Takes no age or cutoff argument, so which alerts count as old is decided entirely by the
    /// implementation.
    /// </summary>
    Task DeleteOldAlertsAsync();

    Task<IEnumerable<Alert>> GetAlertsAsync();

    /// <summary>
    /// Marks a single alert by its int id. Compare ConfirmSyncPendingAlertReadReceiptsAsync, which
    /// takes the same kind of id.
    /// </summary>
    Task SetAlertReadAsync(int alertID);
        
    /// <summary>
    /// Returns the count as an int rather than loading the alerts, so a badge can be shown without
    /// fetching them all.
    /// </summary>
    Task<int> GetAlertCountAsync();

    /// <summary>
    /// Returns a Task of a domain-model list despite the name, so it must be awaited.
    /// </summary>
    Task<List<Models.Domain.DataCollectorSubmissionAssignmentNotification>> GetNewlyAssignedSubmissionAlerts();

    /// <summary>
    /// An alert is identified by the pair of data collector id and submission id. Both are plain
    /// ints, so swapping the arguments compiles without complaint.
    /// </summary>
    Task CloseAssignedSubmissionAlert(int dataCollectorId, int dataCollectorSubmissionId);

    /// <summary>
    /// Same arguments as CloseAssignedSubmissionAlert, but this one returns a bool result that the
    /// other overload discards.
    /// </summary>
    Task<bool> CloseAssignedSubmissionAlertWithResult(int dataCollectorId, int dataCollectorSubmissionId);

    /// <summary>
    /// This method is used to check if the Global Data exists in the local 
    /// database. When the application has the global data stored in the 
    /// database, the application will skip a step to download it and it will 
    /// simply move ahead.
    /// </summary>
    /// <param name="referenceId">value indicating Reference ID of the Global Data</param>
    /// <param name="version">value indicating version of the global data</param>
    /// <returns>bool value indicating whether or not the global data is available in the local database</returns>
    Task<bool> HasGlobalDataField(string referenceId, int version);

    /// <summary>
    /// This method is used to persist the global data in the local database.
    /// </summary>
    /// <param name="field"><see cref="GlobalDataField"/> object</param>
    /// <param name="options">collection of <see cref="GlobalDataFieldOption"/> object</param>
    /// <param name="cascadingOptions">collection of <see cref="GlobalDataFieldCascadingOption"/> object</param>
    /// <param name="cascadingColumns">collection of <see cref="GlobalDataFieldCascadingColumn"/> object</param>
    /// <exception cref="Exception">this exception is thrown when there is an error in an SQL Operation</exception>
    Task PersistGlobalDataFieldAsync(GlobalDataField field, IEnumerable<GlobalDataFieldOption> options, IEnumerable<GlobalDataFieldCascadingOption> cascadingOptions, IEnumerable<GlobalDataFieldCascadingColumn> cascadingColumns);

    /// <summary>
    /// This method is used to check if the Data Collector exists in the local 
    /// database. When the application has the data collector stored in the 
    /// database, the application will skip a step to download it and it will 
    /// simply move ahead.
    /// </summary>
    /// <param name="dataCollectorReferenceID">value indicating Reference ID of the Data Collector</param>
    /// <returns>bool value indicating whether or not the data collector is available in the local database</returns>
    /// <exception cref="Exception">this exception is thrown when there is an error in an SQL Operation</exception>
    Task<bool> HasDataCollector(string dataCollectorReferenceID);

    /// <summary>
    /// Despite the name, this returns full DataCollector entities rather than bare ids.
    /// </summary>
    Task<IEnumerable<DataCollector>> GetExistingDataCollectorIDsAsync();

    /// <summary>
    /// This method is used to persist a Data Collector into the database. 
    /// This method requires the Data Collector object and its child 
    /// objects namely Sections, Fields, Options, Validations, Branching 
    /// Rules and Calculation Rules.
    /// </summary>
    /// <param name="d">parameter indicating Data Collector object</param>
    /// <param name="sections">collection of Data Collector Section object</param>
    /// <param name="fields">collection of Data Collector Field object</param>
    /// <param name="options">collection of Data Collector Option object</param>
    /// <param name="dateValidations">collection of Data Collector Field Date Validation object</param>
    /// <param name="numberValidations">collection of Data Collector Field Number Validation object</param>
    /// <param name="timeValidations">collection of Data Collector Field Time Validation object</param>
    /// <param name="photoValidations">collection of Data Collector Field Photo Validation object</param>
    /// <param name="branchingRules">collection of Data Collector Branching Rule object</param>
    /// <param name="calculationRules">collection of Data Collector Calculation Rule object</param>
    /// <param name="dateCalculationRules">collection of Data Collector Date Calculation Rule object</param>
    /// <param name="textValidations">The data collector field text validations. <see cref="DataCollectorFieldTextValidation"/></param>
    /// <param name="videoValidations">The data collector field video validations.<see cref="DataCollectorFieldVideoValidation"/></param>
    /// <exception cref="Exception">this exception is thrown when there is an error in an SQL Operation</exception>
    Task PersistDataCollectorAsync(DataCollector d, IEnumerable<DataCollectorSection> sections, IEnumerable<DataCollectorField> fields, IEnumerable<DataCollectorOption> options, IEnumerable<DataCollectorFieldDateValidation> dateValidations, IEnumerable<DataCollectorFieldNumberValidation> numberValidations, IEnumerable<DataCollectorFieldTimeValidation> timeValidations, IEnumerable<DataCollectorFieldPhotoValidation> photoValidations, IEnumerable<DataCollectorBranchingRule> branchingRules, IEnumerable<DataCollectorFieldCalculationRule> calculationRules, IEnumerable<DataCollectorFieldDateCalculationRule> dateCalculationRules, IEnumerable<DataCollectorFieldTextValidation> textValidations, IEnumerable<DataCollectorFieldVideoValidation> videoValidations);

    /// <summary>
    /// This method is used to update the configuration of data collection in the
    /// remote database when a user sets the configuration manually. This 
    /// method will persist the chosen configuration in the remote database. 
    /// And once updated, it will also update the data collector object in the
    /// local database.
    /// </summary>
    /// <param name="dataCollectorReferenceId">parameter indicating Reference ID of the Data Collector</param>
    /// <param name="fileFromSiteEnabled">parameter indicating whether or not "File From Site" is enabled</param>
    /// <param name="fileFromSiteMandatory">parameter indicating whether or not uploading file from site is mandatory</param>
    /// <param name="singleVersionSubmission">should only one version of the submission exist</param>
    /// <param name="resubmissionActiveDays">Timescale for resubmission</param>
    /// <param name="hidePhotoLibrarySelection">should the photo library option be hidden form users?</param>
    /// <param name="greenCloudTidyUpDays">The amount of days when a cloud is green after which it will be removed</param>
    /// <exception cref="Exception">this exception is thrown when there is an error in an SQL Operation</exception>
    Task SetDataCollectorOptionsAsync(Guid dataCollectorReferenceId, bool? fileFromSiteEnabled, bool? fileFromSiteMandatory, bool singleVersionSubmission, int? resubmissionActiveDays, bool hidePhotoLibrarySelection, int? greenCloudTidyUpDays);

    /// <summary>
    /// The folder names arrive as one string rather than a collection, and the form is identified
    /// by its int id rather than a reference id.
    /// </summary>
    Task SetDataCollectorFileFromSiteFolders(int formId, string fileFromSiteFolderNames);

    /// <summary>
    /// This method is used to update the pin values for a form
    /// </summary>
    /// <param name="dataCollectorReferenceId">The form reference ID that the values are for</param>
    /// <param name="field1ReferenceId">The reference ID for the first header field that should be pinned</param>
    /// <param name="field2ReferenceId">The reference ID for the second header field that should be pinned</param>
    /// <param name="field3ReferenceId">The reference ID for the third header field that should be pinned</param>
    /// <returns>Boolean result for successful pin update</returns>
    Task<bool> SetHeaderPinsAsync(Guid dataCollectorReferenceId, Guid? field1ReferenceId, Guid? field2ReferenceId, Guid? field3ReferenceId);
        
    /// <summary>
    /// This method is used to hide the data collection on the dashboard. 
    /// This method is invoked from the cloud sync system when the data 
    /// collection is deleted from the cloud side. The cloud sync system checks 
    /// if any data collection is deleted from the cloud side and removes it from
    /// the device. <br/>
    /// But, this method does not update the local database. Instead it simply 
    /// removes that data collection from the dashboard. This is because the 
    /// data related to this data collection might still be needed on the local 
    /// device until any draft submissions are submitted.
    /// </summary>
    /// <param name="dataCollectorID">parameter indicating id of the data collection to be hidden</param>
    /// <exception cref="Exception">this exception is thrown when there is an error in an SQL Operation</exception>
    Task HideDataCollectorByIDAsync(int dataCollectorID);

    /// <summary>
    /// This method is used to check if the Data Collector Submission exists in the local database
    /// </summary>
    /// <param name="formSubmissionReferenceID">the reference id</param>
    /// <param name="revisionNumber">the revision of the submission</param>
    /// <param name="formSubmissionsID">value indicating local id of the form submission</param>
    /// <param name="clientReferenceID"></param>
    /// <param name="isDeletedInCloud">value indicating whether or not the submission is deleted from the cloud database</param>
    /// <returns>bool value indicating whether or not the data collector submission is available in the local database</returns>
    /// <exception cref="Exception">this exception is thrown when there is an error in an SQL Operation</exception>
    Task<bool> HasSubmission(string formSubmissionReferenceID, int revisionNumber, int? formSubmissionsID = null, string clientReferenceID = null, bool isDeletedInCloud = false);

    /// <summary>
    /// This method is used to persist Data Collector Submission object into the local database.
    /// </summary>
    /// <param name="submissions">parameter indicating collection of Data Collector Submission</param>
    /// <param name="repeatedSections">collection of Data Collector Submission Repeated Section</param>
    /// <param name="submissionResponses">collection of Data Collector Submission Field</param>
    /// <param name="submissionResponseMedia">collection of Data Collector Submission Media</param>
    Task<MethodResult> PersistDataCollectorSubmissionAsync(DataCollectorSubmission submissions, IList<DataCollectorSubmissionRepeatedSection> repeatedSections, IList<DataCollectorSubmissionField> submissionResponses, IList<DataCollectorSubmissionMedia> submissionResponseMedia);

    /// <summary>
    /// This overload takes only the submission and returns no MethodResult. Repeated sections,
    /// responses and media are persisted only by the four-argument overload above.
    /// </summary>
    Task PersistDataCollectorSubmissionAsync(DataCollectorSubmission submission);
        
    /// <summary>
    /// This method is used to update a data collector submission field. This field is usually a response for which the user enters the response in "Submission Detail page".
    /// This method updates the overall submission response field's value.<br/>
    /// This method also sets the LastResponseModified timestamp of the submission to the UTC Now timestamp.<br/>
    /// The LastResponseModified timestamp will be used for sending the data colelctor submission to cloud and to mark the overall submission as dirty.     
    /// </summary>
    /// <param name="dataCollectorSubmissionField">Parameter indicating <see cref="DataCollectorSubmissionField"/> object.</param>
    Task PersistDataCollectorSubmissionFieldAsync(DataCollectorSubmissionField dataCollectorSubmissionField);

    /// <summary>
    /// This method is used to forward a data collector submission to another user.
    /// </summary>
    /// <param name="dataCollectorSubmissionLocalReferenceId">The local reference id of the submission.</param>
    /// <param name="assignedToUserId">The id of the user the submission is assigned to.</param>
    /// <param name="updateAssignedToOnly">Whether only the assignee should be updated.</param>
    Task ForwardDataCollectorSubmissionAsync(string dataCollectorSubmissionLocalReferenceId, int assignedToUserId, bool updateAssignedToOnly = false);

    /// <summary>
    /// This method is used to persist data collector submission from sync based on submission from webapi.
    /// </summary>
    /// <param name="submission">Parameter indicating app data collector submission.</param>
    /// <param name="submissionRepeatedSections">Parameter indicating repeated section for form submission.</param>
    /// <param name="submissionResponses">Parameter indicating responses for form submission.</param>
    /// <param name="submissionResponseMedia">Parameter indicating media for form submission responses.</param>
    Task PersistDataCollectorSubmissionFromSyncAsync(DataCollectorSubmission submission, IEnumerable<DataCollectorSubmissionRepeatedSection> submissionRepeatedSections, IEnumerable<DataCollectorSubmissionField> submissionResponses, IEnumerable<DataCollectorSubmissionMedia> submissionResponseMedia);

    /// <summary>
    /// This method is used to delete the responses for repeated sections.<br/>
    /// A submission contains repeated section instances. Each instance can have responses of the same section and same fields.<br/>
    /// The logi to find out which response belongs to which repeated section is made based on the sectionInstanceId of the repeated section.<br/>
    /// This method accepts the list of section instance ids and data collector submission local references and deletes the responses against all those section instances contained in the list.
    /// </summary>
    /// <param name="sectionInstanceIds">List of repeated section instance ids.</param>
    /// <param name="dataCollectorLocalReferenceId">The data collector local refernece id.</param>
    /// <returns></returns>
    Task DeleteResponsesForRepeatedSectionsAsync(Guid[] sectionInstanceIds, string dataCollectorLocalReferenceId);

    /// <summary>
    /// This method is used to add responses for a submission.<br/>
    /// It is useful when the submission does not have the responses for a repeated section added and some responses for non repeated section are stored. 
    /// In such cases, this method can be used to add the responses for repeated section(s).
    /// </summary>
    /// <param name="responses">List of <see cref="DataCollectorSubmissionField"/> instances and their relavant Media items.</param>
    Task AddResponsesToSubmissionAsync(IEnumerable<DataCollectorSubmissionField> responses, IEnumerable<DataCollectorSubmissionMedia> responseMedia);

    /// <summary>
    /// The parent is identified by its static reference id, the same kind of Guid used by
    /// GetDataCollectorSubmissionBySubmissionStaticReferenceIdAsync.
    /// </summary>
    Task UpdateChildSubmissionsAfterParentSubmittedAsync(Guid parentSubmissionStaticReferenceId);

    /// <summary>
    /// This method is used to get the full name of the user assigned to the data collector submission
    /// </summary>
    /// <param name="dataCollectorSubmissionReferenceID">the reference id of the data collector submission</param>
    /// <returns>the full name of the assignee if they are not null otherwise an empty string</returns>
    Task<string> GetDataCollectorSubmissionAssignedToName(string dataCollectorSubmissionReferenceID);
        
    /// <summary>
    /// This method is used to update the data collector submission in the local database.<br/>
    /// After performing the Database Operation this method also sets the LastResponseModified timestamp of the submission to UTC Now.
    /// </summary>
    /// <param name="dataCollectorSubmissionLocalReferenceID">parameter indicating local reference id of Data Collector Submission</param>
    /// <param name="repeatedSections">collection of Data Collector Submission Repeated Section</param>
    /// <param name="responses">collection of Data Collector Submission Field</param>
    /// <param name="responseMedia">collection of Data Collector Submission Media</param>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task UpdateDataCollectorSubmissionAsync(string dataCollectorSubmissionLocalReferenceID, IEnumerable<DataCollectorSubmissionRepeatedSection> repeatedSections, IEnumerable<DataCollectorSubmissionField> responses, IEnumerable<DataCollectorSubmissionMedia> responseMedia);

    /// <summary>
    /// Returns a count rather than the media, keyed by the submission's local reference id string.
    /// </summary>
    Task<int> CountUnsyncedMediaForPartialSubmissionAsync(string dataCollectorSubmissionLocalReferenceID);
    /// <summary>
    /// This method is used to obtain all the unsynced Data Collector Submissions
    /// </summary>
    /// <returns>Collection of Data Collector Submission</returns>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task<IEnumerable<DataCollectorSubmission>> GetUnsyncedDataCollectorSubmissionsAsync();
        
    /// <summary>
    /// This method is used to get a specific unsynced data collector submission based on an id.
    /// </summary>
    /// <param name="dataCollectorSubmissionID">The app data collector submission id.</param>
    /// <returns>Object of type DataCollectorSubmission</returns>
    Task<DataCollectorSubmission> GetUnsyncedDataCollectorSubmissionAsync(int dataCollectorSubmissionID);

    /// <summary>
    /// This method is used to fetch the Submission responses based on the DataCollectorID.<br/>
    /// Depending on what type of responses are desired, this method can fetch data base on DetailResponse or HeaderResponse
    /// </summary>
    /// <param name="dataCollectorSubmissionId">parameter indicating id of Data Collector</param>
    /// <returns>Collection of Extensions.DataCollectorSubmissionField</returns>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task<(IEnumerable<Models.Database.Extensions.DataCollectorSubmissionField>, IEnumerable<Models.Database.Extensions.DataCollectorSubmissionMedia>, IEnumerable<DataCollectorSubmissionRepeatedSection>)> GetSubmissionFieldsAndMediaAsync(int dataCollectorSubmissionId);
        
    /// <summary>
    /// This method is used to fetch the Data Collector Submission Media for which an upload to cloud is pending.
    /// </summary>
    /// <returns>Collection of Extensions.DataCollectorSubmissionMedia</returns>
    /// <exception cref="Exception">this exception is thrown when there is an error in an SQL Operation</exception>
    Task<IEnumerable<Models.Database.Extensions.DataCollectorSubmissionMedia>> GetUnsyncedDataCollectorSubmissionMediaAsync();
        
    /// <summary>
    /// This method is used to mark a Data Collector Submission confirmed as synced which is
    /// downloaded from cloud and inserted in database.
    /// </summary>
    /// <param name="clientDataCollectorSubmissionReferenceID">client reference</param>
    /// <param name="serverDataCollectorSubmissionReferenceID">server reference</param>
    /// <param name="dataCollectorSubmissionId">The <see cref="DataCollectorSubmission.Id"/> value</param>
    /// <returns>The number of rows affected by the operation</returns>
    /// <exception cref="Exception">this exception is thrown when there is an error in an SQL Operation</exception>
    Task<int> ConfirmSyncPendingDataCollectorSubmissionAsync(string clientDataCollectorSubmissionReferenceID, string serverDataCollectorSubmissionReferenceID, int dataCollectorSubmissionId);

    /// <summary>
    /// This method is used to mark a Data Collector Submission's media file confirmed as synced, 
    /// which is downloaded from cloud and inserted in database
    /// </summary>
    /// <param name="uniqueKey">The unique value to idenitfy the submission media - usually local reference ID of media.</param>
    /// <param name="formMediaReferenceId">Form submission media reference Id.</param>
    /// <param name="uploadedTimeStamp">Timestamp at which media was uploaded to cloud.</param>
    /// <param name="url">Url of the asset in the cloud.</param>
    /// <returns>The number of rows affected by the operation</returns>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task<int> ConfirmSyncPendingDataCollectorSubmissionMediaAsync(string uniqueKey, string formMediaReferenceId, DateTime uploadedTimeStamp, string url);

    /// <summary>
    /// This method confirms an update where media already exists on cloud and on device
    /// </summary>
    /// <param name="uniqueKey"></param>
    /// <returns></returns>
    Task<int> ConfirmSyncPendingDataCollectorSubmissionMediaUpdateAsync(string uniqueKey);

    /// <summary>
    /// All three parameters are strings, so the compiler cannot catch a transposed argument. Pass
    /// the submission reference, then the media reference, then the file name.
    /// </summary>
    Task UpdateMediaFileNameAsync(string formSubmissionReferenceID, string mediaReferenceID, string filename);

    /// <summary>
    /// This method is used to hide a Data Collector Submission which is deleted from cloud side during
    /// a sync operation.
    /// </summary>
    /// <param name="dataCollectorSubmissionReferenceID">parameter indicating ReferenceID of Data Collector Submission</param>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task MarkSubmissionDeleted(string dataCollectorSubmissionReferenceID);

    /// <summary>
    /// Marks the submission as deleted - passing in false on the HasBeenSynced property so it will be hidden until it takes effect in the cloud
    /// </summary>
    /// <param name="dataCollectorSubmissionID">The submission ID</param>
    Task MarkSubmissionDeleted(int dataCollectorSubmissionID);

    /// <summary>
    /// This method is used to mark a submission as being pending sync - useful after modifying a field and then a
    /// submission which has been synced needs to be synced again
    /// </summary>
    /// <param name="dataCollectorSubmissionID">The submission ID</param>
    Task MarkSubmissionPendingSync(int dataCollectorSubmissionID);

    /// <summary>
    /// Takes the int submission id, as the MarkSubmissionDeleted and MarkSubmissionPendingSync
    /// overloads above do.
    /// </summary>
    Task MarkSubmissionNotComplete(int dataCollectorSubmissionID);

    /// <summary>
    /// Takes the whole submission entity, so the caller must supply a fully populated instance, not
    /// just the changed values.
    /// </summary>
    Task UpdateSubmissionMetadata(DataCollectorSubmission submission);

    /// <summary>
    /// The submission is identified by its local reference id string, not the int id used by the
    /// Mark methods above.
    /// </summary>
    Task UpdateOrangeCloudToRed(string localReferenceId);

    /// <summary>
    /// The timer values come back as strings, so the caller must parse them before doing any
    /// arithmetic on them.
    /// </summary>
    Task<List<string>> GetTimerFieldValuesForSubmission(string localReferenceId);


    /// <summary>
    /// This method is used to check if a <see name="DocumentDistributor"/> is already present in the database or not
    /// </summary>
    /// <param name="documentDistributorReferenceID">parameter indicating Reference ID of DocumentDistributor</param>
    /// <returns>true when <see name="DocumentDistributor"/> is present in database</returns>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task<bool> HasDocumentDistributor(string documentDistributorReferenceID);

    /// <summary>
    /// Despite the name, this returns full DocumentDistributor entities rather than bare ids.
    /// </summary>
    Task<IEnumerable<DocumentDistributor>> GetExistingDocumentDistributorIDsAsync();

    /// <summary>
    /// This method is used to persist a document distributor, with its folders and documents.
    /// </summary>
    /// <param name="d">parameter indicating <see cref="DocumentDistributor"/> object</param>
    /// <param name="folders">parameter indicating collection of <see cref="DocumentDistributorFolder"/></param>
    /// <param name="documents">parameter indicating collection of <see cref="DocumentDistributorDocument"/></param>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task PersistDocumentDistributor(DocumentDistributor d, IEnumerable<DocumentDistributorFolder> folders, IEnumerable<DocumentDistributorDocument> documents, IEnumerable<DocumentDistributorDocumentKeyword> keywords);

    /// <summary>
    /// This method is used to delete Document Distributor based on the id of the Document Distributor.<br/>
    /// This method also deletes Folder, Files.
    /// </summary>
    /// <param name="documentDistributorID">parameter indicating id of the Document Distributor</param>
    Task DeleteDocumentDistributorByIDAsync(int documentDistributorID);

    /// <summary>
    /// This method is used to revoke access when a document distributor is marked as deleted from cloud.
    /// </summary>
    /// <param name="appID">id of the document distributor app</param>
    Task RemoveDocumentDistributorAppAsync(int appID);

    /// <summary>
    /// Assign access to the document distributor for a list of user IDs
    /// </summary>
    /// <param name="appID">The app If</param>
    /// <param name="userIds">An array of user IDs</param>
    /// <returns></returns>
    Task AssignDocumentDistributorAppAsync(int appID, int[] userIds);

    /// <summary>
    /// Persists a single document without its folder or keywords. PersistDocumentDistributor
    /// handles the full set.
    /// </summary>
    Task PersistDocument(DocumentDistributorDocument document);

    /// <summary>
    /// Assign access to the data collector for a list of user IDs
    /// </summary>
    /// <param name="appID">The app If</param>
    /// <param name="userIds">An array of user IDs</param>
    /// <returns></returns>
    Task AssignDataCollectorAppAsync(int appID, int[] userIds);

    /// <summary>
    /// This method is used to fetch the pending document receipts. It will fetch all the document receipts with ReadSynced 
    /// flag value as 'False'. This value will represent the list of documents which are not yet confirmed in the cloud to have been read
    /// </summary>
    /// <returns>collection of <see cref="DocumentDistributorDocumentRead"/> object</returns>
    Task<IEnumerable<DocumentDistributorDocumentRead>> GetPendingDocumentReadReceiptsAsync();
        
    /// <summary>
    /// This method is used to fetch the pending favourite synced item. It will fetch all the
    /// favourite document items with the ReadSynced flag value as 'False'. This value will
    /// represent the list of favourite documents which are not yet confirmed to have been read
    /// on cloud.
    /// </summary>
    /// <returns>collection of <see cref="Models.Database.DocumentDistributorFavouriteDocument"/> object</returns>
    Task<IEnumerable<DocumentDistributorFavouriteDocument>> GetPendingDocumentFavouritesAsync();

    /// <summary>
    /// This method is used to fetch the pending favourite synced item. It will fetch all the
    /// favourite document items with the HasBeenSynced flag value as 'False'. This value will
    /// represent the list of favourite documents which are not yet confirmed to have been read
    /// on cloud.
    /// </summary>
    /// <returns>collection of <see cref="Models.Database.DocumentDistributorAssignment"/> object</returns>
    Task<IEnumerable<DocumentDistributorAssignment>> GetPendingDocumentDistributorAssignmentsAsync();

    /// <summary>
    /// This method is used to fetch the pending data collector assignments. It will fetch all the
    /// data collector assignment items with the HasBeenSynced flag value as 'False'. This value will
    /// represent the list of data collector assignments which are not yet confirmed to have been read
    /// on cloud.
    /// </summary>
    /// <returns>collection of <see cref="DataCollectorAssignment"/> object</returns>
    Task<IEnumerable<DataCollectorAssignment>> GetPendingDataCollectorAssignmentsAsync();

    /// <summary>
    /// This method is used to mark the pending Documents confirmed as synced.
    /// </summary>
    /// <param name="documentReferenceID">ReferenceID of the document for which to mark document pending to sync property false.</param>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task ConfirmSyncPendingDocumentReadReceiptsAsync(string documentReferenceID);

    /// <summary>
    /// Keyed by document reference id, matching ConfirmSyncPendingDocumentReadReceiptsAsync.
    /// </summary>
    Task ConfirmSyncPendingDocumentFavouritesAsync(string documentReferenceID);

    /// <summary>
    /// Keyed by a unique key string rather than a document reference id, so pass the key carried by
    /// the pending assignment.
    /// </summary>
    Task ConfirmSyncPendingDocumentDistributorAssignmentsAsync(string uniqueKey);

    /// <summary>
    /// Keyed by a unique key string, matching the document distributor assignment confirmation
    /// above.
    /// </summary>
    Task ConfirmSyncPendingDataCollectorAssignmentsAsync(string uniqueKey);

    /// <summary>
    /// All three parameters are strings, so argument order is not checked. Pass the document
    /// reference, then the document distributor reference, then the file name.
    /// </summary>
    Task UpdateDocumentFileNameAsync(string documentReferenceId, string documentDistributorReferenceID, string fileName);

    /// <summary>
    /// Identified only by file name, so the name passed must match the stored tooltip document
    /// exactly.
    /// </summary>
    Task ConfirmToolTipDocumentDownloadAsync(string filename);

    /// <summary>
    /// Persists a batch of read receipts, the same type returned by
    /// GetPendingDocumentReadReceiptsAsync.
    /// </summary>
    Task PersistDocumentReadReceiptsAsync(IEnumerable<DocumentDistributorDocumentRead> readReceipts);

    /// <summary>
    /// The read time is supplied by the caller rather than taken inside the call, so the caller
    /// controls the DateTime kind.
    /// </summary>
    Task SetDocumentReadAsync(string documentReferenceId, DateTime readDateTime);

    /// <summary>
    /// Persists a batch of favourites, the same type returned by GetPendingDocumentFavouritesAsync.
    /// </summary>
    Task PersistFavouritesAsync(IEnumerable<DocumentDistributorFavouriteDocument> favourites);

    /// <summary>
    /// Returns a Task despite the name, so it must be awaited to get the bool.
    /// </summary>
    Task<bool> HasFavouriteDocuments();

    /// <summary>
    /// Sets or clears the favourite state of one document by its reference id. Pass false to clear
    /// it.
    /// </summary>
    Task SetFavouriteStatusAsync(string documentReferenceId, bool isFavourite);

    /// <summary>
    /// This method is used to check that wheter or not with the given ReferenceID of the submission,
    /// "Copy Submission" functionality exists.
    /// </summary>
    /// <param name="dataCollectorReferenceID">parameter indicating ReferenceID of the Submission</param>
    /// <returns>bool value indicating whether or not Copy Submission functionality is available or not.</returns>
    /// <exception cref="Exception">this exception is thrown when there is an error in an SQL Operation</exception>
    Task<bool> DataCollectorIsCopyable(string dataCollectorReferenceID);
        
    /// <summary>
    /// This method is used to copy a data collector submission. This method will make a 
    /// copy of the local App Data Collector Submission referenced from the local reference id.<br/>
    /// This copy will then be stored as a DraftSubmission which can be later submitted by
    /// the user. The flow for spot submission remains the same as the flow for a normal submission. <br/>
    /// 
    /// This copy will also copy the fields and media of a submission and store them locally and
    /// return it with Domain.Forms.DataCollectorSubmissionWithFields
    /// </summary>
    /// <param name="dataCollectorSubmissionLocalReferenceID">parameter indicating local reference id of Data Collector Submission</param>
    /// <returns>instance of Data Collector Submission Field along with fields and media associated with the submission</returns>
    /// <exception cref="Exception">this exception is thrown when there is an error in an SQL Operation</exception>
    Task<Models.Domain.Forms.DataCollectorSubmissionWithFields> CopySubmission(string dataCollectorSubmissionLocalReferenceID);
        
    /// <summary>
    /// This method is used to get the data collector option based on option reference Id of dataCollectorOption.
    /// A list is returned because if the data collector field is cascading, there may be more than 1 option with the same 
    /// option Id for cascading parent/child relationships.
    /// </summary>
    /// <param name="dataCollectorFieldReferenceID">parameter indicating Reference ID of dataCollectorOption</param>
    /// <returns>Object of type List<DataCollectorOption></returns>
    /// <exception cref="Exception">this exception is thrown when there is an error in an SQL Operation</exception>
    Task<List<DataCollectorOption>> GetDataCollectorOptionAsync(string dataCollectorFieldReferenceID);

    /// <summary>
    /// Returns the Extensions variant of GlobalDataFieldOption, not the base type accepted by
    /// PersistGlobalDataFieldAsync.
    /// </summary>
    Task<List<Models.Database.Extensions.GlobalDataFieldOption>> GetGlobalDataFieldOptionAsync(int globalDataFieldId);

    /// <summary>
    /// This overload returns every cascading option of a field by the field's int id, with no
    /// filtering by selection.
    /// </summary>
    Task<List<GlobalDataFieldCascadingOption>> GetGlobalDataFieldCascadingOptionsAsync(int globalDataFieldId);

    /// <summary>
    /// This overload filters by an option reference id together with every currently selected
    /// option, as opposed to the field-wide overload above.
    /// </summary>
    Task<List<GlobalDataFieldCascadingOption>> GetGlobalDataFieldCascadingOptionsAsync(Guid optionReferenceId, IEnumerable<Guid> allSelectedOptions);

    /// <summary>
    /// Returns the cascading columns by the global data field's int id. Pair it with
    /// GetCascadingOptionsForColumnAndSelectedParentsAsync, which needs column ids keyed by sort
    /// order.
    /// </summary>
    Task<List<GlobalDataFieldCascadingColumn>> GetGlobalDataFieldCascadingColumnsAsync(int globalDataFieldId);

    /// <summary>
    /// Check this together with IsGlobalDataFieldCascadingSelectAsync before choosing between the
    /// plain and cascading option queries.
    /// </summary>
    Task<bool> IsGlobalDataFieldMultiSelectAsync(int globalDataFieldId);

    /// <summary>
    /// When this is true, the cascading option and column methods apply to the field instead of
    /// GetGlobalDataFieldOptionAsync.
    /// </summary>
    Task<bool> IsGlobalDataFieldCascadingSelectAsync(int globalDataFieldId);

    /// <summary>
    /// This method returns the cascading options at a certain column depth for an optional selection of parent options.  The SQL query
    /// cannot be human readable for understanding at a glance, it is generated from the query builder and this method identifies the
    /// dynamic parameters.
    ///
    /// Optional column parameter inputs are required when passing in any selected option references to help build the SQL query - be
    /// sure no values are mistakenly included/omitted between optional selected option references.
    /// </summary>
    /// <remarks>
    /// Usage:
    /// Call this method repeatedly passing in the currently selected options references.  Continue to do this until all
    /// cascading columns have been made available and for their filtering to be applied too.
    /// </remarks>
    /// <param name="columnSortOrder">The column to 'peek into' - the depth of options that need to be retrieved and returned</param>
    /// <param name="columnIds">The list of column sort orders and their Ids that are required to peek into the database</param>
    /// <param name="selectedOptionReferenceIds">The selected options.  These can either be 'just' before or at any level up the cascading tree - apart from the very first option in the tree.</param>
    /// <returns>A dictionary of reference ID to their numerical database ID value</returns>
    Task<Dictionary<Guid, int>> GetCascadingOptionsForColumnAndSelectedParentsAsync(int columnSortOrder, Dictionary<int, int> columnIds, IEnumerable<Guid> selectedOptionReferenceIds);

    /// <summary>
    /// Given an options reference ID, this method will return the corresponding database related ID.  If this option ID is one that has been
    /// removed using the 'not in list' functionality then the database Ids are not references and will not be found, and a null value will
    /// be returned.
    /// </summary>
    /// <param name="optionReferenceId">The reference ID for a row in the GlobalDataFieldCascadingOption</param>
    /// <returns>The database Id that corresponds to the GlobalDataFieldCascadingOption row, or null if this is not found (i.e. in a 'not in list' situation)</returns>
    Task<int?> GetCascadingOptionsNotInListIdAsync(Guid optionReferenceId);

    /// <summary>
    /// Given the database Id of a cascading option, this method will return the next child Id and reference Id.  If these values come back
    /// as null, then it means the cascading option has been 'not in list' and is not present in the main database.
    /// </summary>
    /// <param name="parentId">The parent database related ID of the cascading option</param>
    /// <returns>A tuple of the database related Id and reference Id for the child of the parent.  A tuple of null, null if the parent is an
    /// unlinked parent from the 'not in list' functionality.</returns>
    Task<Tuple<int, Guid>> GetCascadingOptionsNotInListChildAsync(int parentId);

    /// <summary>
    /// This method is used to get all the calculation regarding a specific data collector field.
    /// </summary>
    /// <param name="dataCollectorFieldReferenceID"></param>
    /// <returns>Object of type List<DataCollectorFieldCalculationRule></returns>
    Task<List<DataCollectorFieldCalculationRule>> GetCalculationRulesAsync(string dataCollectorFieldReferenceID);

    /// <summary>
    /// Keyed by the field reference id string, as GetCalculationRulesAsync is.
    /// </summary>
    Task<List<DataCollectorFieldDateCalculationRule>> GetDateCalculationRulesAsync(string dataCollectorFieldReferenceID);

    /// <summary>
    /// this method is used to retrieve the data collector by an app id
    /// </summary>
    /// <param name="DataCollectorId">parameter indicating the id of the data collection to be fetched</param>
    /// <returns><see cref="DataCollector"/> object</returns>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task<DataCollector> GetDataCollectorAsync(int DataCollectorId);

    /// <summary>
    /// this method is used to get all the data collection sections
    /// </summary>
    /// <param name="DataCollectorReferenceID">parameter indicating reference id of the data collection to be fetched</param>
    /// <returns>Collection of <see cref="DataCollectorSection"/> object</returns>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task<List<DataCollectorSection>> GetDataCollectorSectionAsync(string DataCollectorReferenceID);

    /// <summary>
    /// This method is used to get a specific data collector submission based on a static 
    /// submission reference id.
    /// </summary>
    /// <param name="formSubmissionStaticReferenceId">parameter indicating the Form Submission Static Reference ID of Form Submission</param>
    /// <returns><see cref="DataCollectorSubmission"/> object</returns>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task<DataCollectorSubmission> GetDataCollectorSubmissionBySubmissionStaticReferenceIdAsync(Guid formSubmissionStaticReferenceId);

    /// <summary>
    /// This method is used to get all the data collector field
    /// </summary>
    /// <param name="dataCollectorReferenceID">parameter indicating reference id of the data collection to be fetched</param>
    /// <param name="isHeaderField">parameter indicating whether or not the field is header field</param>
    /// <returns>Collection of <see cref="DataCollectorField"/> object</returns>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task<List<DataCollectorField>> GetDataCollectorFieldAsync(string dataCollectorReferenceID, bool isHeaderField);

    /// <summary>
    /// This method is used to get all the data collector field validations
    /// </summary>
    /// <param name="dataCollectorReferenceID">Parameter indicating reference id of the data collection to be fetched</param>
    /// <returns>Collection of <see cref="DataCollectorFieldValidationBase"/> object</returns>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task<List<DataCollectorFieldValidationBase>> GetDataCollectorFieldValidationsAsync(string dataCollectorReferenceID);

    /// <summary>
    /// This method is used to get all the data collector field branching rules
    /// </summary>
    /// <param name="dataCollectorReferenceID">parameter indicating reference id of the data collection to be fetched</param>
    /// <returns>Collection of <see cref="IBranchingRule"/> object</returns>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task<List<IBranchingRule>> GetDataCollectorBranchingRulesAsync(string dataCollectorReferenceID);

    /// <summary>
    /// Takes a list of option reference ids and returns a single URL string for the whole set.
    /// </summary>
    Task<string> GetCascadingGlobalDataOptionPdfUrlAsync(List<Guid> referenceIds);

    /// <summary>
    /// Despite the name, this returns full DataCollectorSubmission entities rather than bare ids.
    /// </summary>
    Task<List<DataCollectorSubmission>> GetExistingSubmissionIDsAsync();

    /// <summary>
    /// This method is used to get all data collector submission repeated section
    /// </summary>
    /// <param name="dataCollectorSubmissionLocalReferenceID">parameter indicating local reference the id of the data collector to be fetched</param>
    /// <returns>Collection of <see cref="DataCollectorSubmissionRepeatedSection"/> object</returns>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task<List<DataCollectorSubmissionRepeatedSection>> GetDataCollectorSubmissionRepeatedSectionsAsync(string dataCollectorSubmissionLocalReferenceID);

    /// <summary>
    /// This method is used to get all data collector submission field 
    /// </summary>
    /// <param name="DataCollectorId">Parameter indicating id of the data collection to be fetched</param>
    /// <param name="isHeaderField">Parameter indicating field is either HeaderField or not</param>
    /// <returns>Collection of <see cref="DataCollectorSubmissionField"/> object</returns>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task<List<DataCollectorSubmissionField>> GetDataCollectorSubmissionFieldAsync(int DataCollectorId, bool isHeaderField);

    /// <summary>
    /// This method is used to get a specific data collector submission field based on id.
    /// </summary>
    /// <param name="DataCollectorId">parameter indicating id of the Data Collector</param>
    /// <param name="fieldReferenceId">The GUID for the field reference</param>
    /// <returns><see cref="DataCollectorField"/> object</returns>
    /// <exception cref="Exception">this exception is thrown when there is an error in an SQL Operation</exception>
    Task<List<DataCollectorSubmissionField>> GetDataCollectorSubmissionFieldAsync(int DataCollectorId, string fieldReferenceId);

    /// <summary>
    /// This method will get all the data collector submission fields for a given submission and for all specified fields.
    /// </summary>
    /// <param name="dataCollectorSubmissionReferenceID">The unique submission ID</param>
    /// <param name="fieldReferenceIds">The fields to limit the results to</param>
    /// <returns>Collection of <see cref="DataCollectorSubmissionField"/></returns>
    Task<List<DataCollectorSubmissionField>> GetDataCollectorSubmissionFieldsAsync(string dataCollectorSubmissionReferenceID, List<string> fieldReferenceIds);

    /// <summary>
    /// This method is used to get all the data collector submission fields based on the submission reference id.<br/>
    /// Returns <see cref="DataCollectorSubmissionField"/> but does not include media of the submission fields.
    /// </summary>
    /// <param name="dataCollectorSubmissionReferenceID"></param>
    /// <returns>Collection of <see cref="DataCollectorSubmissionField"/></returns>
    /// <exception cref="Exception">this exception is thrown when there is an error in an SQL Operation</exception>
    Task<List<DataCollectorSubmissionField>> GetDataCollectorSubmissionFieldAsync(string dataCollectorSubmissionReferenceID);

    /// <summary>
    /// This method is used to get all the data collector submission based on the form id.
    /// </summary>
    /// <param name="DataCollectorId">parameter indicating the Data Collector Id</param>
    /// <returns>Collection of DataCollectorSubmission</returns>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task<List<DataCollectorSubmission>> GetDataCollectorSubmissionsForAppAsync(int DataCollectorId);

    /// <summary>
    /// This method is used to get the newly received  submissions code
    /// </summary>
    /// <returns>Collection of DataCollectorSubmission</returns>
    Task<List<DataCollectorSubmission>> GetNewlyReceivedDataCollectorSubmissionAsync();

    /// <summary>
    /// This method is used to get a specific DataCollectorSubmission based on the submission reference id
    /// </summary>
    /// <param name="dataCollectorSubmissionReferenceID">the unique id for the reference</param>
    /// <returns>A complete instance of the submission</returns>
    Task<DataCollectorSubmission> GetDataCollectorSubmissionAsync(string dataCollectorSubmissionReferenceID);
        
    /// <summary>
    /// Gets the Reference Id of a submission by its static reference id. It is possible that a submission may not be in offline 
    /// reviewer and thus may not be present in the local datastore. In those cases, this method will return null.
    /// </summary>
    /// <param name="staticReferenceId"></param>
    /// <returns> The unique key or refernce Id for the submission. This value can be null because the child submission may not be
    /// present in the offline reviewer.</returns>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task<string> GetDataCollectorSubmissionReferenceIdByStaticReferenceAsync(Guid? staticReferenceId);
        
    /// <summary>
    /// This method is used to get the number of number of children where the submission is complete.
    /// </summary>
    /// <param name="staticReferenceId">The static reference ID for</param>
    /// <returns>The number of incomplete child submissions captured.</returns>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task<int> CountIncompleteChildSubmissionsByStaticReferenceIdAsync(Guid? staticReferenceId);
        
    /// <summary>
    /// This method is used to get all the data collector submission media
    /// </summary>
    /// <param name="dataCollectorSubmissionReferenceID">Parameter indicating Reference ID of the Data Collector Submission whose media to be fetched</param>
    /// <returns>Collection of <see cref="DataCollectorSubmissionMedia"/></returns>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task<List<DataCollectorSubmissionMedia>> GetDataCollectorSubmissionMediaAsync(string dataCollectorSubmissionReferenceID);
        
    /// <summary>
    /// This method is used to get media according to the unique key assigned to the media.
    /// </summary>
    /// <param name="dataCollectorSubmissionMediaUniqueKey">parameter indicating UniqueKey of the DataCollectorSubmissionMedia whose property is to be set</param>
    /// <returns>Object of type DataCollectorSubmissionMedia</returns>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task<DataCollectorSubmissionMedia> GetDataCollectorSubmissionMediaByUniqueKeyAsync(string dataCollectorSubmissionMediaUniqueKey);
        
    /// <summary>
    /// This method is used to get all the with a specific local reference id
    /// </summary>
    /// <param name="dataCollectorSubmissionLocalReferenceID">Parameter indicating local reference id of Data Collector Submission</param>
    /// <returns>Collection of <see cref="DataCollectorSubmissionMedia"/></returns>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task<List<DataCollectorSubmissionMedia>> GetDataCollectorSubmissionMediaByLocalReferenceIdAsync(string dataCollectorSubmissionLocalReferenceID);

    /// <summary>
    /// This method is used to get media according to the filename
    /// </summary>
    /// <param name="filename">Parameter indicating filename of the DataCollectorSubmissionMedia whose property is to be set</param>
    /// <returns>Object of type DataCollectorSubmissionMedia</returns>
    /// <exception cref="Exception">this exception is thrown when there is an error in an SQL Operation</exception>
    Task<DataCollectorSubmissionMedia> GetDataCollectorSubmissionMediaByFilenameAsync(string filename);

    /// <summary>
    /// This method is used to hide a data collector submission based on the submission id 
    /// </summary>
    /// <param name="dataCollectorSubmissionID">parameter indicating id of the Data Collector Submission</param>
    /// <param name="syncedOnly">parameter indicating submission was synced</param>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task HideSubmissionByIDAsync(int dataCollectorSubmissionID, bool syncedOnly);

    /// <summary>
    /// This method is used to remove a submission
    /// </summary>
    /// <param name="dataCollectorSubmissionID">Local data store's id of the submission</param>
    /// <returns></returns>
    Task RemoveSubmissionAsync(int dataCollectorSubmissionID);
        
    /// <summary>
    /// This method is used to get all the removed submission.
    /// </summary>
    /// <returns>Collection of<see cref="RemovedDataCollectorSubmission"/></returns>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task<List<RemovedDataCollectorSubmission>> GetRemovedSubmissionsAsync();
        
    /// <summary>
    /// This method is used to delete a removed submission based on the submission id.
    /// </summary>
    /// <param name="dataCollectorSubmissionID">id of the Data Collector Submission</param>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task DeleteRemovedSubmissionIDAsync(int dataCollectorSubmissionID);

    /// <summary>
    /// This method is used to delete non submitted data collector submissions which are created 'num' days ago.
    /// </summary>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task DeleteOldSubmissionAsync();

    /// <summary>
    /// Returns a Task even though the name has no Async suffix, so it must be awaited before
    /// relying on the deletion.
    /// </summary>
    Task DeleteNonSubmittedSubmissionsByStaticReferenceId(Guid staticReference);
        
    /// <summary>
    /// This method is used to get the properties of a document based on its reference id
    /// </summary>
    /// <param name="documentReferenceID">parameter indicating the reference id of the document</param>
    /// <returns>The document</returns>
    Task<Models.Database.Extensions.DocumentDistributorDocument> GetDocumentPropertiesAsync(string documentReferenceID);

    /// <summary>
    /// Returns folders and documents together as one tuple for the app's int id, so both lists come
    /// from a single call.
    /// </summary>
    Task<(List<DocumentDistributorFolder>, List<Models.Database.Extensions.DocumentDistributorDocument>)> GetFolderAndDocumentsForAppAsync(int appId);
    /// <summary>
    /// The folder is identified by its reference id string, not by the app id used above.
    /// </summary>
    Task<List<Models.Database.Extensions.DocumentDistributorDocument>> GetDocumentsInFolder(string folderReferenceId);
    /// <summary>
    /// The folder is matched by name, not reference id. The result is keyed by int with string
    /// values.
    /// </summary>
    Task<IDictionary<int, string>> GetFileFromSiteDataCollectorsForFolderAsync(string folderName);

    Task<List<Models.Database.Extensions.DocumentDistributorDocument>> GetFavouriteDocumentsAsync();

    Task<List<Models.Database.Extensions.DocumentDistributorDocument>> GetUnreadDocumentsAsync();

    /// <summary>
    /// The search text is a plain string, and how it is matched is left to the implementation.
    /// </summary>
    Task<List<Models.Database.Extensions.DocumentDistributorDocument>> SearchDocumentsAsync(string searchText);

    /// <summary>
    /// Returns the Extensions variant of DocumentDistributorDocument.
    /// GetPendingDocumentDistributorDocumentsAsync returns the base type.
    /// </summary>
    Task<List<Models.Database.Extensions.DocumentDistributorDocument>> GetUnsyncedDocumentsAsync();
    /// <summary>
    /// The data collector id is nullable, so callers may pass null as well as a specific id.
    /// </summary>
    Task<List<Models.Database.Extensions.ToolTipDocument>> GetUnsyncedTooltipDocumentsAsync(int? dataCollectorId);
    /// <summary>
    /// Returns the base DataCollectorSubmissionMedia type, whereas
    /// GetUnsyncedDataCollectorSubmissionMediaAsync returns the Extensions variant.
    /// </summary>
    Task<List<DataCollectorSubmissionMedia>> GetUnsyncedMediaAsync();
    /// <summary>
    /// The submission id is nullable, so callers may pass null as well as a specific submission.
    /// </summary>
    Task<List<Models.Database.Extensions.DataCollectorSubmissionMedia>> GetUnsyncedMediaUpdatesAsync(int? dataCollectorSubmissionId);

    /// <summary>
    /// This method is used to check if a filename exists within the database for a document or a media.<br/>
    /// This method is useful when you need to prevent that the filename does not have conflicts 
    /// with other filenames.
    /// </summary>
    /// <param name="filename">parameter indicating file name of the document or media</param>
    /// <returns>bool value indicating whether or not the file name exists in the database</returns>
    Task<bool> HasDocumentFilenameAsync(string filename);
        
    /// <summary>
    /// This method is used to check if a filename exists within the database for media.<br/>
    /// This method is useful when you need to prevent that the filename does not have conflicts 
    /// with other filenames.
    /// </summary>
    /// <param name="filename">parameter indicating file name of the document or media</param>
    /// <param name="parentFolder"></param>
    /// <returns>bool value indicating whether or not the file name exists in the database</returns>
    Task<bool> HasMediaFilenameAsync(string filename, string parentFolder);

    /// <summary>
    /// Returns a Task despite the name, so it must be awaited to get the bool.
    /// </summary>
    Task<bool> HasDraftSubmission();
    /// <summary>
    /// Narrows the draft check to the submissions that share one static reference id.
    /// </summary>
    Task<bool> HasDraftSubmissionByStaticReferenceIdAsync(Guid staticReferenceId);

    /// <summary>
    /// This method is used to remove Draft Data Collector Submission from database with all dependencies.
    /// </summary>
    /// <param name="dataCollectorSubmissionLocalReferenceID">optional param to remove a specific draft</param>
    Task DeleteDraftSubmissionAsync(string dataCollectorSubmissionLocalReferenceID = null);
        
    /// <summary>
    /// Returns all drafts and takes no filter. Narrowing by local reference id is done through the
    /// repeated section and field lookups below.
    /// </summary>
    Task<List<DataCollectorSubmission>> GetDraftDataCollectorSubmissionAsync();
        
    /// <summary>
    /// This method is used to obtain the repeated sections of a draft submission
    /// </summary>
    /// <param name="dataCollectorSubmissionLocalReferenceID">parameter indicating local reference id of Draft Data Collector Submission</param>
    /// <returns>Collection of DataCollectorSubmissionRepeatedSection</returns>
    Task<List<DataCollectorSubmissionRepeatedSection>> GetDraftDataCollectorSubmissionRepeatedSectionsAsync(string dataCollectorSubmissionLocalReferenceID);

    /// <summary>
    /// This method is used to obtain the draft submission fields without the corresponding media
    /// </summary>
    /// <param name="dataCollectorSubmissionLocalReferenceID">parameter indicating local reference id of Draft Data Collector Submission</param>
    /// <returns>Collection of DataCollectorSubmissionField</returns>
    /// <exception cref="Exception">this exception is thrown when there is an error in an SQL Operation</exception>
    Task<List<DataCollectorSubmissionField>> GetDraftDataCollectorSubmissionFieldAsync(string dataCollectorSubmissionLocalReferenceID);
    /// <summary>
    /// Unlike the draft lookups above, this takes a field reference id, not a submission local
    /// reference id.
    /// </summary>
    Task<List<DataCollectorSubmissionMedia>> GetDraftDataCollectorSubmissionMediaAsync(string dataCollectorSubmissionFieldReferenceID);

    /// <summary>
    /// All the media passed here belong to the single field named by fieldReferenceId.
    /// </summary>
    Task PersistDraftDataCollectorSubmissionMediaAsync(string fieldReferenceId, IEnumerable<DraftDataCollectorSubmissionMedia> submissionMedia);

    /// <summary>
    /// This method is used to persist a data collector submission field.<br/>
    /// This method is required when the user fills a form. 
    /// </summary>
    /// <param name="submissionField">parameter indicating DraftDataCollectorSubmissionField object</param>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task PersistDraftDataCollectorSubmissionFieldAsync(DraftDataCollectorSubmissionField submissionField);
        
    /// <summary>
    /// This method is used to persist the draft data collector submission repeated sections.
    /// </summary>
    /// <param name="repeatedSections">The repeated sections to be persisted.</param>
    Task PersistDraftDataCollectorSubmissionRepeatedSectionsAsync(List<DraftDataCollectorSubmissionRepeatedSection> repeatedSections);

    /// <summary>
    /// This method is used to persist the Draft Data Collector Submission object into database
    /// </summary>
    /// <param name="submission">parameter indicating the single instance of the object for DraftDataCollectorSubmission</param>
    /// <exception cref="Exception">This exception is thrown when there is an error in an SQL Operation</exception>
    Task PersistDraftDataCollectorSubmissionAsync(DraftDataCollectorSubmission submission);

    /// <summary>
    /// This method is used to persist the Data Submission file into database which needs to be sent to the Cloud to get the FileFromSite
    /// </summary>
    /// <param name="appID">parameter indicating the id of the data colelctor the draft is for</param>
    /// <param name="selectedAppName">paramter indicating the selected file from site name</param>
    Task PersistDraftSubmissionFileToSiteAsync(int? appID, string selectedAppName);

    /// <summary>
    /// This method is used to set the last clear unread date time.
    /// </summary>
    Task SetClearUnreadDateTime();
        
    /// <summary>
    /// This method is used to delete user based on the id of the user.
    /// </summary>
    /// <param name="userId">The ID of the user to be deleted.</param>
    Task DeleteAppUser(int userId);

    /// <summary>
    /// This method is used to persist user permissions into the database
    /// </summary>
    /// <param name="formReference">parameter indicating the reference ID of the file form</param>
    /// <param name="userIds">parameter indicating user IDs</param>
    Task PersistAppUserPermission(Guid formReference, IEnumerable<int> userIds);

    /// <summary>
    /// This method is used to set last app user sync completion date time.
    /// </summary>
    /// <param name="completionDateTime">Parameter indicating last Appuser sync completion date and time.</param>
    Task SetLastUserSyncCompletion(DateTime completionDateTime);

    /// <summary>
    /// This method is used to set the data collector submission status.
    /// </summary>
    /// <param name="status">parameter indicating status of the data collector submission`</param>
    /// <param name="dataCollectorSubmissionReferenceID">parameter inidcating reference id of data collector submission</param>
    Task SetDataCollectorSubmissionStatusAsync(SynchronisationStatus status, string dataCollectorSubmissionReferenceID);

    /// <summary>
    /// This method is used to set current workflow date of data collector.
    /// </summary>
    /// <param name="workflowDate">Parameter indicating workflow date of data collector.</param>
    Task SetCurrentWorkflowDateAsync(DateTime workflowDate);

    /// <summary>
    /// This method is used to set the selection status of the data collector submission.
    /// </summary>
    /// <param name="dataCollectorSubmissionID">parameter indicating id of the data collector submission</param>
    /// <param name="value">parameter indicating value of selection status</param>
    Task SetDataCollectorHasSubmittedEntryToday(int dataCollectorSubmissionID, bool value);

    /// <summary>
    /// This method is used to get selection by data collector id.
    /// </summary>
    /// <param name="dataCollectorID">parameter indicating of id of the data collector</param>
    /// <returns>bool value indicating whether or not a selection exist for the given data collector</returns>
    Task<bool> HasDataCollectorSubmittedEntryToday(int dataCollectorID);

    /// <summary>
    /// This method is used to fetch the Reference Id based on an app id.
    /// </summary>
    /// <param name="appId">the app id</param>
    /// <returns>the reference id for the app</returns>
    Task<string> GetDocumentDistributorReferenceIdAsync(int appId);

    /// <summary>
    /// This method is used to fetch the Document Distributor Document for which an upload to cloud is pending.
    /// </summary>
    /// <returns>Collection of DocumentDistributorDocument.</returns>
    Task<IEnumerable<DocumentDistributorDocument>> GetPendingDocumentDistributorDocumentsAsync();

    /// <summary>
    /// This method is used to fetch the Document Distributor Document for which an upload to cloud is pending.
    /// </summary>
    /// <param name="documentDistributorReferenceId">DocumentDistributorReferenceId</param>
    /// <returns>The id of the document distributor row</returns>
    Task<int> GetDocumentDistributorIdAsync(string documentDistributorReferenceId);

    /// <summary>
    /// This method is used to save the current workflow date
    /// </summary>
    /// <param name="workflowDate">The current workflow date time</param>
    Task SetOnSleepDateTimeAsync(DateTime workflowDate);

    /// <summary>
    /// This method is used to initialize local database
    /// </summary>
    Task CreateOrUpdateAllTables();

    /// <summary>
    /// Wraps the sql operation method in a transaction
    /// </summary>
    /// <param name="executeAction">The transaction code</param>
    /// <returns></returns>
    Task ExecuteTransaction(Action<SQLite.SQLiteConnection> executeAction);

    /// <summary>
    /// Tracks down any unreferenced records which can arise after deleting various types of records or state artifacts associated with duplicate sync requests 
    /// and deletes them to maintain data integrity.
    /// </summary>
    /// <returns>A task for the delete operation</returns>
    Task DeleteUnreferencedRecords();

    /// <summary>This method is used to read the local Configuration</summary>
    /// <returns>A Configuration object.</returns>
    Task<Configuration> ReadConfigurationAsync();

    /// <summary>
    /// The build is passed as a string, so it must match the stored build text exactly.
    /// </summary>
    Task<AppVersion> ReadAppVersionByBuildAsync(string build);

    /// <summary>
    /// Generic update method that will update the entity specified in the entityName parameter
    /// </summary>
    /// <typeparam name="T">The type to perform the database update for</typeparam>
    /// <param name="entity">The instance of the entity containing the values to update into the database</param>
    /// <returns>A Task containing the operation</returns>
    Task UpdateAsync<T>(T entity) where T: class;

    /// <summary>
    /// T is constrained only to a reference type, so nothing at compile time checks that T maps to
    /// a table created by CreateOrUpdateAllTables.
    /// </summary>
    Task InsertAsync<T>(T entity) where T: class;

    /// <summary>
    /// Counterpart of InsertAsync for rows that may already exist. With SQLite's INSERT OR REPLACE,
    /// a row with the same primary key is replaced rather than causing a failure.
    /// </summary>
    Task InsertOrReplaceAsync<T>(T entity) where T: class;

    /// <summary>
    /// Takes no arguments, so which submission records count as duplicates is decided by the
    /// implementation.
    /// </summary>
    Task DeleteDuplicateSubmissionRecordsAsync();

    /// <summary>
    /// Takes no cutoff argument, so what makes a permission old is decided by the implementation.
    /// </summary>
    Task DeleteOldAppUserPermissionsAsync();

    /// <summary>
    /// Stores the bool passed as v. Returns a Task despite the name, so it must be awaited.
    /// </summary>
    Task SetSendSupportLog(bool v);
}
