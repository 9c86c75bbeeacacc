/*
 * Builds and sends a multipart/form-data POST through an HttpWebRequest. The constructor sets the
 * method, a random boundary and the content type. AddData and AddFile queue text fields and file
 * paths in order. SendForm first computes the exact body size for ContentLength, then streams
 * every part with WriteForm. WriteForm raises PositionChanged as bytes are written and DataSended
 * at the end. Length is only filled in by SendForm, and Position accumulates across writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Calmeno.Editor.ServerInteraction
{
    public class MultiPartForm : IDisposable
    {
        /// <summary>
        /// With the 32-character boundary, a field named a with value 1 encodes to 83 bytes: 36 for
        /// the boundary line and 47 for the rest.
        /// </summary>
        private const string templateData = "--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n";
        private const string templateFile = "--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: {3}\r\n\r\n";
        /// <summary>
        /// The closing delimiter adds two dashes after the boundary, for 40 bytes in total.
        /// </summary>
        private const string templateEnd = "--{0}--\r\n\r\n";

        public event EventHandler<EventArgs<long>> PositionChanged;
        public event EventHandler<EventArgs<long>> LengthChanged;
        public event EventHandler<EventArgs> DataSended;
       
        private readonly HttpWebRequest _request;
        private readonly string _boundary;
        private long _length;
        private long _position;

        public long Length
        {
            get { return _length; }
        }

        public long Position
        {
            get { return _position; }
        }

        private readonly Dictionary<string, string> _mimeTypes = new Dictionary<string, string>
        { 
            { ".avs", "application/octet-stream" }, 
            { ".avsx", "text/xml" },
            { ".xml", "text/xml" },
            { ".txt", "text/plain" }, 
            { ".exe", "application/octet-stream" }, 
            { ".zip", "application/x-compressed" }, 
            { ".jpg", "image/jpeg" }, 
            { ".bmp", "image/bmp" }, 
            { ".png", "image/png" }, 
            { ".gif", "image/gif" }, 
            { ".flv", "video/x-flv"},
            { ".avi", "video/avi"},
            { ".mpg", "video/mpeg"},
            { ".mp4", "video/mp4"},
        };

        private readonly List<MultiPartFormPair> _formData = new List<MultiPartFormPair>();

        public MultiPartForm(HttpWebRequest request)
        {
            _request = request;
            // The boundary is the 32 lowercase hex digits of an MD5 hash, so its length is fixed.
            _boundary = string.Format("{0}", GetMd5());

            request.Method = "POST";
            request.ContentType = string.Format("multipart/form-data; boundary={0}", _boundary);
            request.KeepAlive = true;
            request.UserAgent = "Calmeno Editor";
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        public bool AddData(string name, string value)
        {
            // Text fields are always accepted. Files are checked for existence only here, so a
            // file deleted before sending fails later.
            _formData.Add(new MultiPartFormPair{ Name = name, Value = value, Type = MultiPartFormValueType.Data});
            return true;
        }

        public bool AddFile(string name, string file)
        {
            if (File.Exists(file))
            {
                _formData.Add(new MultiPartFormPair { Name = name, Value = file, Type = MultiPartFormValueType.File });
                return true;
            }
            return false;
        }

        public void SendForm()
        {
            // ContentLength must be known before the request stream is opened, because write
            // buffering is turned off below.
            GetRequestSize();
            _position = 0;
            _request.ContentLength = _length;
            // With buffering off, bytes go out as they are written, so the position events track
            // the actual upload.
            _request.AllowWriteStreamBuffering = false;

            using (Stream stream = _request.GetRequestStream())
            {
                WriteForm(stream);
            }
        }

        /// <summary>
        /// Writes the body SendForm sends; a browser that posts the form itself takes it from
        /// here.
        /// </summary>
        public void WriteForm(Stream stream)
        {
                // Parts are written in the order they were added, and the sizes must match
                // GetRequestSize byte for byte. Position is not reset here, because only SendForm
                // sets it to zero.
                foreach (var pair in _formData)
                {
                    switch (pair.Type)
                    {
                        case MultiPartFormValueType.Data:
                            byte[] data = Encoding.UTF8.GetBytes(string.Format(templateData, _boundary, pair.Name, pair.Value));
                            stream.Write(data, 0, data.Length);
                            _position += data.Length;
                            if (PositionChanged != null)
                                PositionChanged(this, new EventArgs<long>(_position));
                            break;
                        case MultiPartFormValueType.File:
                            using (
                                FileStream fileStream = new FileStream(pair.Value, FileMode.Open, FileAccess.Read))
                            {
                                fileStream.Seek(0, SeekOrigin.Begin);
                                byte[] fileHeader = Encoding.UTF8.GetBytes(string.Format(templateFile, _boundary, pair.Name, Path.GetFileName(pair.Value), GetMimeType(pair.Value)));
                                stream.Write(fileHeader, 0, fileHeader.Length);
                                _position += fileHeader.Length;

                                // The file is copied in 64 KB chunks, with a position event after
                                // each one. The file header itself raises no event of its own.
                                byte[] buffer = new byte[65536];
                                int readed;
                                while ((readed = fileStream.Read(buffer, 0, 65536)) > 0)
                                {
                                    stream.Write(buffer, 0, readed);
                                    stream.Flush();
                                    _position += readed;
                                    if (PositionChanged != null)
                                        PositionChanged(this, new EventArgs<long>(_position));
                                }
                                // This CRLF ends the file body before the next boundary.
                                // GetRequestSize counts it as newLine.Length.
                                byte[] newLine = Encoding.UTF8.GetBytes("\r\n");
                                stream.Write(newLine, 0, newLine.Length);
                                _position += newLine.Length;

                                fileStream.Close();
                            }
                            break;
                    }
                }
                byte[] end = Encoding.UTF8.GetBytes(string.Format(templateEnd, _boundary));
                stream.Write(end, 0, end.Length);
                _position += end.Length;
                stream.Flush();
                if (PositionChanged != null)
                    PositionChanged(this, new EventArgs<long>(_position));
                if (DataSended != null)
                    DataSended(this, EventArgs.Empty);
        }

        /// <summary>
        /// Mirrors WriteForm to compute the exact body length. Text parts and file headers are
        /// measured as UTF-8 bytes, while file bodies use their size on disk plus a 2-byte CRLF.
        /// </summary>
        private void GetRequestSize()
        {
            _length = 0;
            byte[] newLine = Encoding.UTF8.GetBytes("\r\n");
            foreach (var pair in _formData)
            {
                switch (pair.Type)
                {
                    case MultiPartFormValueType.Data:
                        _length += Encoding.UTF8.GetBytes(string.Format(templateData, _boundary, pair.Name, pair.Value)).Length;
                        break;
                    case MultiPartFormValueType.File:
                        _length += Encoding.UTF8.GetBytes(string.Format(templateFile, _boundary, pair.Name, Path.GetFileName(pair.Value), GetMimeType(pair.Value))).Length;
                        // A file that changes size between this step and the write makes the
                        // declared length wrong.
                        _length += new FileInfo(pair.Value).Length + newLine.Length;
                        break;
                }
            }
            _length += Encoding.UTF8.GetBytes(string.Format(templateEnd, _boundary)).Length;
            // _length always includes the end delimiter, so it is positive and the event always
            // fires when a handler is attached.
            if (_length > 0 && LengthChanged != null)
                LengthChanged(this, new EventArgs<long>(_length));
        }

        private string GetMimeType(string file)
        {
            string extension = Path.GetExtension(file);
            // The lookup lowercases the extension, so photo.JPG maps to image/jpeg. An unmapped or
            // missing extension yields "unknown".
            if (!string.IsNullOrEmpty(extension) && _mimeTypes.ContainsKey(extension.ToLower()))
                return _mimeTypes[extension.ToLower()];
            else
                return "unknown";
        }

        private static string GetMd5()
        {
            System.Random rnd = new System.Random();
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                // The hashed input is the text of one random double, and each of the 16 hash bytes
                // becomes two hex digits.
                byte[] inputBytes = Encoding.UTF8.GetBytes(rnd.NextDouble().ToString());
                byte[] hash = md5.ComputeHash(inputBytes);
                return hash.Aggregate(string.Empty, (current, currentByte) => current + currentByte.ToString("x2"));
            }
        }
    }
}
