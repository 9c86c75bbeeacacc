/*
 * Talks to the application's web server: it uploads projects and their video, checks whether a
 * video is already stored, registers users and keys, and queries a user's status. Project uploads
 * go as multipart forms with MD5 file signatures. The registration, key and status calls send
 * form-urlencoded fields, each scrambled by EncodeRequest with the client key and sent with a
 * random five-digit number. Their replies arrive as a hex payload line followed by a hex DER DSA
 * signature: ChekSignature verifies the payload against the embedded public key, DecodeResponse
 * restores it with the server key, and the text must end with the same number. The Begin* wrappers
 * run those three calls on a worker thread while ApiHelper.MarkupResizer shows an indeterminate
 * indicator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Calmeno.Api;
using Calmeno.Editor.Properties;
using Calmeno.Log;
using CSInteropSign;

namespace Calmeno.Editor.ServerInteraction
{
    /// <summary>
    /// Модуль взаимодействия с сервером приложения.
    /// </summary>
    public class ServerInteractionModule
    {
        /// <summary>
        /// Приватный ключ для кодировки данных клиент-сервер.
        /// </summary>
        private const string pwdclient = "CLIENT_KEY_PLACEHOLDER";

        /// <summary>
        /// Приватный ключ для кодировки данных сервер-клиент.
        /// </summary>
        private const string pwdserver = "SERVER_KEY_PLACEHOLDER";

        /// <summary>
        /// Verifier for the DSA signature attached to each registration, key and status reply; the
        /// constructor builds it from the embedded key resource.
        /// </summary>
        private DSASignatureDeformatter DSADeformatter;
        /// <summary>
        /// Code page 1251, one byte per character, used for request bytes, the decoded reply text
        /// and the urlencoded POST bodies; EncodeRequest relies on one byte per character because
        /// it uses the string length as the buffer length.
        /// </summary>
        private Encoding encoding;
        /// <summary>
        /// UTF-8 is used only to turn the still-encoded reply line into bytes for the SHA-1 hash in
        /// ChekSignature.
        /// </summary>
        private Encoding encodingUTF8;

        public ServerInteractionModule()
        {
            // Without the key resource no answer's signature is checked as valid (ChekSignature).
            var keyStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Calmeno.Editor.public_key.xml");
            if (keyStream != null)
            {
                DSADeformatter = new DSASignatureDeformatter(ImportKey(new StreamReader(keyStream)));
            }

            encoding = Encoding.GetEncoding(1251);
            encodingUTF8 = new UTF8Encoding();
        }

        /// <summary>
        /// Экземпляр класса взаимодействия клиента и сервера.
        /// </summary>
        public static ServerInteractionModule Instance
        {
            get
            {
                // Created on first access and reused for every later call, so a ProjectId set by
                // one upload is seen by later users of Instance.
                if (_instance == null)
                {
                    _instance = new ServerInteractionModule();
                }
                return _instance;
            }
        }

        private static ServerInteractionModule _instance;

        /// <summary>
        /// Set by SendProjectToSite from the reply of a successful upload; nothing in this class
        /// clears it.
        /// </summary>
        public string ProjectId { get; set; }

        /// <summary>
        /// Reply keywords. A decoded reply counts only when it equals one of these followed
        /// directly by the magic number sent with the request, ignoring case; for example, the
        /// number 04217 expects RegisterSuccess04217.
        /// </summary>
        private const string MsgRegisterSuccess = "RegisterSuccess";
        private const string MsgExistentName = "ExistentName";
        private const string MsgExistentMail = "ExistentMail";
        private const string MsgError = "Error";
        private const string MsgActivated = "Activated";
        private const string MsgWrongInfo = "WrongInfo";
        private const string MsgTrialPeriod = "TrialPeriod";
        private const string MsgTrialPeriodPlus = "TrialPeriodPlus";
        private const string MsgBlocked = "Blocked";
        private const string MsgUnknownUser = "UnknownUser";
        private const string MsgUnknownKey = "UnknownKey";
        private const string MsgReservedKey = "ReservedKey";
        private const string MsgExhaustedKey = "ExhaustedKey";

        /// <summary>
        /// Кодирует строку запроса перед отправкой серверу.
        /// </summary>
        /// <param name="requestString">Строка для отправки на сервер.</param>
        /// <param name="pwd">Ключ кодировки.</param>
        /// <returns>Закодированная строка.</returns>
        private string EncodeRequest(string requestString, string pwd)
        {
            // Code page 1251 gives one byte per character, so L below equals buffer.Length.
            var buffer = encoding.GetBytes(requestString);
            var L = requestString.Length;
            var l = pwd.Length;
            // Scrambling starts at the middle byte and walks the buffer circularly: each byte k is
            // XORed with a key character and with the byte before it (k1), which an earlier step
            // may already have changed. For L = 4 the order is k = 2, 3, 0, 1, with k1 = 1, 2, 3,
            // 0.
            var k2 = L / 2;
            var k = 0;
            var k1 = 0;
            var P1 = 0;
            for (var i = 0; i < L; i++)
            {
                k = (i + k2) % L;
                k1 = (k - 1 + L) % L;
                // The key index moves with i and wraps at the key length; after the byte cast, a
                // key character above 255 contributes only its low byte. An empty key with a
                // non-empty request divides by zero here.
                P1 = (i + k2) % l;
                buffer[k] = (byte)(buffer[k] ^ pwd[P1] ^ buffer[k1]);
            }
            // Each byte becomes two lowercase hex digits, so the output is twice the input length
            // and holds only 0-9 and a-f, which the urlencoded POST bodies carry without escaping.
            // An empty request yields an empty string.
            var result = string.Empty;
            foreach (var b in buffer)
            {
                result += b.ToString("x2");
            }
            return result;
        }

        /// <summary>
        /// Раскодирует ответ сервера.
        /// </summary>
        /// <param name="responseString">Строка с ответом сервера.</param>
        /// <param name="pwd">Ключ кодировки.</param>
        /// <returns>Раскодированный ответ сервера.</returns>
        private string DecodeResponse(string responseString, string pwd)
        {
            // Two hex characters per byte; with an odd length the last character is dropped, and a
            // non-hex pair makes byte.Parse throw.
            var responseStringLength = responseString.Length / 2;
            var buffer = new byte[responseStringLength];
            for (var i = 0; i < responseStringLength; i++)
            {
                buffer[i] = byte.Parse(responseString.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
            }

            var L = buffer.Length;
            var l = pwd.Length;
            var k2 = L / 2;
            var k = 0;
            var k1 = 0;
            var P1 = 0;

            // Runs the encoding steps in reverse order, i from L-1 down to 0. For a buffer longer
            // than one byte, buffer[k1] holds at each step the value it had when that step was
            // applied during encoding, so XORing again with it and the same key character restores
            // byte k.
            for (var i = L - 1; i >= 0; i--)
            {
                k = (i + k2) % L;
                k1 = (k - 1 + L) % L;
                P1 = (i + k2) % l;
                buffer[k] = (byte)(buffer[k] ^ pwd[P1] ^ buffer[k1]);
            }
            // The restored bytes are read back as code page 1251 text.
            var str = encoding.GetString(buffer);
            return str;
        }

        /// <summary>
        /// Создаёт пятизначное контрольное число для запроса.
        /// </summary>
        /// <returns>Контрольное число.</returns>
        private static string CreateMagicNumber()
        {
            // Four random bytes read as an unsigned integer, reduced modulo 100000 to 0-99999 and
            // zero-padded to five digits, so 42 becomes 00042.
            var bytes = new byte[4];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            return (BitConverter.ToUInt32(bytes, 0) % 100000).ToString("D5");
        }

        /// <summary>
        /// MD5 of the UTF-8 bytes of input as 32 lowercase hex characters; the upload forms send
        /// passwords in this form instead of the plain text.
        /// </summary>
        public string GetMD5HashString(string input)
        {
            var provider = new MD5CryptoServiceProvider();
            var bytes = UTF8Encoding.UTF8.GetBytes(input);
            bytes = provider.ComputeHash(bytes);
            var hashString = new StringBuilder();
            foreach (var b in bytes)
            {
                hashString.Append(b.ToString("x2").ToLower());
            }
            return hashString.ToString();
        }

        /// <summary>
        /// Same digest as GetMD5HashString, returned as the raw 16 bytes.
        /// </summary>
        public byte[] GetMD5Hash(string input)
        {
            var provider = new MD5CryptoServiceProvider();
            var bytes = UTF8Encoding.UTF8.GetBytes(input);
            bytes = provider.ComputeHash(bytes);
            return bytes;
        }

        /// <summary>
        /// Raw 16-byte MD5 of an existing byte array, with no text encoding step.
        /// </summary>
        public static byte[] GetMD5Hash(byte[] input)
        {
            var provider = new MD5CryptoServiceProvider();
            var bytes = provider.ComputeHash(input);
            return bytes;
        }

        /// <summary>
        /// Получает md5 хеш для файла.
        /// </summary>
        /// <param name="filePath">Путь до файла.</param>
        /// <returns>Строчка с md5 хэшем.</returns>
        public static string GetMD5HashFromFile(string filePath)
        {
            try
            {
                // Any failure, such as a missing or unreadable file, is logged and turned into an
                // empty string, so callers get an empty signature instead of an exception.
                var file = new System.IO.FileStream(filePath, System.IO.FileMode.Open);
                System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                var retVal = md5.ComputeHash(file);
                file.Close();

                // 32 lowercase hex digits, the same format as GetMD5HashString.
                var sb = new System.Text.StringBuilder();
                for (var i = 0; i < retVal.Length; i++)
                {
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch (Exception e)
            {
                BugReporter.Log(e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Получает статус видео.
        /// </summary>
        /// <param name="projectId">Код для обновления проекта.</param>
        /// <param name="videoSign">Подпись видео.</param>
        /// <param name="userLogin">Логин пользователя.</param>
        /// <param name="userPwd">Пароль пользователя.</param>
        /// <returns>Статус видео.</returns>
        public VideoStatus GetVideoStatus(string projectId, string videoSign, string userLogin, string userPwd)
        {
            // Ten-second timeout. SendForm is called outside the try below, so a failure in
            // SendForm reaches the caller as an exception, while failures in GetResponse become
            // RequestError.
            var req = (HttpWebRequest)WebRequest.Create(Settings.Default.VideoStatusUrl);
            req.Timeout = 10000;
            
            // Make a POST request to the server
            using (var form = new MultiPartForm(req))
            {
                // Form fields
                form.AddData("ProjectId", projectId);
                form.AddData("VideoSign", videoSign);
                form.AddData("UserLogin", userLogin);
                // The password is sent as its MD5 hex string, not as entered.
                form.AddData("UserPwd", GetMD5HashString(userPwd));
                // Send it off to the server
                form.SendForm();
            }

            // We recieve an answer from the server
            var response = string.Empty;
            try
            {
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
                    {
                        response = sr.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                BugReporter.Log(ex);
                return VideoStatus.RequestError;
            }
            // An empty body counts as a request error, not as an absent video.
            if (string.IsNullOrEmpty(response))
            {
                return VideoStatus.RequestError;
            }
            // If server response contains FLV_EXIST flag.
            // video already exists on server
            if (response.IndexOf("FLV_EXIST") != -1)
            {
                // FLV_EXIST anywhere in the body, as a substring, means Already; any other
                // non-empty body means Absent.
                return VideoStatus.Already;
            }
            else
            {
                return VideoStatus.Absent;
            }
        }

        /// <summary>
        /// Добавляет проект на сайт.
        /// </summary>
        /// <param name="projectName">Название проекта.</param>
        /// <param name="avsPath">Путь до файла проекта.</param>
        /// <param name="videoPath">Путь до файла видео.</param>
        /// <param name="userLogin">Логин пользователя.</param>
        /// <param name="userPwd">Пароль пользователя.</param>
        /// <param name="projectId">Код для обновления проекта.</param>
        /// <returns>Результат загрузки проекта.</returns>
        public AddProjectResult SendProjectToSite(string projectName, string avsPath, 
                            string videoPath, string userLogin, string userPwd, string projectId)
        {
            // Hashed first; when reading the video fails this is the empty string and the upload
            // still goes ahead.
            var flvSign = GetMD5HashFromFile(videoPath);

            var videoStatus = VideoStatus.Absent;
            // The server is asked about the video only for an existing project; with an empty
            // projectId the video is always uploaded.
            if (!string.IsNullOrEmpty(projectId))
            {
                videoStatus = GetVideoStatus(projectId, flvSign, userLogin, userPwd);
            }

            // A screenshot is attached only if screen.jpg already exists in the temp folder; this
            // method does not create it.
            var screenPath = Path.GetTempPath() + "screen.jpg";
            var result = AddProjectResult.ErrorParameters;
            var req = (HttpWebRequest)WebRequest.Create(Settings.Default.AddProjectUrl);
            // Timeout of 300000 ms, five minutes, against ten seconds for the status check.
            req.Timeout = 300000;

            using (var form = new MultiPartForm(req))
            {
                // Starts at 1 so the percentage below never divides by zero before LengthChanged
                // reports the real total.
                long length = 1;

                form.AddData("ProjectName", projectName);
                form.AddFile("AVSData", avsPath);
                form.AddData("AVSSign", GetMD5HashFromFile(avsPath));

                // When the server already has this video for the project, neither the video file
                // nor its signature is sent; only the project file and its MD5 go up.
                if (videoStatus != VideoStatus.Already)
                {
                    form.AddFile("VideoData", videoPath);
                    form.AddData("VideoSign", flvSign);
                }

                form.AddData("UserLogin", userLogin);
                form.AddData("UserPwd", GetMD5HashString(userPwd));

                if (File.Exists(screenPath))
                {
                    form.AddFile("ScreenImage", screenPath);
                }

                // projectId is passed as given, even when null or empty.
                form.AddData("ProjectId", projectId);

                form.LengthChanged += (s, e) => length = e.Value;
                // Progress percent is position * 100 / total: 2,500,000 of 10,000,000 bytes
                // reports 25. The null-conditional call skips reporting when no MarkupResizer is
                // set.
                form.PositionChanged += (s, e) =>
                                            {
                                                var pc = (double)e.Value * 100 / (double)length;
                                                ApiHelper.MarkupResizer?.SetProgress(pc);
                                            };

                // Send it off to the server
                form.SendForm();
            }
            // We recieve an answer from the server
            var response = string.Empty;
            try
            {
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
                    {
                        response = sr.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while getting or reading the response, not only a timeout, is
                // reported as TimeoutExpired.
                BugReporter.Log(ex);
                return AddProjectResult.TimeoutExpired;
            }
            if (string.IsNullOrEmpty(response))
            {
                return AddProjectResult.UploadError;
            }

            // Upload is successfull.
            if (response.IndexOf("UPLOAD_SUCCESS") != -1)
            {
                // Success is any body containing UPLOAD_SUCCESS; the second '|'-separated field
                // becomes ProjectId, so UPLOAD_SUCCESS|123 sets 123. Without a '|' the previous
                // ProjectId is kept.
                var idString = response.Split(new[] { '|' });
                if (idString.Length > 1)
                {
                    ProjectId = idString[1];
                }

                result = AddProjectResult.UploadSuccess;
                return result;
            }
            // Other replies must match exactly; the checksum failures and any unknown text all map
            // to UploadError.
            switch (response)
            {
                case "UPLOAD_ERROR":
                    result = AddProjectResult.UploadError;
                    break;

                case "FAILED_AVS_CHECKSUM":
                    result = AddProjectResult.UploadError;
                    break;

                case "FAILED_FLV_CHECKSUM":
                    result = AddProjectResult.UploadError;
                    break;

                case "USER_NOT_REGISTERED":
                    result = AddProjectResult.UserNotRegistered;
                    break;

                case "USER_LOGIN_ERROR":
                    result = AddProjectResult.UserLoginError;
                    break;

                case "USER_NOT_ACTIVATED_LIMIT_EXCEPT":
                    result = AddProjectResult.UserNotActivatedLimitExcept;
                    break;

                default:
                    result = AddProjectResult.UploadError;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Регистрирует пользователя.
        /// </summary>
        /// <param name="mail">E-Mail пользователя.</param>
        /// <param name="language">Язык пользователя.</param>
        /// <returns>Результат регистрации.</returns>
        public RegisterUserResult RegisterUser(string mail, string language)
        {
            var webReq = (HttpWebRequest)WebRequest.Create(Settings.Default.RegisterUserUrl);
            // Form-urlencoded POST; every value is EncodeRequest hex output, and username is
            // always sent empty.
            webReq.ContentType = "application/x-www-form-urlencoded";
            webReq.Method = "POST";
            webReq.KeepAlive = true;
            var usermail = EncodeRequest(mail, pwdclient);
            // A fresh number for each call; the decoded reply must end with it, so a reply
            // carrying a different number matches no result and gives Error.
            var magicnumber = CreateMagicNumber();
            var checkString = EncodeRequest(magicnumber, pwdclient); // Используется при отправке сообщения на сервер
            var lang = EncodeRequest(language, pwdclient);
            var postData = string.Format("username={0}&usermail={1}&lang={2}&magicnumber={3}", "", usermail, lang, checkString);
            // The POST body in code page 1251; ContentLength is set to its byte count before the
            // request stream is opened.
            var data = encoding.GetBytes(postData);
            webReq.ContentLength = data.Length;
            webReq.Timeout = 20000;

            // Writing the body is outside the try, so a connection failure here reaches the caller
            // as an exception instead of TimeoutExpired.
            using (var stream = webReq.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }
            var sSsignature = string.Empty;
            try
            {
                using (var webResp = (HttpWebResponse)webReq.GetResponse())
                {
                    using (var srResp = new StreamReader(webResp.GetResponseStream()))
                    {
                        sSsignature = srResp.ReadToEnd();
                    }
                }
            }
            catch (Exception e)
            {
                BugReporter.Log(e);
                return RegisterUserResult.TimeoutExpired;
            }

            // The reply is split at the first newline into the hex-encoded payload and the hex DER
            // signature. A reply with no newline makes Substring throw here, outside the try.
            var pos = sSsignature.IndexOf("\n");
            var valStr = sSsignature.Substring(0, pos);
            // Decoded with the server key now, but the text is used only after the signature check
            // passes.
            var response = DecodeResponse(valStr, pwdserver);

            var checkStrLength = sSsignature.Length;
            var checkStr = sSsignature.Substring(pos + 1, checkStrLength - pos - 1);
            // The signature covers the payload as it arrived, still hex and encoded, not the
            // decoded text; ChekSignature takes the signature first.
            var correctSign = ChekSignature(checkStr, valStr);
            if (!correctSign)
            {
                return RegisterUserResult.SignatureError;
            }
            if (string.IsNullOrEmpty(response))
            {
                return RegisterUserResult.Error;
            }

            // Comparisons ignore case and need the exact keyword followed by this call's magic
            // number; anything else is Error.
            if (response.Equals(MsgRegisterSuccess + magicnumber, StringComparison.InvariantCultureIgnoreCase))
            {
                return RegisterUserResult.RegisterSuccess;
            }
            if (response.Equals(MsgExistentMail + magicnumber, StringComparison.InvariantCultureIgnoreCase))
            {
                return RegisterUserResult.ExistentMail;
            }
            if (response.Equals(MsgExistentName + magicnumber, StringComparison.InvariantCultureIgnoreCase))
            {
                return RegisterUserResult.ExistentName;
            }
            return RegisterUserResult.Error;
        }

        /// <summary>
        /// Получает статус пользователя.
        /// </summary>
        /// <param name="name">Имя пользователя.</param>
        /// <param name="pwd">Пароль пользователя.</param>
        /// <returns>Статус пользователя.</returns>
        public StatusUserResult GetUserStatus(string name, string pwd)
        {
            var webReq = (HttpWebRequest)WebRequest.Create(Settings.Default.CheckUserUrl);
            webReq.ContentType = "application/x-www-form-urlencoded";
            webReq.Method = "POST";
            webReq.KeepAlive = true;
            var username = EncodeRequest(name, pwdclient);
            var pass = EncodeRequest(pwd, pwdclient);
            // The decimal serial number of volume C: is sent as userinfo alongside the name and
            // password.
            var userinfo = EncodeRequest(GetVolumeSerial("C"), pwdclient);
            var magicnumber = CreateMagicNumber();
            var checkString = EncodeRequest(magicnumber, pwdclient); // Используется при отправке сообщения на сервер
            var postData = string.Format("username={0}&userpass={1}&userinfo={2}&magicnumber={3}", username, pass, userinfo, checkString);
            var data = encoding.GetBytes(postData);
            webReq.ContentLength = data.Length;
            webReq.Timeout = 20000;
            var sSsignature = string.Empty;

            // Unlike RegisterUser and RegisterUserKey, the body write is inside the try, so
            // connection failures here also return TimeoutExpired.
            try
            {
                using (var stream = webReq.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }
                using (var webResp = (HttpWebResponse)webReq.GetResponse())
                {
                    using (var srResp = new StreamReader(webResp.GetResponseStream()))
                    {
                        sSsignature = srResp.ReadToEnd();
                    }
                }
            }
            catch (Exception e)
            {
                BugReporter.Log(e);
                return StatusUserResult.TimeoutExpired;
            }
            // Same reply layout as RegisterUser: payload line, newline, signature; a reply without
            // a newline throws here.
            var pos = sSsignature.IndexOf("\n");
            var valStr = sSsignature.Substring(0, pos);
            var response = DecodeResponse(valStr, pwdserver);

            var checkStrLength = sSsignature.Length;
            var checkStr = sSsignature.Substring(pos + 1, checkStrLength - pos - 1);
            var correctSign = ChekSignature(checkStr, valStr);
            if (!correctSign)
            {
                return StatusUserResult.SignatureError;
            }
            if (string.IsNullOrEmpty(response))
            {
                return StatusUserResult.Error;
            }

            // Six accepted keywords; TrialPeriod and TrialPeriodPlus are separate results, and
            // because matching is whole-string equality their order does not matter.
            if (response.Equals(MsgActivated + magicnumber, StringComparison.InvariantCultureIgnoreCase))
            {
                return StatusUserResult.Activated;
            }
            if (response.Equals(MsgWrongInfo + magicnumber, StringComparison.InvariantCultureIgnoreCase))
            {
                return StatusUserResult.WrongInfo;
            }
            if (response.Equals(MsgTrialPeriod + magicnumber, StringComparison.InvariantCultureIgnoreCase))
            {
                return StatusUserResult.TrialPeriod;
            }
            if (response.Equals(MsgBlocked + magicnumber, StringComparison.InvariantCultureIgnoreCase))
            {
                return StatusUserResult.Blocked;
            }
            if (response.Equals(MsgUnknownUser + magicnumber, StringComparison.InvariantCultureIgnoreCase))
            {
                return StatusUserResult.UnknownUser;
            }
            if (response.Equals(MsgTrialPeriodPlus + magicnumber, StringComparison.InvariantCultureIgnoreCase))
            {
                return StatusUserResult.TrialPeriodPlus;
            }
            return StatusUserResult.Error;
        }

        /// <summary>
        /// Registers a key for a mail address, sending the key, an empty username, the mail and
        /// volume C:'s serial, all encoded, with a magic number; the reply is handled as in
        /// RegisterUser.
        /// </summary>
        public StatusRegisterKeyResult RegisterUserKey(string key, string mail)
        {
            var webReq = (HttpWebRequest)WebRequest.Create(Settings.Default.RegisterKeyUrl);
            webReq.ContentType = "application/x-www-form-urlencoded";
            webReq.Method = "POST";
            webReq.KeepAlive = true;
            var encodKey = EncodeRequest(key, pwdclient);
            var magicnumber = CreateMagicNumber();
            var checkString = EncodeRequest(magicnumber, pwdclient); // Используется при отправке сообщения на сервер
            var usermail = EncodeRequest(mail, pwdclient);
            var userinfo = EncodeRequest(GetVolumeSerial("C"), pwdclient);
            var postData = string.Format("key={0}&username={1}&usermail={2}&userinfo={3}&magicnumber={4}", encodKey, "", usermail, userinfo, checkString);
            var data = encoding.GetBytes(postData);
            webReq.ContentLength = data.Length;
            webReq.Timeout = 20000;

            // As in RegisterUser, the body write is outside the try, so connection failures
            // surface as exceptions.
            using (var stream = webReq.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }
            var sSsignature = string.Empty;

            try
            {
                using (var webResp = (HttpWebResponse)webReq.GetResponse())
                {
                    using (var srResp = new StreamReader(webResp.GetResponseStream()))
                    {
                        sSsignature = srResp.ReadToEnd();
                    }
                }
            }
            catch (Exception e)
            {
                BugReporter.Log(e);
                return StatusRegisterKeyResult.TimeoutExpired;
            }
            var pos = sSsignature.IndexOf("\n");
            var valStr = sSsignature.Substring(0, pos);
            var response = DecodeResponse(valStr, pwdserver);

            var checkStrLength = sSsignature.Length;
            var checkStr = sSsignature.Substring(pos + 1, checkStrLength - pos - 1);
            var correctSign = ChekSignature(checkStr, valStr);
            // A failed signature check returns Error here, where the other two calls return a
            // separate SignatureError.
            if (!correctSign)
            {
                return StatusRegisterKeyResult.Error;
            }
            if (string.IsNullOrEmpty(response))
            {
                return StatusRegisterKeyResult.Error;
            }

            // Five accepted keywords, each followed by this call's magic number; any other text is
            // Error.
            if (response.Equals(MsgRegisterSuccess + magicnumber, StringComparison.InvariantCultureIgnoreCase))
            {
                return StatusRegisterKeyResult.RegisterSuccess;
            }
            if (response.Equals(MsgUnknownUser + magicnumber, StringComparison.InvariantCultureIgnoreCase))
            {
                return StatusRegisterKeyResult.UnknownUser;
            }
            if (response.Equals(MsgUnknownKey + magicnumber, StringComparison.InvariantCultureIgnoreCase))
            {
                return StatusRegisterKeyResult.UnknownKey;
            }
            if (response.Equals(MsgReservedKey + magicnumber, StringComparison.InvariantCultureIgnoreCase))
            {
                return StatusRegisterKeyResult.ReservedKey;
            }
            if (response.Equals(MsgExhaustedKey + magicnumber, StringComparison.InvariantCultureIgnoreCase))
            {
                return StatusRegisterKeyResult.ExhaustedKey;
            }
            return StatusRegisterKeyResult.Error;
        }

        ///<summary>
        ///Проверяет подпись ответа с сервера.
        ///</summary>
        ///<param name = "valStr">Строка со знаками ASCII, обозначающими подпись.</param>
        ///<param name = "checkStr">Проверяемая строка.</param>
        ///<returns> 
        ///Если подпись достоверна(ответ сервера не подделан),возвращает true,
        ///в противном случае - false.
        ///</returns>
        public bool ChekSignature(string valStr, string checkStr)
        {
            if (DSADeformatter == null)
                return false;
            // valStr holds the signature as hex. Characters are taken in pairs, each pair parsed
            // as one byte, so 3a0f gives 0x3A, 0x0F; a trailing odd character is left unused, and
            // a non-hex pair throws.
            var fill = 1;
            var bSignature = new List<byte>();
            var fillstr = string.Empty;
            foreach (var c in valStr)
            {
                fillstr += c;
                if (fill % 2 == 0)
                {
                    bSignature.Add(byte.Parse(fillstr, System.Globalization.NumberStyles.HexNumber));
                    fillstr = string.Empty;
                }
                fill++;
            }

            // The signature arrives DER-encoded; the deformatter needs the 40-byte r followed by s
            // form.
            var SignatureToCheck = ConvertToP1363Signature(bSignature.ToArray());
            // The signed text is hashed as UTF-8 with SHA-1, and the 20-byte hash is verified
            // against the imported key.
            var SignatureToCheckString = encodingUTF8.GetBytes(checkStr);
            var sha = new SHA1Managed();
            var SignatureToCheckConvert = sha.ComputeHash(SignatureToCheckString);

            var Blok = DSADeformatter.VerifySignature(SignatureToCheckConvert, SignatureToCheck);
            if (Blok)
                return true;
            else
                return false;
        }

        ///<summary>
        ///Возвращает объект DSACryptoServiceProvider,
        ///инициализируя его значениями атрибутов ключа,
        ///записанных в XML файле.
        ///</summary>
        ///<param name = "sr">Объект StreamReader — обертка для XML файла,
        ///хранящего значения атрибутов ключа.</param>
        ///<returns>Объект DSACryptoServiceProvider — провайдер ключа.</returns>
        private DSACryptoServiceProvider ImportKey(StreamReader sr)
        {
            // Loads the DSA parameters from the XML text; verification needs only the public part.
            var publicKey = new DSACryptoServiceProvider();
            var xmlPublicKey = sr.ReadToEnd();
            publicKey.FromXmlString(xmlPublicKey);
            publicKey.PersistKeyInCsp = true;
            return publicKey;
        }

        /// <summary>
        /// Конвертирует сигнатуру ASN1 в P1363.
        /// </summary>
        /// <param name="asn1sig">Сигнатура ASN1.</param>
        /// <returns>Сигнатура P1363.</returns>
        private byte[] ConvertToP1363Signature(byte[] asn1sig)
        {
            // Reads a DER SEQUENCE holding two INTEGERs, r then s.
            var parser = new AsnParser(asn1sig);
            parser.NextSequence();
            var r = parser.NextInteger();
            var s = parser.NextInteger();
            // The output holds r in bytes 0-19 and s in bytes 20-39, each right-aligned.
            var p1363Sig = new byte[40];
            if (r.Length <= 21)
            {
                // DER adds a leading zero byte when the top bit is set, giving 21 bytes; that zero
                // is dropped. A 21-byte value with a nonzero first byte, or anything longer,
                // leaves this half all zeros.
                if (r.Length == 21 && r[0] != 0)
                {
                }
                else
                {
                    if (r.Length == 21)
                    {
                        Array.Copy(r, 1, p1363Sig, 0, 20);
                    }
                    else if (r.Length == 20)
                    {
                        Array.Copy(r, 0, p1363Sig, 0, 20);
                    }
                    else
                    {
                        // Shorter values are right-aligned with leading zeros, so a 19-byte r
                        // starts at offset 1.
                        var L = r.Length;
                        var startPos = 20 - L;
                        Array.Copy(r, 0, p1363Sig, startPos, L);
                    }
                }
            }

            if (s.Length <= 21)
            {
                if (s.Length == 21 && s[0] != 0)
                {
                }
                else
                {
                    if (s.Length == 21)
                    {
                        Array.Copy(s, 1, p1363Sig, 20, 20);
                    }
                    else if (s.Length == 20)
                    {
                        Array.Copy(s, 0, p1363Sig, 20, 20);
                    }
                    else
                    {
                        // Same for s within bytes 20-39, so a 19-byte s starts at offset 21.
                        var L = s.Length;
                        var startPos = 40 - L;
                        Array.Copy(s, 0, p1363Sig, startPos, L);
                    }
                }
            }
            return p1363Sig;
        }

        /// <summary>
        /// Win32 call used here only for the volume serial number; the name buffers are filled but
        /// not read.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern long GetVolumeInformation(string PathName,
               StringBuilder VolumeNameBuffer,
               UInt32 VolumeNameSize,
               ref UInt32 VolumeSerialNumber,
               ref UInt32 MaximumComponentLength,
               ref UInt32 FileSystemFlags,
               StringBuilder FileSystemNameBuffer,
               UInt32 FileSystemNameSize);

        /// <summary>
        /// Получает серийный номер тома.
        /// </summary>
        /// <param name="strDriveLetter">Буква тома.</param>
        /// <returns>Серийный номер тома.</returns>
        public static string GetVolumeSerial(string strDriveLetter)
        {
            UInt32 sNum = 0;                // serial number
            UInt32 maxFileNameLength = 0;   // file name length
            var vName = new StringBuilder(256); // volume name buffer
            UInt32 flags = 0;               // file  system flags
            var sysName = new StringBuilder(256);  // file system name buffer
            // Turns a drive letter such as C into the root path C:\ that the call takes.
            strDriveLetter += ":\\";
            GetVolumeInformation(strDriveLetter, vName, (uint)vName.Capacity, ref sNum,
                                    ref maxFileNameLength, ref flags, sysName,
                                    (uint)sysName.Capacity);
            // The 32-bit serial number as a plain decimal string, for example 1234567890.
            return Convert.ToString(sNum);
        }

		/// <summary>
		/// Runs RegisterUserKey on a thread-pool thread through the delegate's BeginInvoke, then
		/// calls ShowIndeterminate on the calling thread.
		/// </summary>
		public StatusRegisterKeyResult BeginInvokeRegisterKeyOnServer(string key, string mail)
        {
            var res = StatusRegisterKeyResult.Error;
            Action exp = () =>
            {
                try
                {
                    res = RegisterUserKey(key, mail);
                }
                finally
                {
                    // Close runs whether the request returned or threw.
                    ApiHelper.MarkupResizer.Close();
                }
            };
                                   
            var ar = exp.BeginInvoke(null, null);
            ApiHelper.MarkupResizer.ShowIndeterminate("Register user key...", false, true);
            // EndInvoke waits for the worker and rethrows any exception it raised; res is read
            // only after that, so it holds the worker's result.
            exp.EndInvoke(ar);
            return res;
        }

        /// <summary>
        /// Same pattern as BeginInvokeRegisterKeyOnServer, wrapping RegisterUser.
        /// </summary>
        public RegisterUserResult BeginEnvokeRegisterUser(string mail, string lng)
        {
            var regusrRes = RegisterUserResult.Error;
            Action exp = () =>
                             {
                                 try
                                 {
                                     regusrRes = RegisterUser(mail, lng);
                                 }
                                 finally
                                 {
                                     ApiHelper.MarkupResizer.Close();
                                 }
                             };
            var ar = exp.BeginInvoke(null, null);
            ApiHelper.MarkupResizer.ShowIndeterminate("Register user...", false, true);
            exp.EndInvoke(ar);
            return regusrRes;
        }

        public StatusUserResult BeginEnvokeGetUserStatus(string name, string pwd)
        {
            var res = StatusUserResult.Error;
            Action exp = () =>
            {
                try
                {
                    // The password is lowercased before GetUserStatus encodes it.
                    res = GetUserStatus(name, pwd.ToLower());
                }
                finally
                {
                    ApiHelper.MarkupResizer.Close();
                }
            };
            var ar = exp.BeginInvoke(null, null);
            ApiHelper.MarkupResizer.ShowIndeterminate("Get user status...", false, true);
            exp.EndInvoke(ar);
            return res;
        }
    }
}
