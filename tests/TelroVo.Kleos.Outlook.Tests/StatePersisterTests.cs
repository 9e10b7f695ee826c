/*
 * Checks that tokens kept by TokenDataStore through a StatePersister are written to
 * StatePersister.json under the redirected ApplicationData folder, and that fresh instances read
 * them back from that file. The tests share this one file, so each one uses keys that cannot
 * collide.
 */
using System;
using System.IO;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures.WPF;
using Xunit;

namespace TelroVo.Kleos.Outlook.Tests
{
    public class StatePersisterTests
    {
        [Fact]
        public void A_token_saved_encrypted_is_read_back_by_a_new_persister_and_deleted()
        {
            // A GUID suffix makes the key unique, so entries left in the shared file by other
            // tests cannot satisfy or upset these assertions.
            var key = "ann@firm.it-" + Guid.NewGuid().ToString("N");
            var store = new TokenDataStore(new StatePersister());
            store.StoreToken(new TokenInfoResult { access_token = "secret-token", expires_in = 42 }, key);

            var stateFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "StatePersister.json");
            // The path must lie under the temporary folder that TestEnvironment set up.
            Assert.StartsWith(TestEnvironment.ApplicationData, stateFile);
            // The raw file text must not contain the token, so it is not stored as plain text.
            Assert.DoesNotContain("secret-token", File.ReadAllText(stateFile));

            // A new store and persister have to reread the file, so this checks what was written
            // to disk.
            var reread = new TokenDataStore(new StatePersister());
            Assert.True(reread.ContainKey(key));
            Assert.Equal("secret-token", reread.GetToken<TokenInfoResult>(key).access_token);

            reread.Delete(key);
            // After Delete, yet another fresh instance no longer finds the key, so the deletion
            // was persisted.
            Assert.False(new TokenDataStore(new StatePersister()).ContainKey(key));
        }

        [Fact]
        public void A_token_is_saved_over_an_empty_state_file()
        {
            // Empty text must load as no entries without failing.
            File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "StatePersister.json"), "");
            var store = new TokenDataStore(new StatePersister());
            Assert.False(store.ContainKey("ann@firm.it"));
            store.StoreToken("token", "ann@firm.it");
            Assert.Equal("token", new TokenDataStore(new StatePersister()).GetToken<string>("ann@firm.it"));
        }

        [Fact]
        public void Support_keys_share_one_entry()
        {
            var store = new TokenDataStore(new StatePersister());
            store.StoreToken("one", "ServiceDesk-a");
            // Different keys can resolve to one stored entry: reading with the second key returns
            // the value stored under the first.
            Assert.Equal("one", store.GetToken<string>("support-b"));
        }
    }
}
