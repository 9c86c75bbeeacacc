// Stand-in for the online-services server that 003_CalmenoEditorCommands/src/Service/ talks to (the real
// server can't be had). It keeps users, directories, service types and each user's services in memory and
// answers the XML the commands post: the <request> envelope in, a <response> holding <struct>/<list>/<var>
// out, laid out as ServiceDataRequestResponseCommandBase and its subclasses read it, and on failure the
// <struct> whose "type" var is Error and whose "message" var says why.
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
    /// every other operation works on the session's user.
    /// </summary>
    public class ServicesServer : LoopbackServer
    {
        private const string SessionCookie = "CALMENO_SERVICES_SESSION";
        private static readonly string[] FixedVars = { "id", "type", "name", "directory", "current_url" };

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
            _passConst = (string)seed.Attribute("pass_const") ?? "";
            _users = seed.Elements("user").ToList();
            _directories = seed.Elements("directory").ToList();
            _types = seed.Elements("service_type").ToList();
        }

        protected override void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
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
            return Response(Markup(serviceType), new XElement("struct", new XAttribute("id", "service")));
        }

        private XElement GetServiceFormEdit(StoredService service)
        {
            if (service == null)
            {
                return Error("Unknown service");
            }
            return Response(Markup(FindType(service.Type)),
                new XElement("struct", new XAttribute("id", "service"), service.Fields.Select(x => new XElement(x))));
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
