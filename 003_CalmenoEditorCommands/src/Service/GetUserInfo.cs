/*
 * Logs the user in to the user server and loads the user's name and language. Execute builds a
 * request that carries the escaped login and a password hash, and asks for a cookie. On success
 * EndResponse marks the service open; on any failure it clears the cached hash and marks the
 * service closed.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;

using Calmeno.Log;

namespace Calmeno.Editor.Commands.Service
{
    public class GetUserInfo : ServiceDataRequestResponseCommandBase
    {
        public override void Execute(object parameter)
        {
            RequestServer = ServiceData.ServerUser;
            string hashPassword = "";
            // The hash is MD5Core's string for the UTF-8 bytes of Password followed by PassConst.
            // It is kept in ServiceData.HashPassword only when SavePwd is on; otherwise it is
            // recomputed on every call.
            if (String.IsNullOrEmpty(ServiceData.HashPassword))
            {
                try
                {
                    hashPassword =(MD5Core.GetHashString(Encoding.GetEncoding("utf-8").GetBytes(ServiceData.Password + ServiceData.PassConst)));
                    if (SettingsProject.Instance.SavePwd) ServiceData.HashPassword = hashPassword;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                hashPassword = ServiceData.HashPassword;
            }

            // If hashing threw, hashPassword is still empty and goes into the request as it is.
            StrXmlRequest = "<?xml version=\"1.0\" ?><request><user login=\"" + System.Security.SecurityElement.Escape(ServiceData.Login) + "\" password=\"" + hashPassword + "\"/><language>" + GetCurrentLanguage() + "</language><version>1.0</version><struct id=\"get_user_info\"/></request>";
            IsGetCookie = true;
            base.Execute(parameter);
        }

        protected override bool EndResponse(XElement xml)
        {
            if (base.EndResponse(xml))
            {
                var nodeStruct = xml.Elements().SingleOrDefault(x => x.Name == "struct");
                if (nodeStruct != null && nodeStruct.FirstAttribute.Value == "user_info")
                {
                    // Values are read by position: the first var is the user name and the second
                    // is the language, so the reply must hold at least two.
                    var varUsers = nodeStruct.Elements().Where(x => x.Name == "var").ToArray();
                    ServiceData.UserName = varUsers[0].Value;
                    ServiceData.Language = varUsers[1].Value;
                    ServiceData.IsOpenService = true;
                    return true;

                }
            }
            // Clearing the hash makes the next Execute recompute it from Password.
            ServiceData.HashPassword = "";
            ServiceData.IsOpenService = false;
            return false;
        }

    }
}
