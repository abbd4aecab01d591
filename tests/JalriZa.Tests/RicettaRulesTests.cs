/*
 * These rule tests use no app session and cover the view models behind the prescription lists: the
 * validity countdown of a prescription, the name shown for a drug, and the key, name and date of a
 * drug in the renewal list. Each case builds the business object directly and reads the view
 * model's computed properties.
 */
using System;
using JalriZa.BusinessObjects;
using JalriZa.ViewModels;
using Xunit;

namespace JalriZa.Tests
{
    /// <summary>The rules behind the prescription list and the renewal list.</summary>
    public class RicettaRulesTests
    {
        [Theory]
        [InlineData("DISPONIBILE", 0, "31 giorni", true)]
        [InlineData("DISPONIBILE", 30, "1 giorno", true)]
        [InlineData("DISPONIBILE", 33, "-2 giorni", true)]
        [InlineData("IN_CARICO", 10, "31 giorni", false)]
        public void APrescriptionIsValid31DaysFromItsDate(string stato, int daysAgo, string giorni, bool countdown)
        {
            // The date is 09:00 on the day daysAgo days back, so the result depends on calendar
            // days and not on the time the test runs. 30 days ago leaves "1 giorno", and 33 days
            // ago gives "-2 giorni", so the countdown goes below zero instead of stopping.
            var item = new RicettaItemModel(new Prescrizione { Stato = stato, DataPrescrizione = DateTime.Now.Date.AddDays(-daysAgo).AddHours(9) });
            Assert.Equal(giorni, item.Giorni);
            Assert.Equal(countdown, item.GiorniVisible);
            // Only DISPONIBILE shows the countdown. For IN_CARICO, Giorni reads "31 giorni"
            // whatever the age, and the pharmacy text replaces the countdown.
            Assert.Equal(countdown ? "Da usare entro " : "Già presa in carico dalla farmacia", item.TimeLeftText);
        }

        [Theory]
        [InlineData("GE1", "A1", null, "GRUPPO", "GRUPPO")]
        [InlineData("GE1", "A1", "SNCF", "GRUPPO", "GRUPPO")]
        [InlineData("GE1", "A1", "2", "GRUPPO", "NOME AIC")]
        [InlineData("GE1", null, null, null, "GE1")]
        [InlineData(null, "A1", null, "GRUPPO", "NOME AIC")]
        public void ADrugIsNamedByItsGroupUnlessNotSubstitutable(string gruppo, string aic, string nonSost, string descrGruppo, string nome)
        {
            var farmaco = new Farmaco { CodiceGruppoDiEquivalenza = gruppo, DescrizioneGruppoDiEquivalenza = descrGruppo, AIC = aic, DescrizioneAIC = "NOME AIC", CodiceNonSostituibilita = nonSost };
            // With a group and no non-substitutability code, or the code "SNCF", the group
            // description is shown. The code "2" forces the AIC name. A drug with no AIC shows the
            // group code itself, and one with no group shows the AIC name.
            Assert.Equal(nome, new RicettaItemModel().GetFarmaconame(farmaco));
        }

        [Theory]
        [InlineData("000000022", "GE0022", " AMOXICILLINA ", "000000022", "AMOXICILLINA")]
        [InlineData("", "GE0022", "AMOXICILLINA", "GE0022", "AMOXICILLINA 1G")]
        public void ARenewableDrugIsKeyedAndNamedByItsAicBeforeItsGroup(string aic, string gruppo, string descrAic, string codice, string descrizione)
        {
            // A non-empty AIC wins: it is the code, and its description is trimmed. An empty AIC
            // falls back to the group code and the group description. The key joins AIC and group,
            // the space-separated date comes back with slashes, and the true argument makes the
            // item both selected and dispensed.
            var item = new FarmacoItemModel(new Farmaco { AIC = aic, DescrizioneAIC = descrAic, CodiceGruppoDiEquivalenza = gruppo, DescrizioneGruppoDiEquivalenza = "AMOXICILLINA 1G", DataUltimoAcquisto = "05 12 2026" }, true);
            Assert.Equal(codice, item.CodiceCalcolato);
            Assert.Equal(descrizione, item.DescrizioneCalcolata);
            Assert.Equal(aic + gruppo, item.ChiaveUnivoca);
            Assert.Equal("05/12/2026", item.DataUltimoAcquisto);
            Assert.True(item.Selezionato && item.Erogato);
        }
    }
}
