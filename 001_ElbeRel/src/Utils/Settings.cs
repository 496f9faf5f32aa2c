/*
 * Persists the last login email and password, plus two flags, through the Plugin.Settings store,
 * with each static property reading or writing its own key on every access. Nothing is cached
 * here, so a read always goes to the store and returns the last value written there.
 */
using System.Collections.Generic;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace ElbeRel.Utils
{
    public static class Settings
    {
        /// <summary>
        /// Resolved on each use rather than stored, so every property works against whatever
        /// CrossSettings.Current returns at that moment.
        /// </summary>
        static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        #region Setting Constants

        private const string LastUsedEmailSettingsKey = "last_email_key";
        /// <summary>
        /// Returned for the email and password when their key has never been written.
        /// </summary>
        private static readonly string SettingsDefault = string.Empty;
        private const string LastUsedPasswordSettingsKey = "last_password_key";
        private const string LastUsedSaveLoginPasswordSettingsKey = "last_save_login_password_key";
        /// <summary>
        /// Changing any key string makes values stored under the old key unreachable, since reads
        /// then look under the new one.
        /// </summary>
        private const string LastUsedTermsOfUseSettingsKey = "last_terms_of_use";

        #endregion

        #region Properties

        public static string LastUsedEmail
        {
            get
            {
                return AppSettings.GetValueOrDefault(LastUsedEmailSettingsKey, SettingsDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(LastUsedEmailSettingsKey, value);
            }
        }

        public static string LastUsedPassword
        {
            get
            {
                return AppSettings.GetValueOrDefault(LastUsedPasswordSettingsKey, SettingsDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(LastUsedPasswordSettingsKey, value);
            }
        }

        public static bool LastUsedSaveLoginPassword
        {
            get
            {
                // Defaults to true, so before any write this reads as if saving the login were
                // already chosen.
                return AppSettings.GetValueOrDefault(LastUsedSaveLoginPasswordSettingsKey, true);
            }
            set
            {
                AppSettings.AddOrUpdateValue(LastUsedSaveLoginPasswordSettingsKey, value);
            }
        }

        public static bool LastUsedTermsOfUse
        {
            get
            {
                // Defaults to false and stays false until a caller writes true.
                return AppSettings.GetValueOrDefault(LastUsedTermsOfUseSettingsKey, false);
            }
            set
            {
                AppSettings.AddOrUpdateValue(LastUsedTermsOfUseSettingsKey, value);
            }
        }

        #endregion

    }
}
