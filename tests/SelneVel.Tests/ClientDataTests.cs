/*
 * Checks the client's data types without a server: subscription XML deserialised, saved, reloaded
 * and queried for feeds, fileset destinations, zipped text, chat message parsing, request key
 * encoding and password hashing. Platform.Init runs for each test, since files are written under
 * Platform.Home. The XML template dates the "Charts" subscription a year ahead and "Old" in 2001,
 * so only "Old" is ever expired.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Garvelin.Core;
using Garvelin.IO.Serialisation;
using Garvelin.ThunderCloud.Client;
using Garvelin.ThunderCloud.Client.SubscriptionInfo;
using Garvelin.ThunderCloud.WebService.Classes;
using Xunit;

namespace SelneVel.Tests
{
    public class ClientDataTests
    {
        public ClientDataTests() => Platform.Init();

        /// <summary>
        /// Today plus one year in the yyyy/MM/dd form that the expiry attributes use.
        /// </summary>
        static string Future => DateTime.UtcNow.AddYears(1).ToString("yyyy/MM/dd");

        /// <summary>
        /// Both subscriptions list feed 10, and in "Old" it has no expiry, so the queries below
        /// show how a feed held twice is handled.
        /// </summary>
        string SubscriptionsXml => $@"<root userid=""5"" alias=""Al"" groupid=""2"" groupname=""Blue"" supergroupid=""1"" superuser=""true"">
  <subscriptions navigationstatus=""1"">
    <subscription id=""1"" name=""Charts"" expiry=""{Future}"" type=""3"">
      <feeds>
        <feed id=""10"" name=""UK-South Coast-1"" type=""3"" expiry=""{Future}"" />
        <feed id=""11"" name=""UK-South Coast-2"" type=""3"" expiry=""{Future}"" />
        <feed id=""12"" name=""Nav"" type=""7"" expiry=""{Future}"" />
      </feeds>
    </subscription>
    <subscription id=""2"" name=""Old"" expiry=""2001/01/01"" type=""3"">
      <feeds><feed id=""10"" name=""UK-South Coast-1"" type=""3"" /></feeds>
    </subscription>
  </subscriptions>
</root>";

        [Fact]
        public void UserSubscriptions_SaveLoadAndLookUpFeeds()
        {
            var subscriptions = XmlSerialisationSupport.DeserialiseFromString<UserSubscriptions>(SubscriptionsXml, false);
            Assert.Equal((5, "Al", "Blue", true), (subscriptions.UserId, subscriptions.UserAlias, subscriptions.GroupName, subscriptions.Superuser));
            // After deserialisation each feed refers back to the subscription instance that holds
            // it.
            Assert.Same(subscriptions.Subscriptions.Items[0], subscriptions.Subscriptions.Items[0].Feeds[0].Subscription);

            var path = Path.Combine(Platform.Home, "subscriptions.xml");
            subscriptions.Save(path);
            var loaded = UserSubscriptions.FromFile(path);
            // Save and reload keep both subscriptions, the expired one included; navigationstatus
            // 1 reads back as Trial.
            Assert.Equal(2, loaded.Subscriptions.Items.Count);
            Assert.Equal(NavigationStatus.Trial, loaded.Subscriptions.NavigationStatus);

            // Only chart-type feeds 10 and 11 are returned, with feed 10 listed once although both
            // subscriptions hold it; feed 12 has type 7 and is left out.
            Assert.Equal(new[] { 10, 11 }, loaded.GetFeeds(FeedType.Chart).Select(f => f.Id));
            Assert.Equal(new[] { 10, 11, 12 }, loaded.GetAllFeeds().Select(f => f.Id));
            var families = loaded.GetChartFeedsByFamily();
            // The two "UK-South Coast-n" charts fall into one family, "UK-South Coast", without
            // the trailing number.
            Assert.Equal(2, families["UK-South Coast"].Count);
            // The last navigation expiry equals the template's future date read as UTC.
            Assert.Equal(DateTime.ParseExact(Future, "yyyy/MM/dd", null, System.Globalization.DateTimeStyles.AssumeUniversal), loaded.GetLastNavigationExpiryDate());

            // Removing expired subscriptions leaves only "Charts".
            loaded.RemoveExpiredSubscriptions();
            Assert.Equal(new[] { "Charts" }, loaded.Subscriptions.Items.Select(s => s.Name));
            // The difference lists feeds in the other set that this one lacks: renaming feed 12 to
            // 13 gives just 13.
            Assert.Equal(new[] { 13 }, subscriptions.GetFeedsDifference(XmlSerialisationSupport.DeserialiseFromString<UserSubscriptions>(
                SubscriptionsXml.Replace("id=\"12\"", "id=\"13\""), false)).Select(f => f.Id));
        }

        [Fact]
        public void XmlSupport_ThrowsOnEmptyOrMalformedText()
        {
            // Empty and truncated XML both throw; any exception type passes.
            Assert.ThrowsAny<Exception>(() => XmlSerialisationSupport.DeserialiseFromString<UserSubscriptions>("", false));
            Assert.ThrowsAny<Exception>(() => XmlSerialisationSupport.DeserialiseFromString<UserSubscriptions>("<root", false));
        }

        [Fact]
        public void UserFileset_SharedDestinationIsUnderTheGroupFolder()
        {
            var filesets = XmlSerialisationSupport.DeserialiseFromString<UserFilesets>(
                @"<root groupid=""7""><filesets>
                    <userfileset category=""maps"" destination=""Charts"" shared=""true"" groupid=""7""><files><userfile name=""a"" path=""x/a.png"" /></files></userfileset>
                    <userfileset category=""maps"" destination=""Mine"" /></filesets></root>", false);
            // A shared fileset's destination is placed under SharedData, then the group id, then
            // the given name; an unshared one keeps its name as given.
            Assert.Equal(Path.Combine("SharedData", "7", "Charts"), filesets.Filesets[0].Destination);
            Assert.Equal("Mine", filesets.Filesets[1].Destination);
            // The stored forward slash becomes the platform's path separator.
            Assert.Equal(Path.Combine("x", "a.png"), filesets.Filesets[0].Files[0].Path);
        }

        [Fact]
        public void TextZipper_ZipsAndUnzipsOneEntry()
        {
            // A non-ASCII character survives zipping and unzipping.
            var zipped = TextZipper.ZipContent("<root>é</root>", "store.xml");
            Assert.Equal("<root>é</root>", TextZipper.UnzipContent(zipped));

            var folder = Path.Combine(Platform.Home, "unzipped");
            Directory.CreateDirectory(folder);
            // The status text is passed as the assertion message; the file is written under its
            // entry name, store.xml.
            Assert.True(TextZipper.UnzipContentToFile(zipped, folder, out var name, out var status), status);
            Assert.Equal("<root>é</root>", File.ReadAllText(Path.Combine(folder, "store.xml")));
        }

        [Fact]
        public void TextMessage_ReadsTypeUserAndText()
        {
            // The raw text splits on "|~|" into username, trimmed text and recipient.
            var message = new TextMessage(1, 5, "4,pilot1|~| hi there |~|bob", DateTime.UtcNow);
            Assert.Equal("4,pilot1", message.Username);
            Assert.Equal("hi there", message.Text);
            Assert.Equal("bob", message.RecipientName);
            // Text starting with the "4,pilot1" username is typed System; text without the
            // delimiter is an ordinary Message.
            Assert.Equal(TextMessageType.System, message.GetMessageType("4,pilot1|~|hi"));
            Assert.Equal(TextMessageType.Message, message.GetMessageType("plain"));
            // Without the delimiter the username falls back to the second constructor argument, 5,
            // as text.
            Assert.Equal("5", new TextMessage(2, 5, "no delimiter", DateTime.UtcNow).Username);
        }

        [Fact]
        public void GenerateKey_IsReadBackByTheServerSide()
        {
            var key = ThunderCloudClient.GenerateKey(
                new KeyValuePair<string, string>("username", "alice"),
                new KeyValuePair<string, string>("password", "a&b=c d"));
            // The encoded key does not show the username in plain text.
            Assert.DoesNotContain("alice", key["key"]);

            // Decoding gives back every value intact, even one holding &, = and a space.
            var values = Crypto.DecodeQueryParams(key["key"]);
            Assert.Equal("alice", values["username"]);
            Assert.Equal("a&b=c d", values["password"]);
            // Input that is not base64 decodes to an empty dictionary instead of throwing.
            Assert.Empty(Crypto.DecodeQueryParams("not base64"));
        }

        [Fact]
        public void Crypto_SaltsAndHashes()
        {
            var salt = Crypto.CreateSalt();
            // A salt decodes to 6 random bytes, so two salts differ.
            Assert.Equal(6, Convert.FromBase64String(salt).Length);
            Assert.NotEqual(salt, Crypto.CreateSalt());
            // The hash is the uppercase hex SHA-1 of the UTF-8 bytes of the salt text followed by
            // the password.
            Assert.Equal(Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(salt + "secret"))), Crypto.GetPasswordHash(salt, "secret"));
        }
    }
}
