/*
 * Carries the user's profile between app and API, with one identifier and e-mail pair for each
 * sign-in route and the preferences nested.
 */
using System;

namespace LandeVel.Dtos
{
    /// <summary>
    /// The user's profile as sent to and read from the API (user/save, user/getUser).
    /// </summary>
    public class UserDto
    {
        public string Name { get; set; }
        public string IdentIdentifier { get; set; }
        public string IdentEmail { get; set; }
        public string GoogleIdentifier { get; set; }
        public string GoogleEmail { get; set; }
        public string LinkedinIdentifier { get; set; }
        public string LinkedinEmail { get; set; }
        public string AppleIdentifier { get; set; }
        public string AppleEmail { get; set; }
        /// <summary>
        /// Nullable, so a profile without a birthday carries null.
        /// </summary>
        public DateTime? Birthday { get; set; }
        public string MobileNumber { get; set; }
        public string PhoneNumber { get; set; }
        public string CompanyName { get; set; }
        public string CompanyPhoneNumber { get; set; }
        /// <summary>
        /// Nested object; its post lists are hash strings, not collections.
        /// </summary>
        public UserPreferenceDto Preferences { get; set; }
    }
}
