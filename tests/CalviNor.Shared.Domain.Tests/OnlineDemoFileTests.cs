/*
 * Tests OnlineDemoFile.DownloadImage in two cases: with no image address a default image is
 * returned and kept in Image, and with an address on the loopback interface the image is fetched
 * from an HttpListener that answers one request, then decoded.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using CalviNor.Shared.Domain;
using Xunit;

namespace CalviNor.Shared.Domain.Tests
{
    public class OnlineDemoFileTests
    {
        [Fact]
        public void DownloadImage_WithoutUrl_GivesTheDefaultImage()
        {
            var file = new OnlineDemoFile();

            var image = file.DownloadImage();

            Assert.NotNull(image);
            // The returned image is the same object held in Image.
            Assert.Same(image, file.Image);
        }

        [Fact]
        public void DownloadImage_FromAnAddressOnThisMachine()
        {
            // A 3 by 2 PNG encoded in memory, so the decoded size identifies it.
            byte[] png;
            using (var bmp = new Bitmap(3, 2))
            using (var ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Png);
                png = ms.ToArray();
            }
            int port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            try
            {
                // Serves exactly one request, whatever its path; GetContext blocks until it
                // arrives.
                var serve = Task.Run(() =>
                {
                    var ctx = listener.GetContext();
                    ctx.Response.ContentType = "image/png";
                    ctx.Response.OutputStream.Write(png, 0, png.Length);
                    ctx.Response.Close();
                });
                var file = new OnlineDemoFile("http://127.0.0.1:" + port + "/demo.zip", "http://127.0.0.1:" + port + "/thumb.png",
                                              "demo", FileTypes.ZippedSolution, FileSubTypes.None);

                var image = file.DownloadImage();

                // Wait confirms the request was served within 5 s.
                Assert.True(serve.Wait(5000));
                Assert.Equal(3, image.Width);
                Assert.Equal(2, image.Height);
            }
            finally
            {
                // Stopping in finally releases the prefix even when an assertion fails.
                listener.Stop();
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick an unused port, which is read back and then released.
            var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }
}
