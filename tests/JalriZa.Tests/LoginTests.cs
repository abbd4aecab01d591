/*
 * Drives the credentials login on an app session. A good login reaches the welcome page, sets
 * Servito and stores the fiscal code, and the onboarding then leads to the home with the user's
 * name and prescriptions. A wrong password leaves the login page with a warning, also after a
 * first attempt refused because the fiscal code is not among the patients.
 */
using JalriZa;
using JalriZa.State;
using Xunit;

namespace JalriZa.Tests
{
    public class LoginTests
    {
        [Fact]
        public void CredentialsLoginGoesThroughOnboardingToTheHomeScreen()
        {
            using (var session = AppSession.AtLogin())
            {
                session.Do("tap Accedi con le credenziali", "tap accedi con Sanit",
                    "type Codice fiscale RSSMRA80A01H501U", "type Password Password1!", "wait 2000");
                Assert.Contains("== Benvenuto ==", session.Screen);
                Assert.True(AppState.Servito);
                // The fiscal code of the last login is kept encrypted in the shared allusers
                // group, not under the user's own code.
                Assert.Equal("RSSMRA80A01H501U", Store.GetEncrypted("previousCF", "allusers"));

                session.Do("tap Procedi", "wait 300", "tap Conferma", "wait 2000");
                var screen = session.Screen;
                Assert.Contains("== MasterPage ==", screen);
                Assert.Contains("Mario / Rossi", screen);
                Assert.Contains("Hai 1 ricetta / disponibile", screen);
            }
        }

        [Fact]
        public void WrongPasswordIsRefusedWithTheServicesMessage()
        {
            using (var session = AppSession.AtLogin())
            {
                session.Do("tap Accedi con le credenziali", "tap accedi con Sanit",
                    "type Codice fiscale RSSMRA80A01H501U", "type Password Sbagliata1!", "wait 2000");
                var screen = session.Screen;
                Assert.Contains("== SanitaLogin ==", screen);
                Assert.Contains("Attenzione", screen);
            }
        }

        [Fact]
        public void WrongPasswordAfterARefusedLoginIsRefused()
        {
            using (var session = AppSession.AtLogin())
            {
                // This account signs in but is not among the patients, so the first attempt is
                // refused with that message, and the second one on the same page uses another
                // fiscal code with a wrong password.
                session.Do("tap Accedi con le credenziali", "tap accedi con Sanit",
                    "type Codice fiscale ZNNPLA72C10F205K", "type Password Password6!", "wait 2000");
                Assert.Contains("non risulta tra gli assistiti", session.Screen);

                session.Do("tap OK", "type Codice fiscale RSSMRA80A01H501U", "type Password Sbagliata1!", "wait 2000");
                var screen = session.Screen;
                Assert.Contains("== SanitaLogin ==", screen);
                Assert.Contains("credenziali errate", screen);
                // The refused login leaves no stored password for the fiscal code.
                Assert.False(Store.ContainsKey("pwd", "RSSMRA80A01H501U"));
            }
        }
    }
}
