/*
 * Starts a local BUDDI service over a tab-separated table of name, number and URL. It then expects
 * the lookup to return the URL for the listed pair and an empty string for a number not in the
 * table.
 */
using System;
using System.IO;
using CalviNor.Utils.BentleyBUDDILink;
using Xunit;

namespace CalviNor.Tests
{
    public class BUDDILinkTests
    {
        [Fact]
        public void GetBUDDIUrlReturnsTheServiceUrlOrEmptyOnAnErrorStatus()
        {
            string table = Path.GetTempFileName();
            File.WriteAllText(table, "ProjectWiseWebServer\t2\thttps://pw.example.test/ws\n");
            using (BUDDIService.BUDDIService.Start("http://127.0.0.1:58631/WebService/", table))
            {
                Assert.Equal("https://pw.example.test/ws", BUDDILink.GetBUDDIUrl("ProjectWiseWebServer", 2));
                Assert.Equal("", BUDDILink.GetBUDDIUrl("ProjectWiseWebServer", 1));
            }
        }
    }
}
