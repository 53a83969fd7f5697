/*
 * Tests the token flow end to end. Copying the token text through Desktop makes the monitor,
 * started once by the static constructor, fetch the token's JSON from the loopback server. It then
 * downloads the listed family files into the temp folder and fills the shared Var fields. Each
 * test pumps the message loop until InsertData is marked READY.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static drariZa.Data;

namespace drariZa.Tests
{
    public class TokenTests : IDisposable
    {
        /// <summary>
        /// Token JSON with two families. The tests expect Door, the first one, in the READY data.
        /// The Window path has no trailing slash, yet a request for /families/windows/Window.rfa is
        /// expected, and only some tests serve that file.
        /// </summary>
        const string TwoFamilies = @"{
  ""id"": ""t1"", ""target"": ""project"", ""mode"": ""single"",
  ""BELVITECObjects"": [
    { ""path"": ""/families/doors/"", ""familyName"": ""Door"", ""familyType"": ""900x2100"", ""insertMode"": ""point"",
      ""instanceParamiters"": { ""Mark"": { ""type"": ""Text"", ""value"": ""D1"", ""unit"": """" } },
      ""typeParamiters"": { ""Width"": { ""type"": ""Length"", ""value"": ""900"", ""unit"": ""mm"" },
                            ""Height"": { ""type"": ""Length"", ""value"": ""2100"", ""unit"": ""mm"" } } },
    { ""path"": ""/families/windows"", ""familyName"": ""Window"", ""familyType"": ""1200x1000"", ""insertMode"": ""host"",
      ""instanceParamiters"": {}, ""typeParamiters"": {} }
  ]
}";

        readonly LoopbackServer server = new LoopbackServer();
        readonly string temp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());

        public TokenTests()
        {
            Directory.CreateDirectory(temp);
            Data.Path.TempFolder = temp;
            Data.Path.ProxyFile = System.IO.Path.Combine(temp, "ProxySettings.xml");
            // Var fields are static, so each test resets the server URL and clears InsertData.
            // Requests then go to this base plus the token id and .json.
            Var.DataServerUrl = "http://" + server.Origin + "/v1.1/";
            Var.InsertData = null;
            server.Files["/v1.1/t1.json"] = TwoFamilies;
            server.Files["/families/doors/Door.rfa"] = "door";
        }

        // The host starts the monitor once, on its UI thread.
        static TokenTests() => Functions.StartMonitor();

        public void Dispose() => server.Dispose();

        static bool Ready() => Var.InsertData != null && Var.InsertData[0] == "READY";

        [Fact]
        public void CopiedTokenDownloadsFamiliesAndMakesInsertDataReady()
        {
            server.Files["/families/windows/Window.rfa"] = "window";

            Desktop.Copy("#$BELVITEC_id$t1#");

            Assert.True(Desktop.PumpUntil(Ready, 30000));
            // InsertData holds the status, then the first family's name, type and insert mode.
            Assert.Equal(new[] { "READY", "Door", "900x2100", "point" }, Var.InsertData);
            Assert.Equal(new[] { "Mark" }, Var.InsParamsNames);
            Assert.Equal(new[] { "D1" }, Var.InsParamsValues);
            Assert.Equal(new[] { "Width", "Height" }, Var.TypParamsNames);
            Assert.Equal(new[] { "900", "2100" }, Var.TypParamsValues);
            Assert.Equal(new[] { "Length", "Length" }, Var.TypParamsTypes);
            Assert.Equal(new[] { "mm", "mm" }, Var.TypParamsUnits);
            Assert.Equal("project", Var.JSON.target);
            Assert.Equal("single", Var.JSON.mode);
            Assert.Equal("door", File.ReadAllText(System.IO.Path.Combine(temp, "Door.rfa")));
            Assert.Equal("window", File.ReadAllText(System.IO.Path.Combine(temp, "Window.rfa")));
        }

        [Fact]
        public void TextThatIsNotExactlyATokenSendsNoRequestAndMissingFamilyIsSkipped()
        {
            Desktop.Copy("#$BELVITEC_id$t1");
            // Pumps for a full second so the monitor sees the partial text before the real token
            // is copied.
            Desktop.PumpUntil(() => false, 1000);
            Desktop.Copy("#$BELVITEC_id$t1#");

            Assert.True(Desktop.PumpUntil(Ready, 30000));
            // Exactly one JSON request shows the partial text sent none.
            Assert.Equal(1, server.RequestLines().Count(line => line.StartsWith("GET /v1.1/t1.json")));
            Assert.Equal("Door", Var.InsertData[1]);
            Assert.True(File.Exists(System.IO.Path.Combine(temp, "Door.rfa")));
            // Window.rfa is not served here, so it is skipped while Door still arrives.
            Assert.False(File.Exists(System.IO.Path.Combine(temp, "Window.rfa")));
        }

        [Fact]
        public void EveryRequestGoesThroughTheCustomProxy()
        {
            server.Files["/families/windows/Window.rfa"] = "window";
            server.LibraryOrigin = "library.test";
            // The .test name does not resolve, so the flow can only finish if its requests go
            // through the proxy.
            Var.DataServerUrl = "http://dataserver.test/v1.1/";
            ProxyTests.UseCustomProxy("127.0.0.1", server.Port);

            Desktop.Copy("#$BELVITEC_id$t1#");

            Assert.True(Desktop.PumpUntil(Ready, 30000));
            Assert.Contains("GET http://dataserver.test/v1.1/t1.json HTTP/1.1", server.RequestLines());
            Assert.Contains("GET http://library.test/families/windows/Window.rfa HTTP/1.1", server.RequestLines());
            // Proxied request lines carry absolute URLs, so this fails on any request sent
            // straight to a server.
            Assert.All(server.RequestLines(), line => Assert.Contains(" http://", line));
        }
    }
}
