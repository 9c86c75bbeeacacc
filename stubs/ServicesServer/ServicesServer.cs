// Stand-in for the online-services server that 003_CalmenoEditorCommands/src/Service/ talks to (the real
// server can't be had). It keeps users, directories, service types and each user's services in memory and
// answers the XML the commands post: the <request> envelope in, a <response> holding <struct>/<list>/<var>
// out, laid out as ServiceDataRequestResponseCommandBase and its subclasses read it, and on failure the
// <struct> whose "type" var is Error and whose "message" var says why. It also serves, without a session, each
// service's page at PREFIX/service/ID (Service.LinkService, which the player opens in a popup or sidebar) and
// the file of a service whose type's form uploads one at PREFIX/picture/ID (current_url of its edit form).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Calmeno.Stubs.ServicesServer
{
    /// <summary>
    /// Serves every path under its prefix and tells the operations apart by the request's struct id, so all
    /// of ServiceData's server URLs may point at the same prefix. get_user_info opens a session (a cookie);
    /// every other operation works on the session's user. GET requests ask for a service's page or file.
    /// </summary>
    public class ServicesServer : LoopbackServer
    {
        private const string SessionCookie = "CALMENO_SERVICES_SESSION";
        private static readonly string[] FixedVars = { "id", "type", "name", "directory", "current_url" };

        private readonly string _prefix;
        private readonly string _passConst;
        private readonly List<XElement> _users;
        private readonly List<XElement> _directories;
        private readonly List<XElement> _types;
        private readonly List<StoredService> _services = new List<StoredService>();
        private readonly Dictionary<string, string> _sessions = new Dictionary<string, string>();
        private int _lastId;

        /// <summary>
        /// seed holds &lt;user login password name language/&gt;, &lt;directory id name/&gt; and
        /// &lt;service_type type name_ru name_en access about script creation_notes editing_notes&gt; with the
        /// type's form as a &lt;markup&gt; child; its pass_const attribute is the constant the client appends
        /// to the password before hashing (ServiceData.PassConst).
        /// </summary>
        public ServicesServer(string prefix, XElement seed)
            : base(prefix)
        {
            _prefix = prefix;
            _passConst = (string)seed.Attribute("pass_const") ?? "";
            _users = seed.Elements("user").ToList();
            _directories = seed.Elements("directory").ToList();
            _types = seed.Elements("service_type").ToList();
        }

        protected override void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (request.HttpMethod == "GET")
            {
                AnswerGet(request, response);
                return;
            }
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            XElement answer;
            try
            {
                answer = Dispatch(XElement.Parse(body), request, response);
            }
            catch (XmlException)
            {
                answer = Error("Malformed request");
            }
            Write(response, "application/xml", answer.ToString(SaveOptions.DisableFormatting));
        }

        private XElement Dispatch(XElement request, HttpListenerRequest httpRequest, HttpListenerResponse response)
        {
            var op = request.Element("struct");
            if (op == null)
            {
                return Error("Malformed request");
            }
            var operation = (string)op.Attribute("id");
            var language = (string)request.Element("language") ?? "en";
            var cookie = httpRequest.Cookies[SessionCookie];
            if (operation == "get_user_info")
            {
                if (cookie != null)
                {
                    _sessions.Remove(cookie.Value);
                }
                return GetUserInfo(request.Element("user"), response);
            }

            string login;
            if (cookie == null || !_sessions.TryGetValue(cookie.Value, out login))
            {
                return Error("Authorization required");
            }
            switch (operation)
            {
                case "get_service_types":
                    return Response(new XElement("list", new XAttribute("id", "service_types"),
                        _types.Select(x => ServiceTypeStruct(x, language))));
                case "get_services":
                    return Response(new XElement("list", new XAttribute("id", "services"),
                        _services.Where(x => x.Owner == login).Select(ServiceStruct)));
                case "get_directories":
                    return Response(new XElement("list", new XAttribute("id", "id"),
                        _directories.Select(x => new XElement("struct", Var("id", (string)x.Attribute("id")), Var("name", (string)x.Attribute("name"))))));
                case "get_service_form_create":
                    return GetServiceFormCreate(VarValue(op, "type"));
                case "get_service_form_edit":
                    return GetServiceFormEdit(FindService(login, VarValue(op, "id")));
                case "create_service":
                    return CreateService(login, op);
                case "edit_service":
                    return EditService(FindService(login, VarValue(op, "id")), op);
                case "delete_service":
                    return DeleteService(FindService(login, VarValue(op, "id")));
                default:
                    return Error("Unknown request " + operation);
            }
        }

        /// <summary>
        /// The client sends MD5Core.GetHashString(UTF-8 of password + PassConst) as hex; the case of the hex is
        /// not part of the check.
        /// </summary>
        private XElement GetUserInfo(XElement user, HttpListenerResponse response)
        {
            var login = user == null ? null : (string)user.Attribute("login");
            var hash = user == null ? null : (string)user.Attribute("password");
            var known = _users.SingleOrDefault(x => (string)x.Attribute("login") == login);
            if (known == null || hash == null
                || !string.Equals(Md5Hex((string)known.Attribute("password") + _passConst), hash, StringComparison.OrdinalIgnoreCase))
            {
                return Error("Wrong login or password");
            }
            var session = Guid.NewGuid().ToString("N");
            _sessions[session] = login;
            response.AppendHeader("Set-Cookie", SessionCookie + "=" + session + "; path=/");
            return Response(new XElement("struct", new XAttribute("id", "user_info"),
                Var("name", (string)known.Attribute("name") ?? login),
                Var("language", (string)known.Attribute("language") ?? "en")));
        }

        private XElement GetServiceFormCreate(string type)
        {
            var serviceType = FindType(type);
            if (serviceType == null)
            {
                return Error("Unknown service type " + type);
            }
            return Response(Markup(serviceType), FormStruct(serviceType, null));
        }

        private XElement GetServiceFormEdit(StoredService service)
        {
            if (service == null)
            {
                return Error("Unknown service");
            }
            var serviceType = FindType(service.Type);
            return Response(Markup(serviceType), FormStruct(serviceType, service));
        }

        /// <summary>
        /// The form's values: the service's stored fields, then, if the type's form has a file input, the address
        /// of the stored file as current_url, or an empty var for the input when no file is stored (the editor's
        /// form wires the input's button only when its var is there).
        /// </summary>
        private XElement FormStruct(XElement serviceType, StoredService service)
        {
            var fields = service == null ? new List<XElement>() : service.Fields;
            var input = FileInput(serviceType);
            var file = Field(fields, input);
            return new XElement("struct", new XAttribute("id", "service"), fields.Select(x => new XElement(x)),
                input == null || file != null ? null : Var(input, ""),
                file == null || file.Value == "" ? null : Var("current_url", _prefix + "picture/" + service.Id));
        }

        /// <summary>
        /// service/ID: an XHTML page with the service's name and the values of its form; picture/ID: the file
        /// its form uploaded (base64 in the var named after the form's file input).
        /// </summary>
        private void AnswerGet(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath.Substring(new Uri(_prefix).AbsolutePath.Length).Split('/');
            var service = path.Length == 2 ? _services.SingleOrDefault(x => x.Id == path[1]) : null;
            var file = service == null ? null : Field(service.Fields, FileInput(FindType(service.Type)));
            if (service != null && path[0] == "service")
            {
                var page = new XElement("html", new XElement("body", new XElement("p", new XElement("b", service.Name)),
                    service.Fields.Where(x => x != file && x.Name == "var").Select(x => new XElement("p", x.Value)),
                    file == null || file.Value == "" ? null : new XElement("img", new XAttribute("src", _prefix + "picture/" + service.Id))));
                Write(response, "text/html", page.ToString(SaveOptions.DisableFormatting));
            }
            else if (file != null && file.Value != "" && path[0] == "picture")
            {
                Write(response, "application/octet-stream", Convert.FromBase64String(file.Value));
            }
            else
            {
                response.StatusCode = 404;
                Write(response, "text/plain", "Not found");
            }
        }

        /// <summary>
        /// The name of the type's file input (the form sends the file as base64 in the var of that name).
        /// </summary>
        private static string FileInput(XElement serviceType)
        {
            var input = Markup(serviceType).Descendants("input").FirstOrDefault(x => (string)x.Attribute("type") == "file");
            return input == null ? null : (string)input.Attribute("name");
        }

        private static XElement Field(List<XElement> fields, string id)
        {
            return fields.FirstOrDefault(x => id != null && x.FirstAttribute != null && x.FirstAttribute.Value == id);
        }

        private XElement CreateService(string login, XElement op)
        {
            var serviceType = FindType(VarValue(op, "type"));
            if (serviceType == null)
            {
                return Error("Unknown service type " + VarValue(op, "type"));
            }
            if ((string)serviceType.Attribute("access") == "forbidden")
            {
                return Error("Access to this service type is forbidden");
            }
            var service = new StoredService
            {
                Owner = login,
                Id = (++_lastId).ToString(),
                Type = (string)serviceType.Attribute("type"),
                Created = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            };
            Fill(service, op);
            _services.Add(service);
            return Response(Var("id", service.Id));
        }

        private XElement EditService(StoredService service, XElement op)
        {
            if (service == null || service.Type != VarValue(op, "type"))
            {
                return Error("Unknown service");
            }
            Fill(service, op);
            return Result();
        }

        private XElement DeleteService(StoredService service)
        {
            if (service == null)
            {
                return Error("Unknown service");
            }
            _services.Remove(service);
            return Result();
        }

        /// <summary>
        /// The request carries id, type, name and directory first, then the form's own vars and lists,
        /// which are kept as they came and given back in the edit form.
        /// </summary>
        private static void Fill(StoredService service, XElement op)
        {
            service.Name = VarValue(op, "name");
            service.Directory = VarValue(op, "directory");
            service.Fields = op.Elements().Where(x => x.FirstAttribute == null || !FixedVars.Contains(x.FirstAttribute.Value))
                .Select(x => new XElement(x)).ToList();
        }

        private StoredService FindService(string login, string id)
        {
            return _services.SingleOrDefault(x => x.Owner == login && x.Id == id);
        }

        private XElement FindType(string type)
        {
            return _types.SingleOrDefault(x => (string)x.Attribute("type") == type);
        }

        private static XElement Markup(XElement serviceType)
        {
            return new XElement(serviceType.Element("markup") ?? new XElement("markup"));
        }

        private static XElement ServiceTypeStruct(XElement serviceType, string language)
        {
            var name = (string)serviceType.Attribute(language == "ru" ? "name_ru" : "name_en") ?? (string)serviceType.Attribute("type");
            return new XElement("struct",
                Var("type", (string)serviceType.Attribute("type")),
                Var("name", name),
                new[] { "name_ru", "name_en", "access", "about", "script", "creation_notes", "editing_notes" }
                    .Select(x => Var(x, (string)serviceType.Attribute(x) ?? (x == "access" ? "allowed" : ""))));
        }

        private static XElement ServiceStruct(StoredService service)
        {
            return new XElement("struct",
                Var("id", service.Id),
                Var("type", service.Type),
                Var("name", service.Name),
                Var("directory", service.Directory),
                Var("created", service.Created));
        }

        /// <summary>
        /// Like the client, matches a var on its first attribute, whatever its name.
        /// </summary>
        private static string VarValue(XElement op, string id)
        {
            var element = op.Elements("var").FirstOrDefault(x => x.FirstAttribute != null && x.FirstAttribute.Value == id);
            return element == null ? "" : element.Value;
        }

        private static XElement Var(string id, object value)
        {
            return new XElement("var", new XAttribute("id", id), value);
        }

        private static XElement Response(params object[] content)
        {
            return new XElement("response", content);
        }

        private static XElement Result()
        {
            return Response(new XElement("struct", new XAttribute("id", "result"), Var("type", "OK")));
        }

        private static XElement Error(string message)
        {
            return Response(new XElement("struct", new XAttribute("id", "error"), Var("type", "Error"), Var("message", message)));
        }

        private static string Md5Hex(string text)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(x => x.ToString("x2")));
            }
        }

        private class StoredService
        {
            public string Owner;
            public string Id;
            public string Type;
            public string Name;
            public string Directory;
            public long Created;
            public List<XElement> Fields;
        }
    }
}
