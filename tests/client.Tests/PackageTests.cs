/*
 * Checks the BridaBex package JSON round trip. A read reply serialized with TryGetJson names its
 * ID, and TrySetJson restores its timestamp and items. TrySetJson refuses text carrying another
 * package's ID, as well as empty text and null.
 */
using System;
using System.Collections.Generic;
using BridaBex;
using Xunit;

namespace client.Tests
{
    public class PackageTests
    {
        private static string ReadReply()
        {
            CNC_REP_READ_CLASS pkg = new CNC_REP_READ_CLASS { RequestTimeStamp = new DateTime(2026, 1, 2, 3, 4, 5) };
            pkg.Items.Add(new KeyValueItem { key = "X", value = "12" });
            string js;
            Assert.True(pkg.TryGetJson(out js));
            return js;
        }

        [Fact]
        public void Package_RoundTripsWithItsFieldsAndIdAsName()
        {
            string js = ReadReply();
            Assert.Contains("\"ID\": \"CNC_REP_READ\"", js);

            CNC_REP_READ_CLASS back = new CNC_REP_READ_CLASS();
            Assert.True(back.TrySetJson<CNC_REP_READ_CLASS>(js));
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), back.RequestTimeStamp);
            Assert.Equal("X", back.Items[0].key);
            Assert.Equal("12", back.Items[0].value);
        }

        [Fact]
        public void TrySetJson_RefusesAnotherIdEmptyTextAndNull()
        {
            CNC_REP_WRITE_CLASS pkg = new CNC_REP_WRITE_CLASS();
            Assert.False(pkg.TrySetJson<CNC_REP_WRITE_CLASS>(ReadReply()));
            Assert.False(pkg.TrySetJson<CNC_REP_WRITE_CLASS>(""));
            Assert.False(pkg.TrySetJson<CNC_REP_WRITE_CLASS>(null));
        }

        [Fact]
        public void TrySetJson_Twice_ReplacesItems()
        {
            CNC_REP_READ_CLASS pkg = new CNC_REP_READ_CLASS();
            pkg.TrySetJson<CNC_REP_READ_CLASS>(ReadReply());
            pkg.TrySetJson<CNC_REP_READ_CLASS>(ReadReply());
            // Each ReadReply holds one item, so loading it twice gives one item only if the second
            // load replaces the list rather than adding to it.
            Assert.Single(pkg.Items);
        }
    }
}
