/*
 * Stores the signed-in user's profile and the identifiers from several sign-in providers in the
 * ISettings store; string fields default to empty when no value is stored. Birthday is stored as
 * ticks, and a missing key means null. GetUserIdentifier returns the first non-blank identifier in
 * a fixed order, and Logout blanks the profile fields. FirstTimeInApp lives in the same store but
 * is left alone by Logout.
 */
using System;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Xamarin.Forms.Internals;

namespace LandeVel.Models
{
  /// <summary>
  /// This is the Settings static class that can be used in your Core solution or in any
  /// of your client applications. All settings are laid out the same exact way with getters
  /// and setters. 
  /// </summary>
  [Preserve(AllMembers = true)]
  public static class User
  {
        /// <summary>
        /// Null until Instance is first read or assigned.
        /// </summary>
        private static ISettings userSettings;

        /// <summary>
        /// Settings instance
        /// </summary>
        public static ISettings Instance
        {
            // Resolved lazily from CrossSettings.Current unless a value was assigned first.
            get => userSettings ?? (userSettings = CrossSettings.Current);
            set => userSettings = value;
        }

        #region User models
        public static string IdentIdentifier
        {
            // An empty result means no identifier is stored; GetUserIdentifier treats whitespace
            // the same way.
            get => Instance.GetValueOrDefault(nameof(IdentIdentifier), string.Empty);
            set => Instance.AddOrUpdateValue(nameof(IdentIdentifier), value);
        }

        public static string IdentEmail
        {
            get => Instance.GetValueOrDefault(nameof(IdentEmail), string.Empty);
            set => Instance.AddOrUpdateValue(nameof(IdentEmail), value);
        }

        public static string ImageProfile
        {
            get => Instance.GetValueOrDefault(nameof(ImageProfile), string.Empty);
            set => Instance.AddOrUpdateValue(nameof(ImageProfile), value);
        }

        public static string GoogleIdToken
        {
            // Stored as a plain string setting; Logout blanks it along with the Google identifier
            // and email.
            get => Instance.GetValueOrDefault(nameof(GoogleIdToken), string.Empty);
            set => Instance.AddOrUpdateValue(nameof(GoogleIdToken), value);
        }

        public static string GoogleIdentifier
        {
            get => Instance.GetValueOrDefault(nameof(GoogleIdentifier), string.Empty);
            set => Instance.AddOrUpdateValue(nameof(GoogleIdentifier), value);
        }

        public static string GoogleEmail
        {
            get => Instance.GetValueOrDefault(nameof(GoogleEmail), string.Empty);
            set => Instance.AddOrUpdateValue(nameof(GoogleEmail), value);
        }

        public static string LinkedinIdentifier
        {
            get => Instance.GetValueOrDefault(nameof(LinkedinIdentifier), string.Empty);
            set => Instance.AddOrUpdateValue(nameof(LinkedinIdentifier), value);
        }

        public static string LinkedinEmail
        {
            get => Instance.GetValueOrDefault(nameof(LinkedinEmail), string.Empty);
            set => Instance.AddOrUpdateValue(nameof(LinkedinEmail), value);
        }

        public static string AppleIdentifier
        {
            get => Instance.GetValueOrDefault(nameof(AppleIdentifier), string.Empty);
            set => Instance.AddOrUpdateValue(nameof(AppleIdentifier), value);
        }

        public static string AppleEmail
        {
            get => Instance.GetValueOrDefault(nameof(AppleEmail), string.Empty);
            set => Instance.AddOrUpdateValue(nameof(AppleEmail), value);
        }

        public static string Name
        {
            get => Instance.GetValueOrDefault(nameof(Name), string.Empty);
            set => Instance.AddOrUpdateValue(nameof(Name), value);
        }

        public static string MobileNumber
        {
            get => Instance.GetValueOrDefault(nameof(MobileNumber), string.Empty);
            set => Instance.AddOrUpdateValue(nameof(MobileNumber), value);
        }

        public static string PhoneNumber
        {
            get => Instance.GetValueOrDefault(nameof(PhoneNumber), string.Empty);
            set => Instance.AddOrUpdateValue(nameof(PhoneNumber), value);
        }

        public static DateTime? Birthday
        {
            // Rebuilt from raw ticks, so the result always has DateTimeKind.Unspecified, whatever
            // Kind the stored value had.
            get => Instance.Contains(nameof(Birthday)) ? new DateTime(Instance.GetValueOrDefault(nameof(Birthday), 0L)) : (DateTime?) null;
            set
            {
                // Null removes the key entirely instead of storing 0, which keeps "absent"
                // distinct from the minimum date.
                if (!value.HasValue)
                    Instance.Remove(nameof(Birthday));
                else
                    Instance.AddOrUpdateValue(nameof(Birthday), value.Value.Ticks);
            }
        }

        public static string CompanyName
        {
            get => Instance.GetValueOrDefault(nameof(CompanyName), string.Empty);
            set => Instance.AddOrUpdateValue(nameof(CompanyName), value);
        }

        public static string CompanyPhoneNumber
        {
            get => Instance.GetValueOrDefault(nameof(CompanyPhoneNumber), string.Empty);
            set => Instance.AddOrUpdateValue(nameof(CompanyPhoneNumber), value);
        }
    #endregion

    public static bool FirstTimeInApp
    {
        // Reads as true until set; Logout leaves it unchanged.
        get => Instance.GetValueOrDefault(nameof(FirstTimeInApp), true);
        set => Instance.AddOrUpdateValue(nameof(FirstTimeInApp), value);
    }

    /// <summary>
    /// Order: Ident, Google, Linkedin, Apple. With Ident blank, Google "g1" and Apple "a1", the
    /// result is "g1". Whitespace-only values count as unset. If all four are blank, the result is
    /// "".
    /// </summary>
    public static string GetUserIdentifier()
        {
            if (!string.IsNullOrWhiteSpace(IdentIdentifier))
                return IdentIdentifier;

            if (!string.IsNullOrWhiteSpace(GoogleIdentifier))
                return GoogleIdentifier;

            if (!string.IsNullOrWhiteSpace(LinkedinIdentifier))
                return LinkedinIdentifier;

            if (!string.IsNullOrWhiteSpace(AppleIdentifier))
                return AppleIdentifier;

            return "";
        }

        /// <summary>
        /// Blanks every profile field. Birthday is set to null, which removes its key, so later
        /// reads return null.
        /// </summary>
        public static void Logout()
        {
            // Provider identifiers, emails, the Google token and the contact fields are all
            // blanked, so GetUserIdentifier returns "" afterwards.
            AppleEmail = "";
            AppleIdentifier = "";
            Birthday = null;
            CompanyName = "";
            CompanyPhoneNumber = "";
            GoogleEmail = "";
            GoogleIdentifier = "";
            GoogleIdToken = "";
            IdentEmail = "";
            IdentIdentifier = "";
            ImageProfile = "";
            LinkedinEmail = "";
            LinkedinIdentifier = "";
            MobileNumber = "";
            Name = "";
            PhoneNumber = "";
        }
  }
}
