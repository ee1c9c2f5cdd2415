/*
 * Holds app-wide settings and the signed-in user's details as static properties backed by MAUI
 * Preferences, so values survive app restarts and are shared by every caller. Each stored property
 * reads and writes one fixed preference key through the private typed helpers, which return null,
 * 0 or false for a key never written. The image size and quality figures are derived on each read
 * from the stored PhotoCompressionLevel. The API URL and key are looked up in the static
 * dictionaries by the stored UseAPI name, falling back to PRODUCTION. Setting LastSuccessfulLogin
 * also fills the separate user ID, name and token keys.
 */
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using MitaNex.Mobile.Models.Domain;
using System.Collections.Generic;
using System;

namespace MitaNex.Mobile.Helpers
{
    public class ApplicationVariable
    {
        /// <summary>
        /// Name used when no API choice is stored or the stored name has no URL entry; it must
        /// remain a key of AvailableAPIs, because the fallback lookup in APIUrl has no catch of its
        /// own.
        /// </summary>
        private static string DefaultAPI = "PRODUCTION";
        /// <summary>
        /// Maps each selectable API name to its base URL; UseAPI stores one of these names, and
        /// APIUrl resolves it here.
        /// </summary>
        public static Dictionary<string, string> AvailableAPIs = new Dictionary<string, string>() 
        { 
            {"DEV", "https://api-dev.example/v1.3" },
            { "DEV (COPY)", "https://api-dev-copy.example/v1.3" },
            {"STAGING", "https://api-staging.example/v1.3" },
            {"PRODUCTION", "https://api.example/v1.3" } 
        };
        /// <summary>
        /// Looked up by the same names as AvailableAPIs, but not every URL name has an entry here,
        /// so APIKey returns its fixed fallback for a name such as DEV (COPY).
        /// </summary>
        public static Dictionary<string, string> APIKeys = new Dictionary<string, string>()
        {
            {"DEV", "YOUR_DEV_API_KEY" },
            {"STAGING", "YOUR_DEV_API_KEY" },
            {"PRODUCTION", "YOUR_PRODUCTION_API_KEY" } 
        };

        #region "App Config Variables"

        /// <summary>
        /// The level is matched case-insensitively, and a null or unrecognised level gets the
        /// medium value, so "High" yields 100 and an unset level yields 50.
        /// </summary>
        public static int ImageCompressionQuality
        {
            get
            {
                switch (PhotoCompressionLevel?.ToLower())
                {
                    case "low":
                        return 1;
                    case "medium":
                        return 50;
                    case "high":
                        return 100;
                    default:
                        return 50;
                }
            }
        }

        /// <summary>
        /// This variable is used when photo source media is taken with the device camera.
        /// </summary>
        public static int ImageCustomPhotoSize
        {
            // Falls back to the medium value of 50 when PhotoCompressionLevel is null or is not
            // one of the three names.
            get
            {
                switch (PhotoCompressionLevel?.ToLower())
                {
                    case "low":
                        return 20;
                    case "medium":
                        return 50;
                    case "high":
                        return 80;
                    default:
                        return 50;
                }
            }
        }

        /// <summary>
        /// Largest width or height for an image, using the same level mapping, so a missing level
        /// behaves as medium and gives 2000.
        /// </summary>
        public static int ImageMaxWidthHeight
        {
            get
            {
                switch (PhotoCompressionLevel?.ToLower())
                {
                    case "low":
                        return 100;
                    case "medium":
                        return 2000;
                    case "high":
                        return 3000;
                    default:
                        return 2000;
                }
            }
        }

        #endregion
        #region "Application Current Property"
        /// <summary>
        /// Typed wrappers over Preferences.Default; a key never written reads back as null, 0 or
        /// false, which the properties below treat as unset.
        /// </summary>
        private static string GetApplicationCurrentPropertyString(string propertyKey)
        {
            return Preferences.Default.Get<string>(propertyKey, null);
        }

        private static int GetApplicationCurrentPropertyInteger(string propertyKey)
        {
            return Preferences.Default.Get<int>(propertyKey, 0);
        }

        private static bool GetApplicationCurrentPropertyBoolean(string propertyKey)
        {
            return Preferences.Default.Get<bool>(propertyKey, false);
        }

        private static void SetApplicationCurrentPropertyString(string propertyKey, string value)
        {
            Preferences.Default.Set<string>(propertyKey, value);
        }

        private static void SetApplicationCurrentPropertyInteger(string propertyKey, int value)
        {
            Preferences.Default.Set<int>(propertyKey, value);
        }

        private static void SetApplicationCurrentPropertyBoolean(string propertyKey, bool value)
        {
            Preferences.Default.Set<bool>(propertyKey, value);
        }
        #endregion
        #region "Current User Property"

        /// <summary>
        /// Clears only the login fields; the strings become empty rather than null, and LAST_LOGIN,
        /// the API choice and the other settings stay stored, so LastSuccessfulLogin still returns
        /// the previous user afterwards.
        /// </summary>
        public static void Reset()
        {
            CurrentUserID = 0;
            CurrentUserName = string.Empty;
            CurrentUserToken = string.Empty;
            UserDocumentReadMessage = string.Empty;
        }

        /// <summary>
        /// User ID of currently login user.
        /// </summary>
        public static int CurrentUserID
        {
            get
            {
                // Returns 0 when no user ID has been stored.
                return GetApplicationCurrentPropertyInteger("CurrentUserID");
            }
            set
            {
                SetApplicationCurrentPropertyInteger("CurrentUserID", value);
            }
        }

        /// <summary>
        /// UserName of currently login user.
        /// </summary>
        public static string CurrentUserName
        {
            get
            {
                return GetApplicationCurrentPropertyString("CURRENT_USER");
            }
            set
            {
                // Stored lowercased, so the getter never returns the original casing; a null value
                // stays null through the ?. call.
                SetApplicationCurrentPropertyString("CURRENT_USER", value?.ToLower());
            }
        }

        /// <summary>
        /// AccessToken of currently login user.
        /// </summary>
        public static string CurrentUserToken
        {
            get
            {
                return GetApplicationCurrentPropertyString("CURRENT_USER_TOKEN");
            }
            set { SetApplicationCurrentPropertyString("CURRENT_USER_TOKEN", value); }
        }

        /// <summary>
        /// Last logged-in user, kept as JSON under LAST_LOGIN; returns null when nothing has been
        /// stored.
        /// </summary>
        public static User LastSuccessfulLogin
        {
            get
            {
                var lastLoginJson = GetApplicationCurrentPropertyString("LAST_LOGIN");
                
                if (!string.IsNullOrEmpty(lastLoginJson))
                {
                    // A new object is deserialized on every read, so changes to the returned User
                    // are not saved unless it is assigned back.
                    return JsonConvert.DeserializeObject<User>(lastLoginJson);
                }
               
                return null;
            }
            set
            {
                // Also updates the separate ID, name and token keys so they match the saved login;
                // a null value stores ID 0 and a null name and token.
                CurrentUserID = value?.UserID ?? 0; 
                CurrentUserName = value?.UserName;
                CurrentUserToken = value?.UserToken;
                string json = JsonConvert.SerializeObject(value);
                SetApplicationCurrentPropertyString("LAST_LOGIN", json);
            }
        }

        public static string UserDocumentReadMessage
        {
            get
            {
                return GetApplicationCurrentPropertyString("USER_DOCUMENT_READ_MESSAGE");
            }
            set { SetApplicationCurrentPropertyString("USER_DOCUMENT_READ_MESSAGE", value); }
        }

        public static string PhotoCompressionLevel
        {
            get
            {
                // Null until set; the three image properties above read this value each time they
                // are accessed.
                return GetApplicationCurrentPropertyString("PHOTO_COMPRESSION_LEVEL");
            }
            set { SetApplicationCurrentPropertyString("PHOTO_COMPRESSION_LEVEL", value); }
        }

        public static int VideoMaxLengthInSeconds
        {
            get
            {
                // Returns 0 when never set.
                return GetApplicationCurrentPropertyInteger("Video_Max_Length_In_Seconds");
            }
            set { SetApplicationCurrentPropertyInteger("Video_Max_Length_In_Seconds", value); }
        }
        #endregion
        #region "App API"

        /// <summary>
        /// The API the application will target
        /// </summary>
        public static string UseAPI
        {
            get
            {
                var api = GetApplicationCurrentPropertyString("USE_API");

                // An empty string counts as no value, so a stored "" also falls back to
                // DefaultAPI.
                if (!string.IsNullOrEmpty(api))
                {
                    return api;
                }

                //fallback, until the user switches accounts or otherwise refreshes the base url
                return DefaultAPI;
            }
            set { SetApplicationCurrentPropertyString("USE_API", value); }
        }

        /// <summary>
        /// The API URL the application will use, dependant on $UseAPI
        /// </summary>
        public static string APIUrl
        {
            get
            {
                try
                {
                    // A stored name with no entry throws KeyNotFoundException, caught here to
                    // return the PRODUCTION URL instead.
                    return AvailableAPIs[UseAPI];
                }
                catch
                {
                    return AvailableAPIs[DefaultAPI];
                }
            }
        }

        public static string APIKey
        {
            get
            {
                try
                {
                    return APIKeys[UseAPI];
                }
                catch
                {
                    // Any failed lookup, such as DEV (COPY) which has no entry in APIKeys, returns
                    // this fixed value rather than throwing.
                    return "YOUR_DEV_API_KEY";
                }
            }
        }

        /// <summary>
        /// Appends "hidden" API names onto the Login Page
        /// </summary>
        public static string APIDisplayNameOnLoginPage
        {
            get
            {
                // Compares the exact stored name, so only PRODUCTION is hidden; for example,
                // STAGING is shown as "STAGING".
                if (UseAPI == "PRODUCTION")
                {
                    return string.Empty;
                }
                else
                {
                    return UseAPI;
                }
            }
        }

        public static bool DoNotShowWarningPdfVideoLink
        {
            get
            {
                // Reads false when never set.
                return GetApplicationCurrentPropertyBoolean("DoNotShowWarningPdfVideoLink");
            }
            set { SetApplicationCurrentPropertyBoolean("DoNotShowWarningPdfVideoLink", value); }
        }

        public static bool ShowMemoryUse
        {
            get
            {
                return GetApplicationCurrentPropertyBoolean("ShowMemoryUse");
            }
            set { SetApplicationCurrentPropertyBoolean("ShowMemoryUse", value); }
        }

        public static string AndroidTabletScreenOrientation
        {
            get
            {
                var value = GetApplicationCurrentPropertyString("AndroidTabletScreenOrientation");

                if (string.IsNullOrEmpty(value))
                {
                    value = "Landscape";
                    // A missing or empty value is replaced by Landscape and written back on first
                    // read, so later reads find it already stored.
                    SetApplicationCurrentPropertyString("AndroidTabletScreenOrientation", value);
                }
                return value;
            }
            set
            {
                SetApplicationCurrentPropertyString("AndroidTabletScreenOrientation", value);
            }
        }

        #endregion
    }
}
