/*
 * Logs in through SPID and follows the app to the certificate list, then downloads the vaccination
 * certificate. The test checks the list, the PDF written under the session's folder and the
 * request to open it in a viewer. A handler on ActivityRequested catches the started intents, and
 * the finally block removes it so later tests do not record into this list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace JalriZa.Tests
{
    public class CertificatiTests
    {
        [Fact]
        public void SpidUserSeesHisCertificatesAndOpensThePdf()
        {
            var started = new List<Android.Content.Intent>();
            Action<Android.Content.Context, Android.Content.Intent, int> viewer = (c, intent, code) => started.Add(intent);
            Android.Content.Context.ActivityRequested += viewer;
            try
            {
                using (var session = AppSession.AtLogin())
                {
                    session.Do("tap Entra con SPID", "wait 1000", "link Mario Rossi", "wait 3000",
                        "tap Procedi", "wait 300", "tap Conferma", "wait 2000", "tap closePopUp", "tap ☰", "tap I MIEI CERTIFICATI", "wait 2000");
                    var screen = session.Screen;
                    Assert.Contains("Certificato Vaccinale", screen);
                    // Split gives one more piece than there are matches, so this asserts exactly
                    // two COVID-19 certificates.
                    Assert.Equal(2, screen.Split("Certificato Digitale COVID-19").Length - 1);

                    session.Do("tap Scarica PDF", "wait 1000", "tap OK", "wait 500");
                    // Single fails when no file or more than one file matches, so exactly one
                    // download must exist.
                    var pdf = Directory.GetFiles(Path.Combine(session.Folder, "files"), "certificato_vaccinale.pdf", SearchOption.AllDirectories).Single();
                    Assert.StartsWith("%PDF", File.ReadAllText(pdf));
                    Assert.Contains(started, i => i.ToString().Contains("certificato_vaccinale.pdf") && i.ToString().Contains("application/pdf"));
                }
            }
            finally { Android.Content.Context.ActivityRequested -= viewer; }
        }
    }
}
