/*
 * These tests cover the per-user store on a temporary folder of each test's own, set as
 * SimpleStorage.Folder in the constructor and deleted on Dispose. They check plain and encrypted
 * values, keys of a dependant kept under the signed-in guardian, missing keys, and
 * DeleteSavedData. The class is in the "AppState" xunit collection, so it does not run in parallel
 * with the other classes in that collection that change the same static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JalriZa;
using JalriZa.State;
using PerpetualEngine.Storage;
using Xunit;

namespace JalriZa.Tests
{
    [Collection("AppState")]
    public class StoreTests : IDisposable
    {
        /// <summary>
        /// xunit makes a new instance for each test, so each test gets a fresh folder name.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "jalriza-store-" + Guid.NewGuid().ToString("N"));

        public StoreTests()
        {
            SimpleStorage.Folder = folder;
            // Resets the dependants list and the login code, which decide whose data a key is
            // stored under.
            AppState.Tutelati = new List<string>();
            AppState.LoginCF = "RSSMRA80A01H501U";
        }

        public void Dispose()
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        [Fact]
        public void PlainAndEncryptedValuesRoundTripPerUser()
        {
            Store.Set<string>("previousCF", "RSSMRA80A01H501U", "allusers");
            Store.SetEncrypted("pwd", "segreto", "RSSMRA80A01H501U");

            Assert.Equal("RSSMRA80A01H501U", Store.Get<string>("previousCF", "allusers"));
            Assert.Equal("segreto", Store.GetEncrypted("pwd", "RSSMRA80A01H501U"));
            // A key set for one fiscal code is not seen under another.
            Assert.False(Store.ContainsKey("pwd", "VRDLGI85B02F205X"));
            // The encrypted value is not kept as plain text.
            Assert.DoesNotContain("segreto", File.ReadAllText(Path.Combine(folder, "JalriZaEnc.json")));
        }

        [Fact]
        public void DependantKeysAreKeptUnderTheGuardian()
        {
            AppState.Tutelati.Add("BNCLCU10C03F205Z");
            Store.SetEncrypted("mailuser", "figlio@example.org", "BNCLCU10C03F205Z");

            // The dependant is still in Tutelati, but with a different login its key is not found:
            // the key was stored under the first login's data.
            AppState.LoginCF = "VRDLGI85B02F205X";
            Assert.False(Store.ContainsKey("mailuser", "BNCLCU10C03F205Z"));

            AppState.LoginCF = "RSSMRA80A01H501U";
            Assert.Equal("figlio@example.org", Store.GetEncrypted("mailuser", "BNCLCU10C03F205Z"));
            Store.Delete("mailuser", "BNCLCU10C03F205Z");
            Assert.False(Store.ContainsKey("mailuser", "BNCLCU10C03F205Z"));
        }

        [Fact]
        public void MissingKeyThrows()
        {
            // Reading a missing key throws a plain Exception instead of returning a default, for
            // both plain and encrypted values.
            Assert.Throws<Exception>(() => Store.Get<string>("TokenTime", "RSSMRA80A01H501U"));
            Assert.Throws<Exception>(() => Store.GetEncrypted("pwd", "RSSMRA80A01H501U"));
        }

        [Fact]
        public void DeleteSavedDataRemovesTheSyncedRecordsOnly()
        {
            Store.SetEncrypted("prescrizioni", "[]", "RSSMRA80A01H501U");
            Store.Set<string>("ITI67_Date", "2026-01-01", "RSSMRA80A01H501U");
            Store.SetEncrypted("pwd", "segreto", "RSSMRA80A01H501U");

            // DeleteSavedData removes the synced records, here the prescriptions and the ITI-67
            // date, and keeps credentials such as pwd.
            Store.DeleteSavedData("RSSMRA80A01H501U");

            Assert.False(Store.ContainsKey("prescrizioni", "RSSMRA80A01H501U"));
            Assert.False(Store.ContainsKey("ITI67_Date", "RSSMRA80A01H501U"));
            Assert.True(Store.ContainsKey("pwd", "RSSMRA80A01H501U"));
        }
    }
}
