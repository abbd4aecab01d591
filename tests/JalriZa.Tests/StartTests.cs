/*
 * These tests cover startup and navigation. The first start has a two-step acceptance of the
 * privacy notice and the terms, stored once for all users, so a second start on the same data
 * folder goes straight to the login. HistoryManager keeps a back stack over the menu body. The
 * private minimum-version comparison is called by reflection on an App created without its
 * constructor.
 */
using System.Reflection;
using JalriZa;
using JalriZa.AllView;
using Xamarin.Forms;
using Xunit;

namespace JalriZa.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartShowsTheTermsAndAcceptingThemLeadsToLogin()
        {
            using (var session = new AppSession().Start())
            {
                Assert.Contains("== AccettazioneTermini ==", session.Screen);
                Assert.Contains("Informativa sulla privacy", session.Screen);

                session.Do("tap ACCETTA");
                Assert.Contains("Termini e condizioni", session.Screen);
                // After the first ACCETTA only the privacy screen is done. The acceptance flag is
                // written only after the second one.
                Assert.False(Store.ContainsKey("AccettazioneTermini_08", "allusers"));

                session.Do("tap ACCETTA");
                Assert.True(Store.Get<bool>("AccettazioneTermini_08", "allusers"));
                Assert.Contains("== Login ==", session.Screen);
                Assert.Contains("Entra con SPID", session.Screen);

                // A second start with the terms accepted goes straight to the login.
                using (var again = new AppSession(session.Folder).Start())
                {
                    Assert.Contains("== Login ==", again.Screen);
                }
            }
        }

        [Fact]
        public void HistoryManagerReturnsToThePushedViewsAndForgetsThemOnClear()
        {
            using (var session = AppSession.LoggedIn("RSRLWX43Y41X667P", "Password1!"))
            {
                var body = ((App)Application.Current).menuView.BodyAreaContentView;
                // Clearing first keeps entries pushed during the login out of the pops counted
                // below.
                HistoryManager.Clear();

                body.Content = new TerminiEPrivacy(1);
                HistoryManager.Push();
                body.Content = new TerminiEPrivacy(0);
                HistoryManager.Push();
                body.Content = new ContentView();
                HistoryManager.Push(); // a view without a configuration is not kept

                // The ContentView was never kept, so the first Pop restores TerminiEPrivacy(0),
                // whose first configuration value is "0".
                HistoryManager.Pop();
                Assert.Equal("0", ((TerminiEPrivacy)body.Content).GetConfiguration()[0]);
                HistoryManager.Pop();
                Assert.Equal("1", ((TerminiEPrivacy)body.Content).GetConfiguration()[0]);
                // After both pops the stack is empty.
                Assert.False(HistoryManager.HasElements());

                // Push records whatever the body holds now, here TerminiEPrivacy(1), which has a
                // configuration.
                HistoryManager.Push();
                Assert.True(HistoryManager.HasElements());
                HistoryManager.Clear();
                Assert.False(HistoryManager.HasElements());
            }
        }

        [Theory]
        [InlineData("1.2.3", "1.2.3", true)]
        [InlineData("1.10.0", "1.9.9", true)]
        [InlineData("1.2.3", "1.3.0", false)]
        [InlineData("2.0.0", "10.0.0", false)]
        public void MinimumVersionComparesPartByPart(string current, string minimum, bool reached)
        {
            // Parts are compared as numbers, one at a time. 1.10.0 reaches 1.9.9 because 10 > 9 in
            // the second part, and 2.0.0 is below 10.0.0 even though it sorts higher as text.
            var check = typeof(App).GetMethod("isMinimumVersionReached", BindingFlags.Instance | BindingFlags.NonPublic);
            var app = (App)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(App));
            Assert.Equal(reached, (bool)check.Invoke(app, new object[] { current, minimum }));
        }
    }
}
