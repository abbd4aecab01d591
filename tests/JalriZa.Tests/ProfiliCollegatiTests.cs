/*
 * One UI test signs in as a guardian, switches to a linked dependant through the PROFILI COLLEGATI
 * menu and back again. It checks the header text and AppState.CurrentCF, which follows whose data
 * is shown.
 */
using JalriZa.State;
using Xunit;

namespace JalriZa.Tests
{
    public class ProfiliCollegatiTests
    {
        [Fact]
        public void GuardianSwitchesToHisDependantAndBack()
        {
            using (var session = AppSession.LoggedIn("BNGCJQ64L89A959K", "Password2!"))
            {
                session.Do("tap closePopUp",
                    "tap ☰", "tap PROFILI COLLEGATI", "wait 500", "tap Luca Bianchi", "wait 2000");
                var screen = session.Screen;
                Assert.Contains("stai visualizzando il profilo di", screen);
                Assert.Contains("Luca / Bianchi", screen);
                Assert.Contains("Hai 1 ricetta / disponibile", screen);
                // CurrentCF now holds the dependant's fiscal code, not the login's.
                Assert.Equal("BNCLCU15C10F205W", AppState.CurrentCF);

                // Going back restores the guardian's own code in CurrentCF and removes the
                // "viewing the profile of" banner.
                session.Do("tap ☰", "tap TORNA AL TUO PROFILO", "wait 1000");
                screen = session.Screen;
                Assert.Contains("Laura / Bianchi", screen);
                Assert.DoesNotContain("stai visualizzando", screen);
                Assert.Equal("BNGCJQ64L89A959K", AppState.CurrentCF);
            }
        }
    }
}
