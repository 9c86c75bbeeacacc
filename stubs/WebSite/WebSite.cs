// Stand-in for the product's web site, with its licence and sign-in pages, as 002_CalmenoEditor
// (ServerInteraction/ServerInteractionModule, MultiPartForm, FileServiceHelper, uploading/BrowserWindow,
// AddUserWindow, SerialCheck), 001's SignHelper.CheckKeyToServer and 010's StatisticsManager call them (the
// real site can't be had). It stores uploaded projects and answers addvideo and addvideo_status as
// ServerInteractionModule parses them, and keeps the player's statistics records;
// every licence and sign-in call (register_key, register_user, user_access, the licence server's register.php
// and the site's log-in form) is refused: it signs nothing, so the editor's own signature check turns each
// answer into its refusal, and the licence key stays absent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Calmeno.Stubs.WebSite
{
    /// <summary>
    /// Serves, under one prefix, the paths of the hosts the code names: server.example (/addvideo,
    /// /addvideo_status, /user_control/*.php), license.example (/keys/register.php) and videoportal.example
    /// (/user, /node/add/video, /logout), and the player's /statistics/.
    /// </summary>
    public class WebSite : LoopbackServer
    {
        /// <summary>
        /// A DER DSA signature whose r and s are zero: it parses, and no key verifies it.
        /// </summary>
        private const string NoSignature = "3006020100020100";

        private const string LoginPage =
            "<html><head><title>User account</title></head><body>{0}" +
            "<form action=\"/user\" accept-charset=\"UTF-8\" method=\"post\" id=\"user-login\" enctype=\"multipart/form-data\">" +
            "<label for=\"edit-name\">Username:</label><input type=\"text\" maxlength=\"60\" name=\"name\" id=\"edit-name\" value=\"\" />" +
            "<label for=\"edit-pass\">Password:</label><input type=\"password\" name=\"pass\" id=\"edit-pass\" />" +
            "<input type=\"submit\" name=\"op\" id=\"edit-submit\" value=\"Log in\" />" +
            "</form></body></html>";

        private readonly string _storage;
        private readonly IDictionary<string, string> _users;
        private readonly Dictionary<string, Project> _projects = new Dictionary<string, Project>();
        private int _lastId;

        /// <summary>
        /// users maps each login to its password; uploads go to storageDirectory, one folder per project id, and
        /// statistics records to its statistics.txt.
        /// </summary>
        public WebSite(string prefix, string storageDirectory, IDictionary<string, string> users)
            : base(prefix)
        {
            _storage = storageDirectory;
            _users = users;
            Directory.CreateDirectory(_storage);
        }

        protected override void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            switch (request.Url.AbsolutePath.TrimEnd('/'))
            {
                case "/addvideo":
                    Write(response, "text/plain", AddVideo(ReadForm(request)));
                    break;
                case "/addvideo_status":
                    Write(response, "text/plain", VideoStatus(ReadForm(request)));
                    break;
                case "/user_control/register_user.php":
                case "/user_control/user_access.php":
                case "/user_control/register_key.php":
                    // "answer\nsignature": the word Error in hex; it is never read past the signature that
                    // fails (RegisterUserResult/StatusUserResult.SignatureError, StatusRegisterKeyResult.Error).
                    Write(response, "text/plain", ToHex(Encoding.ASCII.GetBytes("Error")) + "\n" + NoSignature);
                    break;
                case "/statistics":
                    // The player posts one form-encoded record per click; each becomes a line of statistics.txt.
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        File.AppendAllText(Path.Combine(_storage, "statistics.txt"), reader.ReadToEnd() + Environment.NewLine);
                    }
                    Write(response, "text/plain", "OK");
                    break;
                case "/keys/register.php":
                    // CheckKeyToServer reads the whole answer as the signature of "RegisterSuccess" and returns false.
                    Write(response, "text/plain", NoSignature);
                    break;
                case "/user":
                case "/en/user":
                case "/ru/user":
                    Write(response, "text/html", string.Format(LoginPage, request.HttpMethod == "POST"
                        ? "<div class=\"messages error\">Sorry, unrecognized username or password.</div>"
                        : ""));
                    break;
                case "/node/add/video":
                case "/logout":
                case "/en/logout":
                case "/ru/logout":
                    // Nobody is ever signed in, so these lead back to the log-in form.
                    response.Redirect(new Uri(request.Url, "/user").ToString());
                    response.Close();
                    break;
                default:
                    response.StatusCode = 404;
                    Write(response, "text/plain", "Not found");
                    break;
            }
        }

        /// <summary>
        /// Checks the login and the MD5 of the password, then the MD5 of each file against the sign sent with
        /// it. Without VideoData the project named by ProjectId keeps the video it has.
        /// </summary>
        private string AddVideo(Dictionary<string, Part> form)
        {
            var login = Text(form, "UserLogin");
            var userError = CheckUser(login, Text(form, "UserPwd"));
            if (userError != null)
            {
                return userError;
            }
            Part avs;
            if (!form.TryGetValue("AVSData", out avs))
            {
                return "UPLOAD_ERROR";
            }
            if (Md5Hex(avs.Data) != Text(form, "AVSSign").ToLowerInvariant())
            {
                return "FAILED_AVS_CHECKSUM";
            }
            Project project;
            _projects.TryGetValue(Text(form, "ProjectId"), out project);
            if (project != null && project.Owner != login)
            {
                return "USER_LOGIN_ERROR";
            }
            Part video;
            form.TryGetValue("VideoData", out video);
            if (video == null && project == null)
            {
                return "UPLOAD_ERROR";
            }
            if (video != null && Md5Hex(video.Data) != Text(form, "VideoSign").ToLowerInvariant())
            {
                return "FAILED_FLV_CHECKSUM";
            }

            if (project == null)
            {
                project = new Project { Id = (++_lastId).ToString(), Owner = login };
                _projects.Add(project.Id, project);
            }
            var folder = Path.Combine(_storage, project.Id);
            Directory.CreateDirectory(folder);
            foreach (var name in new[] { "AVSData", "VideoData", "ScreenImage" }.Where(form.ContainsKey))
            {
                File.WriteAllBytes(Path.Combine(folder, name + Path.GetExtension(form[name].FileName)), form[name].Data);
            }
            if (video != null)
            {
                project.VideoSign = Md5Hex(video.Data);
            }
            return "UPLOAD_SUCCESS|" + project.Id;
        }

        private string VideoStatus(Dictionary<string, Part> form)
        {
            Project project;
            if (_projects.TryGetValue(Text(form, "ProjectId"), out project)
                && project.VideoSign == Text(form, "VideoSign").ToLowerInvariant())
            {
                return "FLV_EXIST";
            }
            return "FLV_ABSENT";
        }

        /// <summary>
        /// An upload with no login is taken as anonymous, as the editor sends it when it has none.
        /// </summary>
        private string CheckUser(string login, string passwordMd5)
        {
            if (string.IsNullOrEmpty(login))
            {
                return null;
            }
            string password;
            if (!_users.TryGetValue(login, out password))
            {
                return "USER_NOT_REGISTERED";
            }
            if (Md5Hex(Encoding.UTF8.GetBytes(password)) != passwordMd5.ToLowerInvariant())
            {
                return "USER_LOGIN_ERROR";
            }
            return null;
        }

        /// <summary>
        /// Parses a multipart/form-data body as MultiPartForm writes it: "--boundary\r\n", the part's headers,
        /// a blank line, its bytes, then "\r\n--boundary" again, and "--" after the last one.
        /// </summary>
        private static Dictionary<string, Part> ReadForm(HttpListenerRequest request)
        {
            var form = new Dictionary<string, Part>();
            var contentType = request.ContentType ?? "";
            var at = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            byte[] body;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }
            if (at < 0)
            {
                return form;
            }
            var delimiter = Encoding.ASCII.GetBytes("\r\n--" + contentType.Substring(at + 9).Trim('"'));
            var position = IndexOf(body, delimiter.Skip(2).ToArray(), 0);
            if (position < 0)
            {
                return form;
            }
            position += delimiter.Length - 2;
            while (position + 2 <= body.Length && body[position] != '-')
            {
                var headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), position);
                if (headersEnd < 0)
                {
                    break;
                }
                var headers = Encoding.UTF8.GetString(body, position + 2, headersEnd - position - 2);
                var next = IndexOf(body, delimiter, headersEnd + 4);
                if (next < 0)
                {
                    break;
                }
                var data = new byte[next - headersEnd - 4];
                Array.Copy(body, headersEnd + 4, data, 0, data.Length);
                form[HeaderValue(headers, "name")] = new Part { FileName = HeaderValue(headers, "filename"), Data = data };
                position = next + delimiter.Length;
            }
            return form;
        }

        private static string HeaderValue(string headers, string key)
        {
            var at = headers.IndexOf("; " + key + "=\"", StringComparison.Ordinal);
            if (at < 0)
            {
                return "";
            }
            at += key.Length + 4;
            return headers.Substring(at, headers.IndexOf('"', at) - at);
        }

        private static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            for (var i = start; i <= data.Length - pattern.Length; i++)
            {
                var j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        private static string Text(Dictionary<string, Part> form, string name)
        {
            Part part;
            return form.TryGetValue(name, out part) ? Encoding.UTF8.GetString(part.Data) : "";
        }

        private static string Md5Hex(byte[] data)
        {
            using (var md5 = MD5.Create())
            {
                return ToHex(md5.ComputeHash(data));
            }
        }

        private static string ToHex(byte[] data)
        {
            return string.Concat(data.Select(x => x.ToString("x2")));
        }

        private class Part
        {
            public string FileName;
            public byte[] Data;
        }

        private class Project
        {
            public string Id;
            public string Owner;
            public string VideoSign;
        }
    }
}
