// Stand-in for the QualiexAuth sign-in library (not served here): signs in whoever is named, with an identifier derived from the e-mail, so the same person gets the same account again.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace QualiexAuth
{
    public enum EEnvironmentType
    {
        Dev,
        Prod,
        Release
    }

    public class Token
    {
        public string AccessToken { get; set; }

        public string IdToken { get; set; }

        public string UserIdentifier { get; set; }

        public string UserEmail { get; set; }

        public string UserName { get; set; }
    }

    /// <summary>
    /// The credentials of the signed-in user.
    /// </summary>
    public static class Settings
    {
        public static string AccessToken { get; set; }

        public static string IdToken { get; set; }

        public static string UserIdentifier { get; set; }

        public static string Email { get; set; }

        public static string Name { get; set; }
    }

    public class AuthClient
    {
        public AuthClient(string companyIdentifier, string clientId, string redirectUrl, EEnvironmentType environmentType)
        {
        }

        /// <summary>
        /// Any non-empty password is accepted; the name is the e-mail's local part.
        /// </summary>
        public Task<Token> SignInAsync(string email, string password)
        {
            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password))
                return Task.FromResult<Token>(null);

            Console.WriteLine($"[sign-in] {email.Trim()}");
            return Task.FromResult(MakeToken("Ident", email, null));
        }

        public Task<Token> SignUpAsync(string name, string email, string password)
        {
            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password))
                return Task.FromResult<Token>(null);

            Console.WriteLine($"[sign-in] signed up {name.Trim()} {email.Trim()}");
            return Task.FromResult(MakeToken("Ident", email, name.Trim()));
        }

        /// <summary>
        /// The provider's ("Google" or "Linkedin") identity for that e-mail.
        /// </summary>
        public Task<Token> SignInWithProviderAsync(string provider, string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return Task.FromResult<Token>(null);

            Console.WriteLine($"[sign-in] {provider} {email.Trim()}");
            return Task.FromResult(MakeToken(provider, email, null));
        }

        private static Token MakeToken(string provider, string email, string name)
        {
            email = email.Trim().ToLowerInvariant();
            var identifier = Derive(provider.ToLowerInvariant() + ":" + email);
            return new Token
            {
                AccessToken = Derive("access:" + identifier).ToString("N"),
                IdToken = Derive("id:" + identifier).ToString("N"),
                UserIdentifier = identifier.ToString(),
                UserEmail = email,
                UserName = name ?? email.Split('@')[0]
            };
        }

        private static Guid Derive(string text)
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }
    }
}
