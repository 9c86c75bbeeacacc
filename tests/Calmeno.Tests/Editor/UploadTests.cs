using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Calmeno.Editor.Properties;
using Calmeno.Editor.ServerInteraction;
using Calmeno.Stubs.WebSite;
using Xunit;

namespace Calmeno.Tests.Editor
{
    /// <summary>
    /// The editor's upload and sign-up calls (ServerInteractionModule) against the web site stand-in on
    /// loopback, with the site's addresses pointed there through the editor's settings.
    /// </summary>
    public class UploadTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string _uploads;
        private readonly string _project;
        private readonly string _video;
        private readonly string _prefix = Loopback.FreePrefix();
        private readonly WebSite _site;

        public UploadTests()
        {
            _uploads = Path.Combine(_folder, "uploads");
            _project = Path.Combine(_folder, "Demo.avs");
            _video = Path.Combine(_folder, "Demo.flv");
            Directory.CreateDirectory(_folder);
            File.WriteAllBytes(_project, Encoding.ASCII.GetBytes("project bytes"));
            File.WriteAllBytes(_video, Encoding.ASCII.GetBytes("FLV video bytes"));

            _site = new WebSite(_prefix, _uploads, new Dictionary<string, string>());
            _site.Start();
            Settings.Default["AddProjectUrl"] = _prefix + "addvideo";
            Settings.Default["VideoStatusUrl"] = _prefix + "addvideo_status";
            Settings.Default["RegisterUserUrl"] = _prefix + "user_control/register_user.php";
        }

        public void Dispose()
        {
            _site.Dispose();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// An anonymous upload, as the editor sends it with no login: the site keeps both files under
        /// the id it answers.
        /// </summary>
        [Fact]
        public void UploadOfProjectAndVideoAnswersSuccessWithItsId()
        {
            var module = new ServerInteractionModule();

            var result = module.SendProjectToSite("Demo", _project, _video, "", "", "");

            Assert.Equal(AddProjectResult.UploadSuccess, result);
            Assert.False(string.IsNullOrEmpty(module.ProjectId));
            var stored = Path.Combine(_uploads, module.ProjectId);
            Assert.Equal(File.ReadAllBytes(_project), File.ReadAllBytes(Path.Combine(stored, "AVSData.avs")));
            Assert.Equal(File.ReadAllBytes(_video), File.ReadAllBytes(Path.Combine(stored, "VideoData.flv")));
        }

        /// <summary>
        /// With the project's id the editor first asks addvideo_status; the site has the video, so
        /// only the project goes again.
        /// </summary>
        [Fact]
        public void SecondUploadOfTheSameVideoLeavesItOut()
        {
            var module = new ServerInteractionModule();
            module.SendProjectToSite("Demo", _project, _video, "", "", "");
            var id = module.ProjectId;
            var stored = Path.Combine(_uploads, id);
            File.Delete(Path.Combine(stored, "VideoData.flv"));
            File.Delete(Path.Combine(stored, "AVSData.avs"));

            var result = module.SendProjectToSite("Demo", _project, _video, "", "", id);

            Assert.Equal(AddProjectResult.UploadSuccess, result);
            Assert.Equal(id, module.ProjectId);
            Assert.True(File.Exists(Path.Combine(stored, "AVSData.avs")));
            Assert.False(File.Exists(Path.Combine(stored, "VideoData.flv")));
        }

        /// <summary>
        /// A video damaged on the way no longer matches the MD5 sent with it: the site answers
        /// FAILED_FLV_CHECKSUM, which the editor takes as an upload error, and keeps nothing.
        /// </summary>
        [Fact]
        public async Task CorruptedChecksumIsAnUploadError()
        {
            using (var relay = new HttpListener())
            {
                var relayPrefix = Loopback.FreePrefix();
                relay.Prefixes.Add(relayPrefix);
                relay.Start();
                var damaged = DamageVideoOnTheWay(relay, _prefix + "addvideo");
                Settings.Default["AddProjectUrl"] = relayPrefix + "addvideo";
                var module = new ServerInteractionModule();

                var result = module.SendProjectToSite("Demo", _project, _video, "", "", "");

                Assert.Equal("FAILED_FLV_CHECKSUM", await damaged);
                Assert.Equal(AddProjectResult.UploadError, result);
                Assert.Null(module.ProjectId);
                Assert.False(Directory.Exists(_uploads) && Directory.GetDirectories(_uploads).Length > 0);
            }
        }

        /// <summary>
        /// Passes one request on to the site with one byte of the video changed and gives back the
        /// site's answer.
        /// </summary>
        private static Task<string> DamageVideoOnTheWay(HttpListener relay, string site)
        {
            return Task.Run(() =>
            {
                var context = relay.GetContext();
                byte[] body;
                using (var memory = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(memory);
                    body = memory.ToArray();
                }
                body[Encoding.ASCII.GetString(body).IndexOf("FLV video bytes", StringComparison.Ordinal)] ^= 1;
                string answer;
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = context.Request.ContentType;
                    answer = Encoding.UTF8.GetString(client.UploadData(site, body));
                }
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                return answer;
            });
        }

        /// <summary>
        /// The sign-up answer is signed, and with no licence key no signature is valid: the site's
        /// refusal ends in SignatureError, never in a registration.
        /// </summary>
        [Fact]
        public void UserRegistrationIsRefused()
        {
            var result = new ServerInteractionModule().RegisterUser("new.user@example.com", "en");

            Assert.Equal(RegisterUserResult.SignatureError, result);
        }
    }
}
