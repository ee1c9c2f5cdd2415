using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Domain;
using MitaNex.Mobile.Resources.Translations;

namespace MitaNex.Mobile.Mapping
{
    public static class Mapper
    {
        #region Domain
        #region Database to Domain
        /// <summary>
        /// Extension that rebuilds a domain media item from its stored row. Nullable values
        /// collapse to their type's default, so an unset CreatedTimeStamp becomes a default value
        /// rather than null. Only file name, timestamp, coordinates, key, sort order and comments
        /// come back; suffix, URL and sync statuses stay on the row.
        /// </summary>
        public static DataCollectorMedia ToDomain(this Models.Database.DataCollectorSubmissionMedia media)
        {
            // Null in, null out. The same guard opens most methods here, so mapping a missing row
            // never throws at this point.
            if (media == null)
            {
                return null;
            }

            return new DataCollectorMedia
                {
                    Filename = media.FileName,
                    CreatedTimeStamp = media.CreatedTimeStamp.GetValueOrDefault(),
                    Latitude = media.Latitude.GetValueOrDefault(), // Don't mind if these are 0 since tehy are not required fields.
                    Longitude = media.Longitude.GetValueOrDefault(),
                    UniqueKey = media.UniqueKey,
                    SortOrder = media.SortOrder,
                    Comments = media.Comments
                };
        }

        /// <summary>
        /// Builds the signed-in user from the stored configuration row. The login name becomes
        /// UserName and the stored logo path becomes LogoUrl. Token, password hash and the three
        /// permission flags are copied unchanged. Settings such as photo compression or logout time
        /// stay on the configuration and are not carried into User.
        /// </summary>
        public static User ToDomain(Configuration configuration)
        {
            if (configuration == null)
            {
                return null;
            }

            return new User
            {
                UserID = configuration.UserID,
                UserName = configuration.UserLoginName,
                LogoUrl = configuration.ClientLogoUrl,
                UserToken = configuration.UserToken,
                PasswordHash = configuration.PasswordHash,
                CanAssignAppsFromMobile = configuration.CanAssignAppsFromMobile,
                CanEditDeleteData = configuration.CanEditDeleteData,
                BypassStartOfDay = configuration.BypassStartOfDay
            };
        }

        /// <summary>
        /// Maps a joined document row into a list item. Name fills both Title and
        /// DisplayNameInList, unlike folders, whose display name can carry a count. ShowUnderFolder
        /// comes from the caller's flag rather than the row, so the same row maps differently
        /// depending on that argument.
        /// </summary>
        public static Models.Domain.DocumentDistributorDocument ToDomain(Models.Database.Extensions.DocumentDistributorDocument document, Boolean showUnderFolder)
        {
            if (document == null)
            {
                return null;
            }

            return new Models.Domain.DocumentDistributorDocument
                {
                    Title = document.Name,
                    Reference = document.DocumentReferenceID,
                    AppName = document.AppName,
                    ReadDateTime = document.ClientReadTimeStamp,
                    ValidTo = document.ValidTo,
                    IsFavourite = document.IsFavourite,
                    AppReference = document.DocumentDistributorReferenceId,
                    AppID = document.AppID,
                    ShowUnderFolder = showUnderFolder,
                    DisplayNameInList = document.Name,
                    FileFromSiteDataCollectorId = document.FileFromSiteDataCollectorId,
                    FileFromSiteFormSubmissionId = document.FileFromSiteFormSubmissionId,
                    FileFromSiteOneToManySubmissionGroupId = document.FileFromSiteOneToManySubmissionGroupId,
                    FileFromSiteIsGrouped = document.FileFromSiteIsGrouped,
                    FileFromSiteSubmissionIsDownloaded = document.FileFromSiteSubmissionIsDownloaded,
                };
        }

        public static Models.Domain.DocumentDistributorFolder ToDomain(Models.Database.DocumentDistributorFolder folder, int docCount)
        {
            if (folder == null)
            {
                return null;
            }

            // A folder whose parent reference is null or empty counts as a root folder. The folder
            // ToDatabase overload stores null there when the API gives no parent.
            bool isParentFolder = String.IsNullOrEmpty(folder.ParentFolderReferenceID);

            // Only non-root folders with at least one document show a count. A child folder named
            // Plans with docCount 4 displays as "Plans (4)". The same folder with docCount 0, or
            // any root folder, shows just "Plans".
            return new Models.Domain.DocumentDistributorFolder
                {
                    Title = folder.Name,
                    Reference = folder.DocumentDistributorFolderReferenceId,
                    IsRootFolder = isParentFolder,
                    DisplayNameInList = folder.Name + (!isParentFolder && docCount > 0 ? " (" + docCount.ToString() + ")" : "")
                };
        }

        /// <summary>
        /// Extension mapping a stored alert for display. HasBeenRead is derived rather than stored:
        /// it is true only when ReadTimeStamp has a value. Storing a read receipt therefore also
        /// flips this flag. The database Subject is exposed as AlertTitle.
        /// </summary>
        public static Models.Domain.Alert ToDomain(this Models.Database.Alert alert)
        {
            if (alert == null)
            {
                return null;
            }

            return new Models.Domain.Alert
                {
                    AlertDateTime = alert.CreatedTimestamp,
                    AlertText = alert.AlertText,
                    AlertTitle = alert.Subject,
                    ID = alert.AlertID,
                    HasBeenRead = alert.ReadTimeStamp.HasValue,
                    ToolTipDocumentFileName = alert.ToolTipDocumentFileName,
                    VideoUrl = alert.VideoUrl
                };
        }
        #endregion

        #region Domain to Database
        #endregion

        #region Database to Database
        /// <summary>
        /// Creates a new local media row for a file captured on the device. The two reference IDs
        /// passed in tie it to its submission and to the submission field. The row starts unsynced,
        /// with Url set to the placeholder "#" and SyncStatus LocalOnly. Media downloaded from the
        /// server are built as Completed by the FormMediaModel overload instead.
        /// </summary>
        public static DataCollectorSubmissionMedia ToDatabase(this DataCollectorMedia media, string dataCollectorSubmissionLocalReferenceID, string submissionFieldReferenceID)
        {
            if (media == null)
            {
                return null;
            }

            // MetadataUpdateSyncStatus is tracked separately from the file's own SyncStatus. It is
            // LocalOnly when the domain object has RequiresMetadataSync set, otherwise Completed.
            return new DataCollectorSubmissionMedia
                {
                    FileName = media.Filename,
                    CreatedTimeStamp = media.CreatedTimeStamp,
                    Latitude = media.Latitude,
                    Longitude = media.Longitude,
                    UniqueKey = media.UniqueKey,
                    FormMediaReferenceId = media.MediaReferenceID,
                    Suffix = media.Suffix,
                    DataCollectorSubmissionFieldReferenceID = submissionFieldReferenceID,
                    DataCollectorSubmissionLocalReferenceID = dataCollectorSubmissionLocalReferenceID,
                    Url = "#",
                    SyncStatus = (int)DataCollectorSubmissionMediaSynchronisationStatus.LocalOnly,
                    SortOrder = media.SortOrder,
                    Comments = media.Comments,
                    MetadataUpdateSyncStatus = media.RequiresMetadataSync ? (int)DataCollectorSubmissionMediaSynchronisationStatus.LocalOnly : (int)DataCollectorSubmissionMediaSynchronisationStatus.Completed
                };
        }
        #endregion
        #endregion

        #region API
        #region API to Database

        // Configuration
        public static Configuration ToDatabase(Models.API.ResponseModel.AuthenticationResponse authenticationResponse, string username, string passwordHash, string logoPath, Guid loginId)
        {
            // Builds the configuration row saved after authentication. Most values come from the
            // response. The caller supplies the entered username, the password hash, the local
            // logo path and a login ID. ClientReferenceID is the numeric user ID rendered as text,
            // so user 42 gives "42".
            if (authenticationResponse == null)
            {
                return null;
            }

            return new Configuration
                {
                    UserID = authenticationResponse.UserId,
                    UserLoginName = username,
                    ClientLogoUrl = logoPath,
                    ClientReferenceID = authenticationResponse.UserId.ToString(),
                    DocumentReadMessage = authenticationResponse.DocumentReadMessage,
                    PhotoCompression = authenticationResponse.PhotoCompression,
                    UserToken = authenticationResponse.UserToken,
                    PasswordHash = passwordHash,
                    CanAssignAppsFromMobile = authenticationResponse.CanAssignAppsFromMobile,
                    CanEditDeleteData = authenticationResponse.CanEditDeleteData,
                    DeviceLogoutTimeMinutes = authenticationResponse.DeviceLogoutTimeMinutes,
                    LastLoginID = loginId,
                    MinimumPasswordLength = authenticationResponse.MinimumPasswordLength,
                    VideoMaxLengthInSeconds = authenticationResponse.VideoMaxLengthInSeconds,
                    BypassStartOfDay = authenticationResponse.BypassStartOfDay,
                    SendSupportLog = authenticationResponse.SendSupportLog,
                };
        }

        // Alert
        public static Models.Database.Alert ToDatabase(Models.API.ResponseModel.AlertModel alert)
        {
            if (alert == null)
            {
                return null;
            }

            return new Models.Database.Alert
                {
                    AlertID = alert.AlertId,
                    AlertText = alert.Text,
                    Subject = alert.Subject,
                    CreatedTimestamp = alert.CreatedTimeStamp,
                    ReceivedTimeStamp = DateTimeHelper.NowCorrected(),
                    ReceivedTimeZone = DateTimeHelper.GetCurrentTimeZone(),
                    ReceivedSyncStatus = (int)AlertSyncStatus.LocalOnly,
                    ToolTipDocumentFileName = alert.ToolTipDocumentFileName,
                    VideoUrl = alert.VideoUrl
                };
        }
        
        /// <summary>
        /// Maps a received receipt from the server into a partial alert row with ReceivedSyncStatus
        /// Synced. It holds only the alert ID, received time and zone. Text, subject and read data
        /// stay at their defaults.
        /// </summary>
        public static Models.Database.Alert ToDatabase(Models.API.ResponseModel.AlertReceivedReceiptModel alert)
        {
            if (alert == null)
            {
                return null;
            }

            return new Models.Database.Alert
            {
                AlertID = alert.AlertId,
                ReceivedTimeStamp = alert.ReceivedTimeStamp,
                ReceivedTimeZone = alert.ReceivedTimeZone,
                ReceivedSyncStatus = (int)AlertSyncStatus.Synced
            };
        }

        public static Models.Database.Alert ToDatabase(Models.API.ResponseModel.AlertReadReceiptModel alert)
        {
            if (alert == null)
            {
                return null;
            }

            return new Models.Database.Alert
                       {
                           AlertID = alert.AlertId,
                           ReadTimeStamp = alert.ReadTimeStamp,
                           ReadTimeZone = alert.ReadTimeZone,
                           ReadSyncStatus = (int)AlertSyncStatus.Synced
                       };
        }

        // App Sort Order
        //AppSortOrderModel
        public static Models.Database.AppSortOrder ToDatabase(Models.API.ResponseModel.AppSortOrderModel sortOrder)
        {
            if (sortOrder == null)
            {
                return null;
            }

            // UniqueKey joins the app ID and app type ID, so app 12 of type 3 gives "12_3". The
            // same app ID under two types therefore yields two distinct keys. When the server
            // sends no LastModified, the device's corrected current time in UTC is used. Otherwise
            // the offset value's UtcDateTime is stored, so the result is never null.
            return new Models.Database.AppSortOrder
            {
                UniqueKey = sortOrder.AppId.ToString() + "_" + sortOrder.AppTypeId.ToString(),
                AppID = sortOrder.AppId,
                AppOrderIndex = sortOrder.SortOrder,
                AppTypeID = sortOrder.AppTypeId,
                LastModified = sortOrder.LastModified?.UtcDateTime ?? DateTimeHelper.NowCorrected().ToUniversalTime()
            };

        }

        // For App User Caching a.k.a. Site Groups, Form Users, and User Permissions
        // AppUserModel 
        public static Models.Database.AppUser ToDatabase(Models.API.ResponseModel.AppUserModel appUserModel)
        {
            if (appUserModel == null)
            {
                return null;
            }

            // Stores the cached user without IsDeleted. IsDeleted is the one field that only the
            // domain overload below carries, so this mapping does not persist a deletion flag.
            return new Models.Database.AppUser
            {
                UserId = appUserModel.UserId,
                UserName = appUserModel.Username,
                Firstname = appUserModel.FirstName,
                Surname = appUserModel.Surname,
                LastModifiedInUTC = appUserModel.LastModifiedInUTC,
            };
        }

        /// <summary>
        /// Domain counterpart of the AppUserModel mapping. It copies the same names, ID and
        /// modification time, and also keeps IsDeleted.
        /// </summary>
        public static Models.Domain.AppUser ToDomain(Models.API.ResponseModel.AppUserModel appUserModel)
        {
            if (appUserModel == null)
            {
                return null;
            }

            return new Models.Domain.AppUser
            {
                UserId = appUserModel.UserId,
                UserName = appUserModel.Username,
                Firstname = appUserModel.FirstName,
                Surname = appUserModel.Surname,
                IsDeleted = appUserModel.IsDeleted,
                LastModifiedInUTC = appUserModel.LastModifiedInUTC
            };
        }

        // AppUserPermissionModel 
        public static Models.Domain.AppUserPermission ToDomain(Models.API.ResponseModel.AppUserPermissionModel appUserPermissionModel)
        {
            if (appUserPermissionModel == null)
            {
                return null;
            }

            // The domain model holds the app as a Guid. new Guid throws FormatException if AppId
            // is not in a GUID format, and ArgumentNullException if it is null. The database
            // overload below stores the same AppId string without parsing it.
            return new Models.Domain.AppUserPermission
            {
                UserId = appUserPermissionModel.UserId,
                FormReferenceId = new Guid(appUserPermissionModel.AppId)
            };
        }

        public static Models.Database.AppUserPermission ToDatabase(Models.API.ResponseModel.AppUserPermissionModel appUserPermissionModel)
        {
            if (appUserPermissionModel == null)
            {
                return null;
            }

            return new Models.Database.AppUserPermission
            {
                UserId = appUserPermissionModel.UserId,
                FormReferenceId = appUserPermissionModel.AppId,
            };
        }

        #region DataCollector / Forms
        /// <summary>
        /// Convert From API Response Option Model to Database Model
        /// For a data collector
        /// </summary>
        public static DataCollectorOption ToDatabase(Models.API.ResponseModel.OptionModel option, Guid formReferenceID)
        {
            if (option == null)
            {
                return null;
            }

            // Option and field references are stored as strings. UniqueKey prefixes the option
            // reference with the form reference, so form F and option O give "F_O". The same
            // option reference under two forms therefore keeps two keys.
            return new DataCollectorOption
            {
                DataCollectorOptionReferenceID = option.OptionReferenceId.ToString(),
                DataCollectorFieldReferenceID = option.FieldReferenceId.ToString(),
                Value = option.Value,
                SortOrder = option.SortOrder,
                UniqueKey = formReferenceID.ToString() + "_" + option.OptionReferenceId.ToString()
            };
        }

        public static DataCollectorFieldDateValidation ToDatabase(Models.API.ResponseModel.FieldDateValidationModel validation, Models.API.ResponseModel.FieldModel field, Guid formReferenceID)
        {
            // Returns null not only for a null model but also when neither offset is set, so a
            // field without date limits gets no validation row at all. field must be non-null,
            // because its reference ID is read for both the key and the field link.
            if (validation == null || (!validation.AfterOffsetInDays.HasValue && !validation.BeforeOffsetInDays.HasValue))
            {
                return null;
            }

            // Like every validation row below, the key is form reference and field reference
            // joined by an underscore. This allows one row of each validation kind per field per
            // form.
            return new DataCollectorFieldDateValidation
            {
                UniqueKey = formReferenceID.ToString() + "_" + field.FieldReferenceId.ToString(),
                DataCollectorFieldReferenceID = field.FieldReferenceId.ToString(),
                AfterOffsetInDays = validation.AfterOffsetInDays,
                BeforeOffsetInDays = validation.BeforeOffsetInDays
            };
        }

        public static DataCollectorFieldNumberValidation ToDatabase(Models.API.ResponseModel.FieldNumberValidationModel validation, Models.API.ResponseModel.FieldModel field, Guid formReferenceID)
        {
            // A number rule is kept when any of minimum, maximum or decimal places is set. For
            // example, only SetDecimalPlaces = 2 still produces a row, with null MinValue and
            // MaxValue.
            if (validation == null || (!validation.MinValue.HasValue && !validation.MaxValue.HasValue && !validation.SetDecimalPlaces.HasValue))
            {
                return null;
            }

            return new DataCollectorFieldNumberValidation
            {
                UniqueKey = formReferenceID.ToString() + "_" + field.FieldReferenceId.ToString(),
                DataCollectorFieldReferenceID = field.FieldReferenceId.ToString(),
                MinValue = validation.MinValue,
                MaxValue = validation.MaxValue,
                SetDecimalPlaces = validation.SetDecimalPlaces
            };
        }

        public static DataCollectorFieldTextValidation ToDatabase(Models.API.ResponseModel.FieldTextValidationModel validation, Models.API.ResponseModel.FieldModel field, Guid formReferenceID)
        {
            // Text limits need a MinLength or a MaxLength; a model with both null yields null.
            if (validation == null || (!validation.MinLength.HasValue && !validation.MaxLength.HasValue))
            {
                return null;
            }

            return new DataCollectorFieldTextValidation
            {
                UniqueKey = formReferenceID.ToString() + "_" + field.FieldReferenceId.ToString(),
                DataCollectorFieldReferenceID = field.FieldReferenceId.ToString(),
                MinLength = validation.MinLength,
                MaxLength = validation.MaxLength
            };
        }

        public static DataCollectorFieldTimeValidation ToDatabase(Models.API.ResponseModel.FieldTimeValidationModel validation, Models.API.ResponseModel.FieldModel field, Guid formReferenceID)
        {
            if (validation == null || !validation.TimePickerInitialTime.HasValue)
            {
                return null;
            }

            // Only the picker's initial time is stored, as whole seconds: 8 hours 30 minutes gives
            // 30600. Convert.ToInt32 rounds a fractional TotalSeconds to the nearest integer, with
            // halves going to the even value. It throws OverflowException beyond int range.
            return new DataCollectorFieldTimeValidation
            {
                UniqueKey = formReferenceID.ToString() + "_" + field.FieldReferenceId.ToString(),
                DataCollectorFieldReferenceID = field.FieldReferenceId.ToString(),
                TimePickerInitialTimeInSeconds = Convert.ToInt32(validation.TimePickerInitialTime.Value.TotalSeconds),
            };
        }

        public static DataCollectorFieldPhotoValidation ToDatabase(Models.API.ResponseModel.FieldPhotoValidationModel validation, Models.API.ResponseModel.FieldModel field, Guid formReferenceID)
        {
            // A photo rule needs MinPhotos or MaxPhotos, and either one alone is enough to produce
            // a row.
            if (validation == null || (!validation.MinPhotos.HasValue && !validation.MaxPhotos.HasValue))
            {
                return null;
            }

            return new DataCollectorFieldPhotoValidation
            {
                UniqueKey = formReferenceID.ToString() + "_" + field.FieldReferenceId.ToString(),
                DataCollectorFieldReferenceID = field.FieldReferenceId.ToString(),
                MinPhotos = validation.MinPhotos,
                MaxPhotos = validation.MaxPhotos
            };
        }

        // New Media
        public static DataCollectorFieldVideoValidation ToDatabase(Models.API.ResponseModel.FieldVideoValidationModel validation, Models.API.ResponseModel.FieldModel field, Guid formReferenceID)
        {
            // Video has only a maximum length; without it the method returns null and no row is
            // created.
            if (validation == null || !validation.MaxLength.HasValue)
            {
                return null;
            }

            return new DataCollectorFieldVideoValidation
            {
                UniqueKey = formReferenceID.ToString() + "_" + field.FieldReferenceId.ToString(),
                DataCollectorFieldReferenceID = field.FieldReferenceId.ToString(),
                MaxLength = validation.MaxLength
            };
        }

        public static DataCollectorFieldCalculationRule[] ToDatabase(Models.API.ResponseModel.CalculationModel[] calculation, Models.API.ResponseModel.FieldModel field, Guid formReferenceID)
        {
            if (calculation == null)
            {
                return null;
            }

            // Maps every calculation step of a field into its own row and returns an array in
            // input order. An empty input gives an empty array and null gives null. Each key
            // appends the step's SortOrder to the form and field references, giving "F_D_1",
            // "F_D_2" and so on. SortOrder values must therefore differ within one field for the
            // keys to differ. SourceFieldReferenceId comes from the step's own FieldReferenceId,
            // while DataCollectorFieldReferenceID is the field passed in.
            return calculation.Select(c => new DataCollectorFieldCalculationRule
            {
                UniqueKey = formReferenceID.ToString() + "_" + field.FieldReferenceId.ToString() + "_" + c.SortOrder.ToString(),
                DataCollectorFieldReferenceID = field.FieldReferenceId.ToString(),
                SortOrder = c.SortOrder,
                SourceFieldReferenceId = c.FieldReferenceId.ToString(),
                FixedValue = c.FixedValue,
                Operator = c.Operator,
                AggregateFunction = c.AggregateFunction
            }).ToArray();
        }

        public static DataCollectorFieldDateCalculationRule[] ToDatabase(Models.API.ResponseModel.DateCalculationModel[] calculation, Models.API.ResponseModel.FieldModel field, Guid formReferenceID)
        {
            if (calculation == null)
            {
                return null;
            }

            // Same shape as the numeric calculation rules, with the same SortOrder-based key. Each
            // step carries IsToday and an operator instead of a fixed value and an aggregate
            // function.
            return calculation.Select(c => new DataCollectorFieldDateCalculationRule
            {
                UniqueKey = formReferenceID.ToString() + "_" + field.FieldReferenceId.ToString() + "_" + c.SortOrder.ToString(),
                DataCollectorFieldReferenceID = field.FieldReferenceId.ToString(),
                SortOrder = c.SortOrder,
                SourceFieldReferenceId = c.FieldReferenceId.ToString(),
                IsToday = c.IsToday,
                Operator = c.Operator
            }).ToArray();
        }

        /// <summary>
        /// Maps one branching rule of a form into a row whose reference lists are flattened into
        /// comma-separated strings.
        /// </summary>
        public static DataCollectorBranchingRule ToDatabase(Models.API.ResponseModel.RuleModel rule, Guid formReferenceID)
        {
            if (rule == null)
            {
                return null;
            }

            // Unlike the other form rows, the key is the form reference plus a freshly generated
            // Guid. Mapping the same rule twice therefore yields two different keys, and the key
            // says nothing about the field. OperatorType is found by name: Enum.Parse throws
            // ArgumentException if OperatorType.Reference is not a RuleOperator member. A null
            // option or published-in list becomes an empty string. The section and field lists are
            // joined as given and must be present.
            return new DataCollectorBranchingRule
            {
                UniqueKey = formReferenceID.ToString() + "_" + Guid.NewGuid().ToString(),
                DataCollectorReferenceID = formReferenceID.ToString(),
                DataCollectorFieldReferenceID = rule.FieldReferenceId.ToString(),
                OperatorType = (int)Enum.Parse(typeof(RuleOperator), rule.OperatorType.Reference),
                FieldValue = rule.FieldValue,
                SectionReferenceIDs = string.Join(",", rule.RuleSectionReferenceIds),
                FieldReferenceIDs = string.Join(",", rule.RuleFieldReferenceIds),
                OptionReferenceIDs = string.Join(",", rule.RuleOptionReferenceIds ?? new Guid[] { }),
                // New Rule
                PublishedInReferenceIDs = rule.RulePublishedInReferenceIds == null ? string.Empty : string.Join(",", rule.RulePublishedInReferenceIds),
                SortOrder = rule.OrderIndex
            };
        }

        /// <summary>
        /// Builds a field row. form is required because its reference ID forms the key and its
        /// SummaryFields are searched. FieldType is found by parsing the control type name into
        /// DataCollectorControlType and stored as its int value; a name outside that enum throws
        /// ArgumentException. SortOrder is cast to int.
        /// </summary>
        public static DataCollectorField ToDatabase(Models.API.ResponseModel.FieldModel field, Models.API.ResponseModel.FormModel form)
        {
            if (field == null)
            {
                return null;
            }

            // HeaderLevelIndex is the SortOrder of the summary entry that points at this field, or
            // null when no entry does. A summary entry with SortOrder 2 for this field gives 2.
            // SummaryFields itself must be non-null here.
            return new DataCollectorField
            {
                DataCollectorFieldReferenceID = field.FieldReferenceId.ToString(),
                DataCollectorSectionReferenceID = field.SectionReferenceId.ToString(),
                Title = field.Title,
                FieldType = (int)Enum.Parse(typeof(DataCollectorControlType), field.DataCollectorControlType),
                IsCopyable = field.IsCopyable,
                IsMandatory = field.Mandatory,
                SortOrder = (int)field.SortOrder,
                UniqueKey = form.FormReferenceId.ToString() + "_" + field.FieldReferenceId.ToString(),
                HeaderLevelIndex = form.SummaryFields.Where(s => s.FieldReferenceId == field.FieldReferenceId).FirstOrDefault()?.SortOrder,
                IsHidden = field.IsHidden,
                ToolTipText = field.ToolTipText,
                ToolTipDocumentFileName = field.ToolTipDocumentFileName,
                GlobalDataFieldId = field.GlobalDataFieldId,
                TimerDurationInSeconds = field.TimerDurationInSeconds,
                TimerDurationFromFieldReferenceId = field.TimerDurationFromFieldReferenceId,
                StringSplitIndex = field.StringSplitIndex,
                CalculationConvertToTime = field.CalculationConvertToTime,
                IncludeInSectionSummary = field.IncludeInSectionSummary,
                LockOncePopulated = field.LockOncePopulated,
                MapType = field.MapType,
                GoogleZoomLevel = field.GoogleZoomLevel,
                DateCalculationExcludeWeekends = field.DateCalculationExcludeWeekends,
                DateCalculationExcludeFirstDay = field.DateCalculationExcludeFirstDay,
                IsLinkedApp = field.IsLinkedApp,
                LinkedAppFormId = field.LinkedAppFormId,
                LinkedAppResponseFieldValue = field.LinkedAppResponseFieldValue,
                LinkedAppLinkedText = field.LinkedAppLinkedText,
                LinkedAppSummaryLabelFields = field.LinkedAppSummaryLabelFields,
                LocationMovePinDisabled = field.LocationMovePinDisabled
            };
        }

        /// <summary>
        /// Returns null when either the section or its page is missing. SortOrder.Value throws
        /// InvalidOperationException if the section has no sort order.
        /// </summary>
        public static DataCollectorSection ToDatabase(Models.API.ResponseModel.SectionModel section, Models.API.ResponseModel.PageModel page, Guid formReferenceID)
        {
            if (section == null || page == null)
            {
                return null;
            }

            // The section's DataCollectorReferenceID comes from page.FormReferenceId, while its
            // UniqueKey uses the formReferenceID argument. Two separate sources thus feed the form
            // reference of this row.
            return new DataCollectorSection
            {
                DataCollectorPageReferenceID = page.PageReferenceId.ToString(),
                DataCollectorSectionReferenceID = section.SectionReferenceId.ToString(),
                DataCollectorReferenceID = page.FormReferenceId.ToString(),
                SortOrder = section.SortOrder.Value,
                Title = section.Title,
                CollapseOnMobile = section.CollapseOnMobile,
                UniqueKey = formReferenceID.ToString() + "_" + section.SectionReferenceId.ToString(),
                ToolTipText = section.ToolTipText,
                ToolTipDocumentFileName = section.ToolTipDocumentFileName,
                RepeatingSections = section.RepeatingSections,
                RepeatSectionWhenOptionSelected = section.RepeatSectionWhenOptionSelected,
                LockFieldsOncePopulated = section.LockFieldsOncePopulated,
                IsLinkedApp = section.IsLinkedApp,
                LinkedAppFormId = section.LinkedAppFormId,
                LinkedAppResponseFieldValue = section.LinkedAppResponseFieldValue,
                LinkedAppLinkedText = section.LinkedAppLinkedText,
                LinkedAppSummaryLabelFields = section.LinkedAppSummaryLabelFields   
            };
        }

        /// <summary>
        /// Builds the form header row from a server definition. RequiresNewDownload is set to
        /// false, and hasSubmittedEntryToday comes from the caller rather than the API.
        /// </summary>
        public static DataCollector ToDatabase(Models.API.ResponseModel.FormModel form, Boolean hasSubmittedEntryToday)
        {
            if (form == null)
            {
                return null;
            }

            // The three header positions pick the summary fields whose SortOrder is 1, 2 and 3. A
            // null SummaryFields list, or no entry for a position, leaves that header null.
            // Nullable file-from-site flags default to false. A missing schedule field reference
            // stays null instead of becoming text.
            return new DataCollector
            {
                DataCollectorID = form.FormId,
                DataCollectorReferenceID = form.FormReferenceId.ToString(),
                RequiresNewDownload = false,
                Name = form.Title,
                Version = form.Version,
                HeaderPosition1FieldReferenceID = form.SummaryFields?.FirstOrDefault(f => f.SortOrder == 1)?.FieldReferenceId.ToString(),
                HeaderPosition2FieldReferenceID = form.SummaryFields?.FirstOrDefault(f => f.SortOrder == 2)?.FieldReferenceId.ToString(),
                HeaderPosition3FieldReferenceID = form.SummaryFields?.FirstOrDefault(f => f.SortOrder == 3)?.FieldReferenceId.ToString(),
                FileFromSiteEnabled = form.FileFromSiteEnabled ?? false,
                FileFromSiteMandatory = form.FileFromSiteMandatory ?? false,
                HidePhotoLibrarySelection = form.HidePhotoLibrarySelection,
                PrimaryDataCollector = form.PrimaryDataCollector,
                GreenCloudTidyUpDays = form.GreenCloudTidyUpDays,
                SingleVersionSubmission = form.SingleVersionSubmission,
                ResubmissionActiveDays = form.ResubmissionActiveDays,
                AllowMobileForwarding = form.AllowMobileForwarding,
                IsOneToMany = form.IsOneToMany,
                ScheduleFieldReferenceId = form.ScheduleFieldReferenceId == null ? null : form.ScheduleFieldReferenceId.Value.ToString(),
                ScheduleFieldName = form.ScheduleFieldName,
                IsLinkedApp = form.IsLinkedApp,
                LinkedAppFormId = form.LinkedAppFormId,
                LinkedAppResponseFieldValue = form.LinkedAppResponseFieldValue,
                LinkedAppLinkedText = form.LinkedAppLinkedText,
                LinkedAppSummaryLabelFields = form.LinkedAppSummaryLabelFields,
                ForwardRecordOnceMandatoryCompleted = form.ForwardRecordOnceMandatoryCompleted,
                AutoAdvanceEnabled = form.AutoAdvanceEnabled,
                HasSubmittedEntryToday = hasSubmittedEntryToday,
                ContinuousGPSEnabled = form.ContinuousGPSEnabled,
            };
        }
        #endregion

        #region Repeateable Sections

        public static DataCollectorSubmissionRepeatedSection ToDatabase(Models.API.ResponseModel.FormSubmissionRepeatedSectionModel response)
        {
            if (response == null)
            {
                return null;
            }

            // The key is the submission's local reference plus the section instance ID, so each
            // repeated instance of a section gets its own row. OrderIndex keeps the server's
            // RepeatedSectionIndex.
            return new DataCollectorSubmissionRepeatedSection
            {
                UniqueKey = response.DataCollectorSubmissionLocalReferenceID.ToString() + "_" + response.SectionInstanceId.ToString(),
                DataCollectorSubmissionLocalReferenceID = response.DataCollectorSubmissionLocalReferenceID.ToString(),
                DataCollectorSectionReferenceID = response.SectionReferenceId.ToString(),
                DataCollectorSubmissionSectionInstanceID = response.SectionInstanceId.ToString(),
                OrderIndex = response.RepeatedSectionIndex,
                IsOrphanedOneToManySection = response.IsOrphanedOneToManySection
            };
        }

        #endregion

        #region Field Responses
        /// <summary>
        /// Builds a stored answer from a downloaded response. options must be non-null, because Any
        /// is called on it. When options has entries, FieldValueConversion.ToString rebuilds the
        /// answer string from them and FieldValueRaw is discarded. Otherwise the raw value is kept
        /// as it is.
        /// </summary>
        public static DataCollectorSubmissionField ToDatabase(Models.API.ResponseModel.FormResponseModel response, IEnumerable<Models.API.ResponseModel.FormResponseOptionModel> options, Guid submissionReferenceId)
        {
            if (response == null)
            {
                return null;
            }

            string submissionValue = response.FieldValueRaw;

            if (options.Any())
            {
                submissionValue = FieldValueConversion.ToString(options);
            }

            // PopulatedForLock is set for every downloaded answer. SectionInstanceID stays null
            // rather than becoming an empty string when the response belongs to no section
            // instance.
            return new DataCollectorSubmissionField
            {
                // Ids
                DataCollectorSubmissionFieldReferenceID = response.FormResponseReferenceId.ToString(),
                DataCollectorSubmissionLocalReferenceID = response.DataCollectorSubmissionLocalReferenceID.ToString(),
                DataCollectorFieldReferenceID = response.FieldReferenceId.ToString(),
                SubmissionValue = submissionValue,
                SectionInstanceID = response.SectionInstanceId == null ? null : response.SectionInstanceId.ToString(),
                // Timestamps from server
                ClientUpdatedTimeStamp = response.LastUpdatedTimeStamp,
                ClientUpdatedTimeZone = response.TimeZone,
                // Composite key so we can do an update or create
                UniqueKey = response.DataCollectorSubmissionLocalReferenceID.ToString() + "_" + response.FormResponseReferenceId.ToString(),
                PopulatedForLock = true,
                LinkedAppSubmissionStaticReferences = response.LinkedAppSubmissionStaticReferences
            };
        }

        // Submission Response 
        public static DataCollectorSubmissionMedia ToDatabase(Models.API.ResponseModel.FormMediaModel media, Models.API.ResponseModel.FormResponseModel formResponse, Guid submissionReferenceId)
        {
            if (media == null)
            {
                return null;
            }

            // Maps a downloaded media record into a row already marked Completed for both file and
            // metadata sync, keeping the server Url. The server's created and uploaded times are
            // converted from UTC using the owning response's time zone. formResponse must
            // therefore be non-null, even though only its TimeZone is read. The key is submission
            // local reference plus media reference.
            return new DataCollectorSubmissionMedia
            {
                FormMediaReferenceId = media.FormMediaReferenceId.ToString(),
                DataCollectorSubmissionLocalReferenceID = media.DataCollectorSubmissionLocalReferenceID.ToString(),
                DataCollectorSubmissionFieldReferenceID = media.FormResponseReferenceId.ToString(),
                Suffix = media.Suffix,
                Url = media.Url,
                CreatedTimeStamp = DateTimeHelper.FromUTCToLocalTime(media.ClientCreatedTimeStamp, formResponse.TimeZone),
                UploadedTimeStamp = DateTimeHelper.FromUTCToLocalTime(media.UploadedTimeStamp, formResponse.TimeZone),
                Latitude = media.Latitude,
                Longitude = media.Longitude,
                UniqueKey = media.DataCollectorSubmissionLocalReferenceID.ToString() + "_" + media.FormMediaReferenceId.ToString(),
                SyncStatus = (int)DataCollectorSubmissionMediaSynchronisationStatus.Completed,
                IsDeleted = false,
                // New Media
                SortOrder = media.SortOrder,
                Comments = media.Comments,
                MetadataUpdateSyncStatus = (int)DataCollectorSubmissionMediaSynchronisationStatus.Completed
            };
        }

        /// <summary>
        /// Builds a submission row from a server FormSubmissionModel. Status and
        /// CombinedSubmissionAndMediaStatus are set to 2 for every row built here. Each
        /// DateTimeOffset is stored via .DateTime, which keeps the clock time shown in its offset
        /// and drops the offset itself.
        /// </summary>
        public static DataCollectorSubmission ToDatabase(Models.API.ResponseModel.FormSubmissionModel formSubmissionModel)
        {
            if (formSubmissionModel == null)
            {
                return null;
            }

            // ClientModifiedTimeStamp comes from DateTimeHelper.Latest over the modified and
            // completed stamps. The zone is ClientModifiedTimeZone only when that result equals
            // the modified stamp's DateTime; otherwise it is CompletedTimeZone. A file-from-site
            // app ID of 0 shows the translated DoNotPublish text. ID 7 keeps the server name, and
            // a null ID is tested as -1 and also keeps the server name. Null assignee and assigner
            // IDs become 0.
            return new DataCollectorSubmission
            {
                DataCollectorSubmissionReferenceID = formSubmissionModel.FormSubmissionReferenceId.ToString(),
                DataCollectorSubmissionID = formSubmissionModel.FormSubmissionId,
                DataCollectorID = formSubmissionModel.FormId,
                DataCollectorVersion = formSubmissionModel.FormVersion,
                Status = 2,
                CombinedSubmissionAndMediaStatus = 2,
                ClientCreatedTimeStamp = formSubmissionModel.ClientCreatedTimeStamp.DateTime,
                ClientCreatedTimeZone = formSubmissionModel.ClientCreatedTimeZone,
                ClientCompletedTimeStamp = formSubmissionModel.CompletedTimeStamp?.DateTime,
                ClientCompletedTimeZone = formSubmissionModel.CompletedTimeZone,
                ClientUploadedTimeStamp = formSubmissionModel.UploadedTimeStamp.DateTime,
                ClientUploadedTimeZone = formSubmissionModel.UploadedTimeZone,
                ClientSubmittedTimeStamp = formSubmissionModel.ClientSubmittedTimeStamp?.DateTime,
                ClientSubmittedTimeZone = formSubmissionModel.ClientSubmittedTimeZone,
                ClientModifiedTimeStamp = DateTimeHelper.Latest(formSubmissionModel.ClientModifiedTimeStamp, formSubmissionModel.CompletedTimeStamp),
                ClientModifiedTimeZone = DateTimeHelper.Latest(formSubmissionModel.ClientModifiedTimeStamp, formSubmissionModel.CompletedTimeStamp) == formSubmissionModel.ClientModifiedTimeStamp?.DateTime ? formSubmissionModel.ClientModifiedTimeZone : formSubmissionModel.CompletedTimeZone,
                SelectedFileFromSiteAppID = formSubmissionModel.FileFromSiteDataCollectorId,
                SelectedFileFromSiteAppName = formSubmissionModel.FileFromSiteDataCollectorId.GetValueOrDefault(-1) == 0 ?
                    AppResources.DoNotPublish : formSubmissionModel.FileFromSiteDataCollectorName,
                Author = formSubmissionModel.Author,
                ModifiedByUserId = formSubmissionModel.ModifiedBy,
                UploadStatus = formSubmissionModel.UploadStatus,
                // Task extension
                AssignedTo = formSubmissionModel.AssignedTo.GetValueOrDefault(),
                AssignedToName = formSubmissionModel.AssignedToName,
                AssignedToTimeStamp = formSubmissionModel.AssignedToTimeStamp?.DateTime,
                AssignedToTimeZone = formSubmissionModel.AssignedToTimeZone,
                AssignedToGroupId = formSubmissionModel.AssignedToGroupId,
                AssignedToSortOrder = formSubmissionModel.AssignedToSortOrder,
                AssignedByName = formSubmissionModel.AssignedByName,
                AssignedBy = formSubmissionModel.AssignedBy.GetValueOrDefault(),
                AssignedByTimeStamp = formSubmissionModel.AssignedByTimeStamp?.DateTime,
                AssignedByTimeZone = formSubmissionModel.AssignedByTimeZone,
                RevisionNumber = formSubmissionModel.RevisionNumber,
                IsServerSideDraftAfterSubmission = formSubmissionModel.IsDraftAfterSubmission,
                IsOneToManySubmission = formSubmissionModel.IsOneToManySubmission,
                IsLinkedAppChild = formSubmissionModel.IsLinkedAppChild,
                LinkedAppParentSubmissionStaticReferenceId = formSubmissionModel.LinkedAppParentSubmissionStaticReferenceId,
                FormSubmissionStaticReferenceId = formSubmissionModel.FormSubmissionStaticReferenceId,
                IsParentAppSubmitted = true // Can't be overwritten for downloaded submissions
            };
        }
        #endregion

        // Document Distributor
        public static Models.Database.DocumentDistributorFolder ToDatabase(Models.API.ResponseModel.DocumentDistributorFolderModel folder, Guid documentDistributerReferenceID)
        {
            if (folder == null)
            {
                return null;
            }

            return new Models.Database.DocumentDistributorFolder
                {
                    DocumentDistributorFolderReferenceId = folder.DocumentDistributorFolderReferenceId.ToString(),
                    DocumentDistributorReferenceId = folder.DocumentDistributorReferenceId.ToString(),
                    ParentFolderReferenceID = folder.ParentFolderReferenceId == null ? null : folder.ParentFolderReferenceId.ToString(),
                    Name = folder.Name,
                    SortOrder = folder.SortOrder,
                    UniqueKey = documentDistributerReferenceID.ToString() + "_" + folder.DocumentDistributorFolderReferenceId.ToString()
                };
        }

        public static Models.Database.DocumentDistributorDocument ToDatabase(Models.API.ResponseModel.ValidDateRangeDocumentModel document, Guid documentDistributerReferenceID)
        {
            if (document == null)
            {
                return null;
            }

            // DocumentInstallDate is the device's corrected current time in UTC when the row is
            // built, not a server value. The document's FileFromSiteFormId is stored as
            // FileFromSiteDataCollectorId. The key is distributor reference plus document
            // reference.
            return new Models.Database.DocumentDistributorDocument
                {
                    DocumentReferenceID = document.DocumentReferenceId.ToString(),
                    DocumentDistributorReferenceId = document.DocumentDistributorReferenceId.ToString(),
                    DocumentDistributorFolderReferenceId = document.DocumentDistributorFolderReferenceId.ToString(),
                    Author = document.Author,
                    Name = document.Name,
                    Suffix = document.Suffix,
                    Version = document.Version,
                    ValidFrom = document.ValidFrom,
                    ValidTo = document.ValidTo,
                    UniqueKey = documentDistributerReferenceID.ToString() + "_" + document.DocumentReferenceId.ToString(),
                    Created = document.Created,
                    DocumentInstallDate = DateTimeHelper.NowCorrected().ToUniversalTime(),
                    FileFromSiteFormSubmissionId = document.FileFromSiteFormSubmissionId,
                    FileFromSiteFormSubmissionReferenceId = document.FileFromSiteFormSubmissionReferenceId.ToString(),
                    FileFromSiteOneToManySubmissionGroupId = document.FileFromSiteOneToManySubmissionGroupId,
                    FileFromSiteOneToManySubmissionGroupReferenceId = document.FileFromSiteOneToManySubmissionGroupReferenceId.ToString(),
                    FileFromSiteDataCollectorId = document.FileFromSiteFormId,
                    FileFromSiteIsGrouped = document.FileFromSiteIsGrouped
                };
        }

        public static IEnumerable<DocumentDistributorDocumentKeyword> ToDatabase_Keywords(Models.API.ResponseModel.ValidDateRangeDocumentModel document)
        {
            // Returns null, not an empty sequence, when the document has no keywords, so callers
            // must check for null. Keywords itself must be non-null for Count to be read.
            if (document == null || document.Keywords.Count == 0)
            {
                return null;
            }

            // The Select is lazy, so rows are built each time the result is enumerated. The key is
            // the document reference followed directly by the keyword with no separator: reference
            // R and keyword pump give "Rpump".
            return document.Keywords.Select(k => new DocumentDistributorDocumentKeyword
                {
                    DocumentReferenceID = document.DocumentReferenceId.ToString(),
                    Keyword = k,
                    UniqueKey = document.DocumentReferenceId.ToString() + k
                });
        }

        // A document fetched on its own (api/Documents), e.g. opened before its library's files were downloaded
        public static IEnumerable<Models.Database.DocumentDistributorDocument> ToDocumentDistributorDocumentModel(Models.API.ResponseModel.FolderDocument document, string fileName, string documentDistributorReferenceId)
        {
            // Unlike the other mappers, a null document gives an empty sequence, and otherwise the
            // result is a one-element sequence. Callers can iterate the result without a null
            // check.
            if (document == null)
            {
                return Enumerable.Empty<Models.Database.DocumentDistributorDocument>();
            }

            // A null or empty distributor reference falls back to the one on the document. A
            // non-empty one is parsed and must be a valid GUID, or Guid.Parse throws
            // FormatException.
            var documentDistributorReferenceID = string.IsNullOrEmpty(documentDistributorReferenceId)
                ? document.DocumentDistributorReferenceId
                : Guid.Parse(documentDistributorReferenceId);

            // Reuses ToDatabase for the shared document fields, then sets FileName from the caller
            // on the returned row.
            var databaseDocument = ToDatabase(document, documentDistributorReferenceID);
            databaseDocument.FileName = fileName;

            return new[] { databaseDocument };
        }

        public static DocumentDistributor ToDatabase(Models.API.ResponseModel.DocumentDistributorModel documentDistributor)
        {
            if (documentDistributor == null)
            {
                return null;
            }

            // VersionInstallDate is stamped with the device's corrected current time in UTC when
            // the row is built, next to the server's version number. The auto-read settings are
            // copied from the server.
            return new DocumentDistributor
                {
                    DocumentDistributorReferenceId = documentDistributor.DocumentDistributorReferenceId.ToString(),
                    DocumentDistributorID = documentDistributor.DocumentDistributorId,
                    Name = documentDistributor.Name,
                    Version = documentDistributor.Version,
                    VersionInstallDate = DateTimeHelper.NowCorrected().ToUniversalTime(),
                    // New App Setting
                    AutoReadFirstInstall = documentDistributor.AutoReadFirstInstall,
                    AutoReadFirstInstallDate = documentDistributor.AutoReadFirstInstallDate
                };
        }

        public static DocumentDistributorDocumentRead ToDatabase(Models.API.ResponseModel.DocumentReadModel documentRead)
        {
            if (documentRead == null)
            {
                return null;
            }

            // Reads received from the server are stored with SyncStatus Completed; the stored
            // reference is the GUID rendered as text.
            return new DocumentDistributorDocumentRead
             {
                 DocumentReferenceId = documentRead.DocumentReferenceId.ToString(),
                 ClientReadTimeStamp = documentRead.ClientReadTimeStamp,
                 ClientReadTimeZone = documentRead.ClientReadTimeZone,
                 SyncStatus = (int)DocumentSynchronisationStatus.Completed
             };
        }

        public static DocumentDistributorFavouriteDocument ToDatabase(Models.API.ResponseModel.DocumentFavouriteModel favourite)
        {
            if (favourite == null)
            {
                return null;
            }

            // A favourite from the server is stored as Completed and not deleted. The row holds
            // only the document reference.
            return new DocumentDistributorFavouriteDocument
                {
                    DocumentReferenceId = favourite.DocumentReferenceId.ToString(),
                    SyncStatus = (int)DocumentFavouriteSynchronisationStatus.Completed,
                    IsDeleted = false
                };
        }

        // Global Data Fields
        public static GlobalDataField ToDatabase(Models.API.ResponseModel.GlobalDataFieldModel field)
        {
            if (field == null)
            {
                return null;
            }

            // Copies the global field header. Its options, cascading options and columns are
            // mapped by the overloads below and carry GlobalDataFieldId to point back to it.
            return new GlobalDataField
                {
                    GlobalDataFieldId = field.GlobalDataFieldId,
                    ReferenceId = field.ReferenceId.ToString(),
                    Version = field.Version,
                    Title = field.Title,
                    AllowMultipleSelect = field.AllowMultipleSelect,
                    IsCascadingSelect = field.IsCascadingSelect
                };
        }

        public static GlobalDataFieldOption ToDatabase(Models.API.ResponseModel.GlobalDataFieldOptionModel option)
        {
            if (option == null)
            {
                return null;
            }

            // ReferenceId is stored as text, while the option ID and GlobalDataFieldId keep their
            // numeric values.
            return new GlobalDataFieldOption
                {
                    GlobalDataFieldOptionId = option.GlobalDataFieldOptionId,
                    GlobalDataFieldId = option.GlobalDataFieldId,
                    ReferenceId = option.ReferenceId.ToString(),
                    Title = option.Title,
                    SortOrder = option.SortOrder,
                    // New PDF Url
                    PdfUrl = option.PdfUrl
                };
        }

        public static GlobalDataFieldCascadingOption ToDatabase(Models.API.ResponseModel.GlobalDataFieldCascadingOptionModel option)
        {
            if (option == null)
            {
                return null;
            }

            // Cascading options keep OptionReferenceId without conversion. They point to their
            // column via ColumnId and to another option via ParentOptionId, both copied as given.
            return new GlobalDataFieldCascadingOption
            {
                GlobalDataFieldCascadingOptionId = option.GlobalDataFieldCascadingOptionId,
                GlobalDataFieldId = option.GlobalDataFieldId,
                OptionReferenceId = option.OptionReferenceId,
                ColumnId = option.ColumnId,
                ParentOptionId = option.ParentOptionId,
                IsNotInListOption = option.IsNotInListOption,
                SortOrder = option.SortOrder,
                PdfUrl = option.PdfUrl
            };
        }

        public static GlobalDataFieldCascadingColumn ToDatabase(Models.API.ResponseModel.GlobalDataFieldCascadingColumnModel option)
        {
            if (option == null)
            {
                return null;
            }

            // Columns carry only their ID, owning global field, sort order and title.
            return new GlobalDataFieldCascadingColumn
            {
                GlobalDataFieldCascadingColumnId = option.GlobalDataFieldCascadingColumnId,
                GlobalDataFieldId = option.GlobalDataFieldId,
                SortOrder = option.SortOrder,
                Title = option.Title
            };
        }
        #endregion

        #region Database to API
        // App Sort Order
        public static Models.API.RequestModel.AppSortOrderModel ToAPIRequest(Models.Database.AppSortOrder sortOrder)
        {
            if (sortOrder == null)
            {
                return null;
            }
            
            // LastModified.Value throws InvalidOperationException when the stored value is null.
            // Rows built by the AppSortOrderModel overload always have it set. The stored value is
            // converted with ToLocalTime before sending.
            return new Models.API.RequestModel.AppSortOrderModel
                   {
                       AppId = sortOrder.AppID,
                       AppTypeId = sortOrder.AppTypeID,
                       LastModified = sortOrder.LastModified.Value.ToLocalTime(),
                       SortOrder = sortOrder.AppOrderIndex
                   };
        }

        public static Models.API.RequestModel.AlertReceivedModel ToAPIRequest_Received(Models.Database.Alert alert)
        {
            if (alert == null)
            {
                return null;
            }

            // Sends back the received time and zone recorded when the alert was stored from an
            // AlertModel.
            return new Models.API.RequestModel.AlertReceivedModel
                {
                    AlertId = alert.AlertID,
                    ReceivedTimeStamp = alert.ReceivedTimeStamp,
                    ReceivedTimeZone = alert.ReceivedTimeZone
                };
        }

        public static Models.API.RequestModel.AlertReadModel ToAPIRequest_Read(Models.Database.Alert alert)
        {
            if (alert == null)
            {
                return null;
            }

            // Requires a recorded read: ReadTimeStamp.Value throws InvalidOperationException when
            // the alert has not been read.
            return new Models.API.RequestModel.AlertReadModel
                {
                    AlertId = alert.AlertID,
                    ReadTimeStamp = alert.ReadTimeStamp.Value,
                    ReadTimeZone = alert.ReadTimeZone
                };
        }

        public static Models.API.RequestModel.DocumentReadRequestModel ToAPIRequest_Read(Models.Database.DocumentDistributorDocumentRead read)
        {
            if (read == null)
            {
                return null;
            }

            // The stored document reference must be a GUID string and ClientReadTimeStamp must be
            // set. Otherwise Guid.Parse throws FormatException or .Value throws
            // InvalidOperationException.
            return new Models.API.RequestModel.DocumentReadRequestModel
                {
                    DocumentReferenceId = Guid.Parse(read.DocumentReferenceId),
                    ReadTimeStamp = read.ClientReadTimeStamp.Value,
                    TimeZone = read.ClientReadTimeZone
                };
        }

        public static Models.API.RequestModel.DocumentFavouriteRequestModel ToAPIRequest(Models.Database.DocumentDistributorFavouriteDocument favouriteDocument)
        {
            if (favouriteDocument == null)
            {
                return null;
            }

            // Only the document reference is set on this request; IsDeleted and SyncStatus on the
            // row are not sent.
            return new Models.API.RequestModel.DocumentFavouriteRequestModel
                {
                    DocumentReferenceId = Guid.Parse(favouriteDocument.DocumentReferenceId),
                };
        }

        public static Models.API.RequestModel.DocumentDistributorAssignmentRequestModel ToAPIRequest(Models.Database.DocumentDistributorAssignment assignment)
        {
            if (assignment == null)
            {
                return null;
            }

            // An assignment with no target user falls back to ApplicationVariable.CurrentUserID,
            // so a null AssignToUserId assigns the distributor to the signed-in user.
            return new Models.API.RequestModel.DocumentDistributorAssignmentRequestModel
            {
                DocumentDistributorId = assignment.DocumentDistributorId,
                UserId = assignment.AssignToUserId ?? ApplicationVariable.CurrentUserID
            };
        }

        public static Models.API.RequestModel.DataCollectorAssignmentRequestModel ToAPIRequest(Models.Database.DataCollectorAssignment assignment)
        {
            if (assignment == null)
            {
                return null;
            }

            // Same fallback for form assignments: a null AssignToUserId sends the signed-in user's
            // ID.
            return new Models.API.RequestModel.DataCollectorAssignmentRequestModel
            {
                FormId = assignment.DataCollectorId,
                UserId = assignment.AssignToUserId ?? ApplicationVariable.CurrentUserID
            };
        }

        // Field Response
        public static Models.API.RequestModel.BaseFormResponseInsertUpdateRequestModel ToAPIRequest(Models.Database.Extensions.DataCollectorSubmissionField response)
        {
            
            // Turns one stored answer into the typed request for its control type, or returns null
            // when there is nothing to send. response must be non-null, since it is read without a
            // check. The section instance ID is parsed leniently: a null, empty or malformed value
            // leaves SectionInstanceId null instead of throwing.
            Guid? sectionInstanceID = null;
            Guid sectionInstanceIDAsGuid;

            if(Guid.TryParse(response.SectionInstanceID, out sectionInstanceIDAsGuid))
            {
                sectionInstanceID = sectionInstanceIDAsGuid;
            }
            
            // The stored int FieldType picks the branch. Each case returns null for an empty
            // value, or for zero media in photo, signature and video, and the submission builders
            // drop those nulls. Every request carries the update time, zone, section instance and
            // field reference. Guid.Parse throws FormatException on a malformed field reference.
            switch ((DataCollectorControlType)response.FieldType)
            {
                // Text answers send SubmissionValue unchanged as TextValue.
                case DataCollectorControlType.Text:
                    // Just return null if it has no value. This should be the case when
                    // a response is loaded but not touched, so it doesnt get anything saved in the database
                    if (string.IsNullOrEmpty(response.SubmissionValue))
                    {
                        return null;
                    }

                    return new Models.API.RequestModel.TextFormResponseInsertUpdateRequestModel
                    {
                        ClientUpdatedTimeStamp = response.ClientUpdatedTimeStamp,
                        TimeZone = response.ClientUpdatedTimeZone,
                        FieldReferenceId = Guid.Parse(response.DataCollectorFieldReferenceID),
                        SectionInstanceId = sectionInstanceID,
                        TextValue = response.SubmissionValue
                    };

                // Dates are parsed from the invariant sortable "s" pattern (yyyy-MM-ddTHH:mm:ss)
                // and sent without zone conversion, unlike Time and DateAndTime below. A value in
                // any other pattern throws FormatException.
                case DataCollectorControlType.Date:
                    // Just return null if it has no value. This should be the case when
                    // a response is loaded but not touched, so it doesnt get anything saved in the database
                    if (string.IsNullOrEmpty(response.SubmissionValue))
                    {
                        return null;
                    }

                    return new Models.API.RequestModel.DateFormResponseInsertUpdateRequestModel
                    {
                        ClientUpdatedTimeStamp = response.ClientUpdatedTimeStamp,
                        TimeZone = response.ClientUpdatedTimeZone,
                        FieldReferenceId = Guid.Parse(response.DataCollectorFieldReferenceID),
                        SectionInstanceId = sectionInstanceID,
                        DateValue = DateTime.ParseExact(response.SubmissionValue, "s", System.Globalization.CultureInfo.InvariantCulture)
                    };

                // Time values use the same "s" pattern. They are then passed through
                // DateTimeHelper.ToUTCTime with the answer's own ClientUpdatedTimeZone before
                // sending.
                case DataCollectorControlType.Time:
                    // Just return null if it has no value. This should be the case when
                    // a response is loaded but not touched, so it doesnt get anything saved in the database
                    if (string.IsNullOrEmpty(response.SubmissionValue))
                    {
                        return null;
                    }

                    return new Models.API.RequestModel.TimeFormResponseInsertUpdateRequestModel
                    {
                        ClientUpdatedTimeStamp = response.ClientUpdatedTimeStamp,
                        TimeZone = response.ClientUpdatedTimeZone,
                        FieldReferenceId = Guid.Parse(response.DataCollectorFieldReferenceID),
                        SectionInstanceId = sectionInstanceID,
                        TimeValue = DateTimeHelper.ToUTCTime(DateTime.ParseExact(response.SubmissionValue, "s", System.Globalization.CultureInfo.InvariantCulture), response.ClientUpdatedTimeZone)
                    };

                // Date-and-time values take the same route as Time: parsed from "s" and passed
                // through ToUTCTime with the stored zone.
                case DataCollectorControlType.DateAndTime:
                    // Just return null if it has no value. This should be the case when
                    // a response is loaded but not touched, so it doesnt get anything saved in the database
                    if (string.IsNullOrEmpty(response.SubmissionValue))
                    {
                        return null;
                    }

                    return new Models.API.RequestModel.DateTimeFormResponseInsertUpdateRequestModel
                    {
                        ClientUpdatedTimeStamp = response.ClientUpdatedTimeStamp,
                        TimeZone = response.ClientUpdatedTimeZone,
                        FieldReferenceId = Guid.Parse(response.DataCollectorFieldReferenceID),
                        SectionInstanceId = sectionInstanceID,
                        DateTimeValue = DateTimeHelper.ToUTCTime(DateTime.ParseExact(response.SubmissionValue, "s", System.Globalization.CultureInfo.InvariantCulture), response.ClientUpdatedTimeZone)
                    };

                // Single-select answers are stored as one encoded string, which
                // FieldValueConversion splits into the option reference and the option value. This
                // case and the global data field case are the only ones that forward linked-app
                // submission references.
                case DataCollectorControlType.SingleSelect:
                    // Just return null if it has no value. This should be the case when
                    // a response is loaded but not touched, so it doesnt get anything saved in the database
                    if (string.IsNullOrEmpty(response.SubmissionValue))
                    {
                        return null;
                    }
                    return new Models.API.RequestModel.SingleOptionFormResponseInsertUpdateRequestModel
                    {
                        ClientUpdatedTimeStamp = response.ClientUpdatedTimeStamp,
                        TimeZone = response.ClientUpdatedTimeZone,
                        FieldReferenceId = Guid.Parse(response.DataCollectorFieldReferenceID),
                        SectionInstanceId = sectionInstanceID,
                        OptionReferenceId = FieldValueConversion.OptionReferenceFromString(response.SubmissionValue),
                        OptionValue = FieldValueConversion.OptionValueFromString(response.SubmissionValue),
                        LinkedAppSubmissionStaticReferences = response.LinkedAppSubmissionStaticReferences
                    };

                // Multi-select sends two lists decoded from the same stored string: every selected
                // option reference and every option value.
                case DataCollectorControlType.MultiSelect:
                    // Just return null if it has no value. This should be the case when
                    // a response is loaded but not touched, so it doesnt get anything saved in the database
                    if (string.IsNullOrEmpty(response.SubmissionValue))
                    {
                        return null;
                    }
                    return new Models.API.RequestModel.MultipleOptionFormResponseInsertUpdateRequestModel
                    {
                        ClientUpdatedTimeStamp = response.ClientUpdatedTimeStamp,
                        TimeZone = response.ClientUpdatedTimeZone,
                        FieldReferenceId = Guid.Parse(response.DataCollectorFieldReferenceID),
                        SectionInstanceId = sectionInstanceID,
                        OptionReferenceIds = FieldValueConversion.AllOptionReferencesFromString(response.SubmissionValue),
                        Options = FieldValueConversion.AllOptionsFromString(response.SubmissionValue)
                    };

                // Photo answers depend on NumberOfMedia, not SubmissionValue. DeletedMedia is a
                // semicolon-separated list of media GUIDs, so "A;B" becomes two IDs. Every piece,
                // including an empty one, goes through Guid.Parse, so the list must hold no empty
                // entries.
                case DataCollectorControlType.Photo:
                    // Need to make sure photos are synchronised before a submission is created
                    if (response.NumberOfMedia == 0)
                    {
                        return null;
                    }

                    return new Models.API.RequestModel.PhotoFormResponseInsertUpdateRequestModel
                    {
                        ClientUpdatedTimeStamp = response.ClientUpdatedTimeStamp,
                        TimeZone = response.ClientUpdatedTimeZone,
                        FieldReferenceId = Guid.Parse(response.DataCollectorFieldReferenceID),
                        SectionInstanceId = sectionInstanceID,
                        DeletedPhotoReferenceIds = string.IsNullOrEmpty(response.DeletedMedia) ? null : response.DeletedMedia.Split(';').Select(m => Guid.Parse(m)).ToList(),
                        PhotoCount = response.NumberOfMedia
                    };

                // Notes send the stored text unchanged, just as Text does.
                case DataCollectorControlType.Notes:
                    // Just return null if it has no value. This should be the case when
                    // a response is loaded but not touched, so it doesnt get anything saved in the database
                    if (string.IsNullOrEmpty(response.SubmissionValue))
                    {
                        return null;
                    }

                    return new Models.API.RequestModel.NoteFormResponseInsertUpdateRequestModel
                    {
                        ClientUpdatedTimeStamp = response.ClientUpdatedTimeStamp,
                        TimeZone = response.ClientUpdatedTimeZone,
                        FieldReferenceId = Guid.Parse(response.DataCollectorFieldReferenceID),
                        SectionInstanceId = sectionInstanceID,
                        NoteValue = response.SubmissionValue
                    };

                // Number, currency and calculation values are parsed with the invariant culture. A
                // stored "12.5" is therefore read as twelve and a half on every device, whatever
                // its locale. A non-numeric string throws FormatException.
                case DataCollectorControlType.Number:
                    // Just return null if it has no value. This should be the case when
                    // a response is loaded but not touched, so it doesnt get anything saved in the database
                    if (string.IsNullOrEmpty(response.SubmissionValue))
                    {
                        return null;
                    }

                    return new Models.API.RequestModel.NumberFormRepsonseInsertUpdateRequestModel
                    {
                        ClientUpdatedTimeStamp = response.ClientUpdatedTimeStamp,
                        TimeZone = response.ClientUpdatedTimeZone,
                        FieldReferenceId = Guid.Parse(response.DataCollectorFieldReferenceID),
                        SectionInstanceId = sectionInstanceID,
                        NumberValue = decimal.Parse(response.SubmissionValue, System.Globalization.CultureInfo.InvariantCulture) 
                    };

                // Currency follows the same invariant parse as Number, into CurrencyValue.
                case DataCollectorControlType.Currency:
                    // Just return null if it has no value. This should be the case when
                    // a response is loaded but not touched, so it doesnt get anything saved in the database
                    if (string.IsNullOrEmpty(response.SubmissionValue))
                    {
                        return null;
                    }

                    return new Models.API.RequestModel.CurrencyFormResponseInsertUpdateRequestModel
                    {
                        ClientUpdatedTimeStamp = response.ClientUpdatedTimeStamp,
                        TimeZone = response.ClientUpdatedTimeZone,
                        FieldReferenceId = Guid.Parse(response.DataCollectorFieldReferenceID),
                        SectionInstanceId = sectionInstanceID,
                        CurrencyValue = decimal.Parse(response.SubmissionValue, System.Globalization.CultureInfo.InvariantCulture)
                    };

                // A signature request carries the first stored media's file name with IsSignature
                // set to true, rather than a media count.
                case DataCollectorControlType.Signature:
                    // Need to make sure signature are synchronised before a submission is created
                    if (response.NumberOfMedia == 0)
                    {
                        return null;
                    }

                    return new Models.API.RequestModel.SignatureFormResponseInsertUpdateRequestModel
                    {
                        ClientUpdatedTimeStamp = response.ClientUpdatedTimeStamp,
                        TimeZone = response.ClientUpdatedTimeZone,
                        FieldReferenceId = Guid.Parse(response.DataCollectorFieldReferenceID),
                        SectionInstanceId = sectionInstanceID,
                        FileName = response.FirstMediaFileName,
                        IsSignature = true
                    };

                // The location string is decoded into latitude and longitude. .Value throws
                // InvalidOperationException if FieldValueConversion returns null for either part.
                case DataCollectorControlType.Location:
                    // Just return null if it has no value. This should be the case when
                    // a response is loaded but not touched, so it doesnt get anything saved in the database
                    if (string.IsNullOrEmpty(response.SubmissionValue))
                    {
                        return null;
                    }

                    return new Models.API.RequestModel.LocationFormResponseInsertUpdateRequestModel
                    {
                        ClientUpdatedTimeStamp = response.ClientUpdatedTimeStamp,
                        TimeZone = response.ClientUpdatedTimeZone,
                        FieldReferenceId = Guid.Parse(response.DataCollectorFieldReferenceID),
                        SectionInstanceId = sectionInstanceID,
                        LatitudeValue = FieldValueConversion.LatitudeFromString(response.SubmissionValue).Value,
                        LongitudeValue = FieldValueConversion.LongitudeFromString(response.SubmissionValue).Value
                    };

                // Global data field answers decode like multi-select into reference and option
                // lists. They also carry the linked-app references under the global-data-field
                // property name.
                case DataCollectorControlType.GlobalDataField:
                    // Just return null if it has no value. This should be the case when
                    // a response is loaded but not touched, so it doesnt get anything saved in the database
                    if (string.IsNullOrEmpty(response.SubmissionValue))
                    {
                        return null;
                    }

                    return new Models.API.RequestModel.GlobalDataFieldOptionFormResponseInsertUpdateRequestModel
                    {
                        ClientUpdatedTimeStamp = response.ClientUpdatedTimeStamp,
                        TimeZone = response.ClientUpdatedTimeZone,
                        FieldReferenceId = Guid.Parse(response.DataCollectorFieldReferenceID),
                        SectionInstanceId = sectionInstanceID,
                        GlobalDataFieldOptionReferenceIds = FieldValueConversion.AllOptionReferencesFromString(response.SubmissionValue),
                        GlobalDataFieldOptions = FieldValueConversion.AllOptionsFromString(response.SubmissionValue),
                        GlobalDataFieldLinkedAppSubmissionStaticReferences = response.LinkedAppSubmissionStaticReferences
                    };

                // The stored value is a serialised timer object, which is deserialised and its
                // parts copied. TimerStarted must have a value or .Value throws. Duration,
                // completion and GPS coordinates pass through as they are.
                case DataCollectorControlType.Timer:
                    // Just return null if it has no value. This should be the case when
                    // a response is loaded but not touched, so it doesnt get anything saved in the database
                    if (string.IsNullOrEmpty(response.SubmissionValue))
                    {
                        return null;
                    }

                    TimerValue timerValue = Timers.TimerValueHelper.DeserialiseTimerValue(response.SubmissionValue);

                    return new Models.API.RequestModel.TimerFormResponseInsertUpdateRequestModel
                    {
                        ClientUpdatedTimeStamp = response.ClientUpdatedTimeStamp,
                        TimeZone = response.ClientUpdatedTimeZone,
                        FieldReferenceId = Guid.Parse(response.DataCollectorFieldReferenceID),
                        SectionInstanceId = sectionInstanceID,
                        // Convert back from C# object
                        TimerStarted = timerValue.TimerStarted.Value,
                        DurationInSeconds = timerValue.DurationInSeconds,
                        TimerCompleted = timerValue.TimerCompleted,
                        // GPS
                        Latitude = timerValue.Latitude,
                        Longitude = timerValue.Longitude
                    };

                // The stored calculation result is parsed as a decimal like Number; this method
                // does not recompute the calculation.
                case DataCollectorControlType.Calculation:
                    // Just return null if it has no value. This should be the case when
                    // a response is loaded but not touched, so it doesnt get anything saved in the database
                    if (string.IsNullOrEmpty(response.SubmissionValue))
                    {
                        return null;
                    }

                    return new Models.API.RequestModel.CalculationFormResponseInsertUpdateRequestModel
                    {
                        ClientUpdatedTimeStamp = response.ClientUpdatedTimeStamp,
                        TimeZone = response.ClientUpdatedTimeZone,
                        FieldReferenceId = Guid.Parse(response.DataCollectorFieldReferenceID),
                        SectionInstanceId = sectionInstanceID,
                        CalculationValue = decimal.Parse(response.SubmissionValue, System.Globalization.CultureInfo.InvariantCulture)
                    };

                // A set-value answer is decoded like a single-select, into one option reference
                // and its value.
                case DataCollectorControlType.SetValue:
                    // Just return null if it has no value. This should be the case when
                    // a response is loaded but not touched, so it doesnt get anything saved in the database
                    if (string.IsNullOrEmpty(response.SubmissionValue))
                    {
                        return null;
                    }

                    return new Models.API.RequestModel.SetValueFormResponseInsertUpdateRequestModel
                    {
                        ClientUpdatedTimeStamp = response.ClientUpdatedTimeStamp,
                        TimeZone = response.ClientUpdatedTimeZone,
                        FieldReferenceId = Guid.Parse(response.DataCollectorFieldReferenceID),
                        SectionInstanceId = sectionInstanceID,
                        SetValueOptionReferenceId = FieldValueConversion.OptionReferenceFromString(response.SubmissionValue),
                        SetValueOptionValue = FieldValueConversion.OptionValueFromString(response.SubmissionValue)
                    };

                // Date calculation results are sent as the stored string, without parsing or zone
                // conversion.
                case DataCollectorControlType.DateCalculation:
                    // Just return null if it has no value. This should be the case when
                    // a response is loaded but not touched, so it doesnt get anything saved in the database
                    if (string.IsNullOrEmpty(response.SubmissionValue))
                    {
                        return null;
                    }

                    return new Models.API.RequestModel.DateCalculationFormResponseInsertUpdateRequestModel
                    {
                        ClientUpdatedTimeStamp = response.ClientUpdatedTimeStamp,
                        TimeZone = response.ClientUpdatedTimeZone,
                        FieldReferenceId = Guid.Parse(response.DataCollectorFieldReferenceID),
                        SectionInstanceId = sectionInstanceID,
                        Value = response.SubmissionValue
                    };

                // Video answers, like photos, are skipped when no media is stored. Otherwise they
                // send only the first media's file name.
                case DataCollectorControlType.Video:
                    if (response.NumberOfMedia == 0)
                    {
                        return null;
                    }

                    return new Models.API.RequestModel.VideoFormResponseInsertUpdateRequestModel
                    {
                        ClientUpdatedTimeStamp = response.ClientUpdatedTimeStamp,
                        TimeZone = response.ClientUpdatedTimeZone,
                        FieldReferenceId = Guid.Parse(response.DataCollectorFieldReferenceID),
                        SectionInstanceId = sectionInstanceID,
                        VideoFileName = response.FirstMediaFileName
                    };
                // Any control type not listed above produces no request, so the submission
                // builders leave it out of FormResponses.
                default:
                    return null;
            }
        }

        // DataCollector Submission Media
        public static Models.API.RequestModel.FormMediaUploadRequestModel ToAPIRequest(Models.Database.Extensions.DataCollectorSubmissionMedia media, byte[] data)
        {
            if (media == null)
            {
                return null;
            }

            // Builds the upload request for one stored media file together with its bytes. The
            // extension is cut at the last dot, so "photo.site.jpg" becomes "photo.site". A name
            // with no dot makes LastIndexOf return -1, and Remove then throws. Latitude, Longitude
            // and CreatedTimeStamp must be set for .Value, and both references must parse as
            // GUIDs. The MIME type is looked up from the lower-cased suffix.
            var formMediaUploadRequest = new Models.API.RequestModel.FormMediaUploadRequestModel
                {
                    FieldReferenceId = Guid.Parse(media.DataCollectorFieldReferenceID),
                    FormSubmissionReferenceId = Guid.Parse(media.DataCollectorSubmissionReferenceID),
                    FileName = media.FileName.Remove(media.FileName.LastIndexOf(".")), // Remove the file extension
                    Suffix = media.Suffix,
                    Latitude = media.Latitude.Value,
                    Longitude = media.Longitude.Value,
                    CreatedTimeStamp = media.CreatedTimeStamp.Value,
                    MimeType = MimeTypeHelper.GetMimeType(media.Suffix.ToLower()),
                    Content = data,
                    // New Media
                    IsOneToManySubmission = media.IsOneToManySubmission,
                    SortOrder = media.SortOrder,
                    Comments = media.Comments
                };

            Guid sectionInstanceIDAsGuid;

            // SectionInstanceId is assigned after construction, and only when the stored value
            // parses as a GUID. Otherwise the property is left unset.
            if(Guid.TryParse(media.SectionInstanceID, out sectionInstanceIDAsGuid))
            {
                formMediaUploadRequest.SectionInstanceId = sectionInstanceIDAsGuid;
            }


            return formMediaUploadRequest;
        }

        public static Models.API.RequestModel.FormMediaUpdateRequestModel ToAPIRequest_Update(Models.Database.Extensions.DataCollectorSubmissionMedia media)
        {
            if (media == null)
            {
                return null;
            }

            // Metadata-only update for media already on the server, identified by the submission's
            // numeric ID and the parsed media reference. It sends only sort order, comments and
            // the one-to-many flag, with no file content.
            return new Models.API.RequestModel.FormMediaUpdateRequestModel
            {
                FormSubmissionId = media.DataCollectorSubmissionID,
                FormMediaReferenceId = Guid.Parse(media.FormMediaReferenceId),
                IsOneToManySubmission = media.IsOneToManySubmission,
                SortOrder = media.SortOrder,
                Comments = media.Comments
            };
        }

        // Submission
        public static Models.API.RequestModel.FormSubmissionInsertRequestModel ToAPIRequest_New(Models.Database.DataCollectorSubmission submission, IEnumerable<Models.Database.Extensions.DataCollectorSubmissionField> responses, IEnumerable<Models.Database.DataCollectorSubmissionRepeatedSection> repeatedSections)
        {
            // Just return null if it has no value. This should be the case when
            // a task is edited but the user doesn't go ahead with the assignment.
            if (submission == null)
            {
                return null;
            }

            // Builds the create request for a submission. Every answer goes through the per-field
            // ToAPIRequest and null results are dropped, so empty or untouched fields are not
            // sent. responses and repeatedSections must be non-null. ClientUploadedTimeZone is the
            // device zone at build time. Assignment fields are filled only when IsM2M is set, and
            // AssignedTimeZone is then the current device zone rather than a stored one.
            return new Models.API.RequestModel.FormSubmissionInsertRequestModel
            {
                FormId = submission.DataCollectorID,
                FormVersion = submission.DataCollectorVersion,
                ClientCreatedTimeStamp = submission.ClientCreatedTimeStamp,
                ClientCreatedTimeZone = submission.ClientCreatedTimeZone,
                ClientCompletedTimeStamp = submission.ClientCompletedTimeStamp,
                ClientCompletedTimeZone = submission.ClientCompletedTimeZone,
                ClientUploadedTimeZone = DateTimeHelper.GetCurrentTimeZone(),
                ClientReferenceId = Guid.Parse(submission.DataCollectorSubmissionReferenceID),
                RepeatedSections = ToAPIRequest(repeatedSections),
                FormResponses = responses.Select(r => ToAPIRequest(r)).Where(r => r != null).ToList(),
                // New Metadata
                FileFromSiteDocumentDistributorId = submission.SelectedFileFromSiteAppID,
                FileFromSiteSubmissionVersion = submission.FileFromSiteSubmissionVersion,
                // Task module submission fields
                AssignedTo = !submission.IsM2M ? (int?)null : submission.AssignedTo,
                AssignedToName = !submission.IsM2M ? null : submission.AssignedToName,
                AssignedTimeStamp = !submission.IsM2M ? (DateTimeOffset?)null : (DateTimeOffset?)submission.AssignedToTimeStamp,
                AssignedTimeZone = !submission.IsM2M ? null : DateTimeHelper.GetCurrentTimeZone(),
                IsM2M = submission.IsM2M,
                IsOneToManySubmission = submission.IsOneToManySubmission,
                // Linked Apps / Folder Navigation
                IsLinkedAppChild = submission.IsLinkedAppChild,
                LinkedAppParentSubmissionStaticReferenceId = submission.LinkedAppParentSubmissionStaticReferenceId,
                FormSubmissionStaticReferenceId = submission.FormSubmissionStaticReferenceId
            };
        }

        public static Models.API.RequestModel.FormSubmissionUpdateRequestModel ToAPIRequest_Update(Models.Database.DataCollectorSubmission submission, IEnumerable<Models.Database.Extensions.DataCollectorSubmissionField> responses, IEnumerable<Models.Database.DataCollectorSubmissionRepeatedSection> repeatedSections)
        {
            // Just return null if it has no value. This should be the case when
            // a task is edited but the user doesn't go ahead with the assignment.
            if (submission == null)
            {
                return null;
            }

            // Update request for a submission identified by DataCollectorSubmissionID.
            // ClientModifiedTimeStamp must have a value. The cast turns the DateTime into a
            // DateTimeOffset using its Kind: the local offset for Local or Unspecified, zero for
            // Utc. Answers, repeated sections and the IsM2M rules work as in ToAPIRequest_New.
            // This request also sends revision number, submitted stamp, draft-after-submission
            // flag and the submission reference.
            return new Models.API.RequestModel.FormSubmissionUpdateRequestModel
            {
                FormSubmissionId = submission.DataCollectorSubmissionID,
                ClientModifiedTimeStamp = (DateTimeOffset)submission.ClientModifiedTimeStamp.Value,
                ClientModifiedTimeZone = submission.ClientModifiedTimeZone,
                ClientCompletedTimeStamp = submission.ClientCompletedTimeStamp,
                ClientCompletedTimeZone = submission.ClientCompletedTimeZone,
                ClientUploadedTimeZone = DateTimeHelper.GetCurrentTimeZone(),
                FormVersion = submission.DataCollectorVersion,
                // Client Reference Id will be null if creation was lost, so we have to create a new one.
                // This is important for the update when reassigning a submission that has been lost and reassigned.
                ClientReferenceId = string.IsNullOrEmpty(submission.ClientReferenceId) ? Guid.Parse(submission.DataCollectorSubmissionReferenceID) : Guid.Parse(submission.ClientReferenceId),
                RepeatedSections = ToAPIRequest(repeatedSections),
                FormResponses = responses.Select(r => ToAPIRequest(r)).Where(r => r != null).ToList(),
                // New Metadata
                FileFromSiteDocumentDistributorId = submission.SelectedFileFromSiteAppID,
                FileFromSiteSubmissionVersion = submission.FileFromSiteSubmissionVersion,
                FormSubmissionReferenceId = submission.DataCollectorSubmissionReferenceID,
                // Task module submission fields
                AssignedTo = !submission.IsM2M ? (int?)null : submission.AssignedTo,
                AssignedToName = !submission.IsM2M ? null : submission.AssignedToName,
                AssignedTimeStamp = !submission.IsM2M ? (DateTimeOffset?)null : (DateTimeOffset?)submission.AssignedToTimeStamp,
                AssignedTimeZone = !submission.IsM2M ? null : DateTimeHelper.GetCurrentTimeZone(),
                RevisionNumber = submission.RevisionNumber,
                IsM2M = submission.IsM2M,
                ClientSubmittedTimeStamp = submission.ClientSubmittedTimeStamp,
                ClientSubmittedTimeZone = submission.ClientSubmittedTimeZone,
                IsDraftAfterSubmission = submission.IsServerSideDraftAfterSubmission,
                IsOneToManySubmission = submission.IsOneToManySubmission
            };
        }

        // Repeated Sections

        public static List<Models.API.RequestModel.RepeatedSectionInsertUpdateRequestModel> ToAPIRequest(IEnumerable<DataCollectorSubmissionRepeatedSection> repeatedSections)
        {
            // Maps every repeated section row to a request, parsing both stored IDs as GUIDs;
            // OrderIndex becomes RepeatedSectionIndex. There is no null check, so a null sequence
            // throws ArgumentNullException, while an empty one gives an empty list.
            return repeatedSections.Select(s => new Models.API.RequestModel.RepeatedSectionInsertUpdateRequestModel
                {
                    SectionReferenceId = Guid.Parse(s.DataCollectorSectionReferenceID),
                    SectionInstanceId = Guid.Parse(s.DataCollectorSubmissionSectionInstanceID),
                    RepeatedSectionIndex = s.OrderIndex
                }).ToList();
        }


        // Document

        public static Models.API.RequestModel.DocumentUploadRequestModel ToAPIRequest(Models.Database.DocumentDistributorDocument document, byte[] data, int documentDistributorId, string documentDistributorReferenceId)
        {
            // Builds an upload for a document row with its bytes. The distributor, folder and
            // document references are parsed with new Guid, which throws FormatException on a
            // malformed string. The numeric distributor ID and the distributor reference come from
            // the caller, not the row. The MIME type is looked up from the lower-cased suffix, as
            // for media uploads.
            return new Models.API.RequestModel.DocumentUploadRequestModel
                {
                    DocumentDistributorReferenceId = new Guid(documentDistributorReferenceId),
                    FolderReferenceId = new Guid(document.DocumentDistributorFolderReferenceId),
                    DocumentDistributorId = documentDistributorId,
                    Author = document.Author,
                    Name = document.Name,
                    ReferenceId = new Guid(document.DocumentReferenceID),
                    Suffix = document.Suffix,
                    Version = document.Version,
                    ValidFrom = document.ValidFrom,
                    ValidTo = document.ValidTo,
                    Content = data,
                    MimeType = MimeTypeHelper.GetMimeType(document.Suffix.ToLower()),
                    FileName = document.FileName
                };
        }

        #endregion
        #endregion
    }
}
