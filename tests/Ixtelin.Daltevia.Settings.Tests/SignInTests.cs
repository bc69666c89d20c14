/*
 * Exercises sign-in, registration, Terms-of-Service consent and log-out through DalteviaSettings
 * and Dialogs, against the accounts that MainStorage keeps in memory. The constructor runs before
 * each test and leaves nobody signed in and no remembered user. Register gives each test a fresh
 * account. RegisterWithConsent also records consent, so that a plain password sign-in can succeed.
 * The assembly-wide attribute turns off parallel runs, because these tests and the update tests
 * share static state such as the remembered login and the updater's lists.
 */
using System;
using System.Collections.Generic;
using Ixtelin.Daltevia.Common;
using Ixtelin.Storage;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixtelin.Daltevia.Settings.Tests
{
    public class SignInTests
    {
        /// <summary>
        /// Every account here is registered with this password, so a sign-in with any other string
        /// counts as a wrong password.
        /// </summary>
        private const string Password = "password1";

        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test.
        /// </summary>
        public SignInTests()
        {
            Dialogs.Logout();
            // Clears the remembered user and password; AutoLoginEnabled keeps its value, but with
            // no user TryAutoLogin finds no account.
            IxtelinLogins.ResetLastLogin();
        }

        private static string Register()
        {
            // A 32-digit hex GUID makes the address unique, so registration never meets an account
            // that an earlier test left behind.
            string email = Guid.NewGuid().ToString("N") + "@example.com";
            int status = 0;
            string message = string.Empty;
            Assert.True(DalteviaSettings.RegisterUser(email, Password, ref status, ref message));
            return email;
        }

        /// <summary>
        /// Gets a consent token and signs in with it, which marks the account as consented, then
        /// signs out, so the caller starts signed out with an account that LogMeIn accepts.
        /// </summary>
        private static string RegisterWithConsent()
        {
            string email = Register();
            List<string> readTokens = new List<string>();
            string consentToken = string.Empty, message = string.Empty, scope = string.Empty;
            Assert.True(DalteviaSettings.DalteviaGetIxtelinTOS("tos", ref readTokens, ref consentToken, ref message));
            Assert.True(DalteviaSettings.AuthenticateUserWithTOS(email, Password, consentToken, readTokens, ref message, ref scope));
            Dialogs.Logout();
            return email;
        }

        [Fact]
        public void LogMeIn_SignsInAccountThatConsented()
        {
            string email = RegisterWithConsent();
            string message = string.Empty, scope = string.Empty;

            Assert.True(DalteviaSettings.LogMeIn(email, Password, ref message, ref scope));
            Assert.Equal(email, DalteviaSettings.GetLoggedInUser(null));
        }

        [Fact]
        public void LogMeIn_WrongPasswordFailsWithCredentialsCode()
        {
            string email = RegisterWithConsent();
            string message = string.Empty, scope = string.Empty;

            // One wrong password raises the account's failed count but stays below the five that
            // lock it, so only the credentials code 4004 comes back as the message and no scope is
            // set.
            Assert.False(DalteviaSettings.LogMeIn(email, "wrongpassword", ref message, ref scope));
            Assert.Equal("4004", message);
            Assert.Equal(string.Empty, scope);
            Assert.Equal(string.Empty, DalteviaSettings.GetLoggedInUser(null));
        }

        [Fact]
        public void LogMeIn_WithoutConsentFailsWithScopeAndConsentMessage()
        {
            // Without consent, MainStorage answers TOSConsentRequired with the "tos" scope, so
            // LogMeIn fails even with the right password.
            string email = Register();
            string message = string.Empty, scope = string.Empty;

            Assert.False(DalteviaSettings.LogMeIn(email, Password, ref message, ref scope));
            Assert.False(string.IsNullOrEmpty(scope));
            // The login dialog switches on this text to open the consent dialog.
            Assert.Equal("User Consent required", message);
        }

        [Fact]
        public void ConsentTokens_SignInWithTermsOfService()
        {
            string email = Register();
            List<string> readTokens = new List<string>();
            string consentToken = string.Empty, message = string.Empty, scope = string.Empty;

            Assert.True(DalteviaSettings.DalteviaGetIxtelinTOS("tos", ref readTokens, ref consentToken, ref message));
            // The consent token is a new GUID string and the read tokens hold one "scope:GUID"
            // entry; AuthenticateUserWithTOS needs a token that MainStorage issued.
            Assert.NotEmpty(consentToken);
            Assert.NotEmpty(readTokens);
            Assert.True(DalteviaSettings.AuthenticateUserWithTOS(email, Password, consentToken, readTokens, ref message, ref scope));
            Assert.Equal(email, DalteviaSettings.GetLoggedInUser(null));
        }

        [Fact]
        public void ConsentTokens_EmptyScopeFailsAndKeepsTokens()
        {
            List<string> readTokens = new List<string>();
            string consentToken = string.Empty, message = string.Empty;

            // An empty scope gets an error message and no token, and the ref arguments keep the
            // values they came in with.
            Assert.False(DalteviaSettings.DalteviaGetIxtelinTOS(string.Empty, ref readTokens, ref consentToken, ref message));
            Assert.False(string.IsNullOrEmpty(message));
            Assert.Equal(string.Empty, consentToken);
            Assert.Empty(readTokens);
        }

        [Fact]
        public void RegisterUser_SameEmailTwiceFailsWithAlreadyRegistered()
        {
            string email = Register();
            int status = 0;
            string message = string.Empty;

            // The account store compares addresses without regard to case, so registering this
            // address again in any casing gives the already-registered code 4110.
            Assert.False(DalteviaSettings.RegisterUser(email, Password, ref status, ref message));
            Assert.Equal("4110", message);
        }

        [Fact]
        public void IxtelinLogin_RememberedLoginSignsInWithoutWindow()
        {
            string email = RegisterWithConsent();
            // Remembering the login with remember set to true enables auto login, so IxtelinLogin
            // is expected to sign this account in without showing the login window.
            IxtelinLogins.AddLogin(email, Password, true);

            Assert.True(Dialogs.IxtelinLogin());
            Assert.Equal(email, DalteviaSettings.GetLoggedInUser(null));
        }

        [Fact]
        public void Logout_LeavesNobodySignedInAndRefusesSurroundInstall()
        {
            string email = RegisterWithConsent();
            string message = string.Empty, scope = string.Empty;
            Assert.True(DalteviaSettings.LogMeIn(email, Password, ref message, ref scope));

            Dialogs.Logout();

            Assert.Equal(string.Empty, DalteviaSettings.GetLoggedInUser(null));
            // With nobody signed in, InstallSurround is expected to refuse.
            Assert.False(Dialogs.InstallSurround());
        }
    }
}
