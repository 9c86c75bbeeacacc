/*
 * Execute only raises the static DoExecute event, ignoring its result, and sends no request;
 * EndResponse accepts any reply.
 */
using System;
using System.Xml.Linq;

namespace Calmeno.Editor.Commands.Service
{
    public class UserRegister : ServiceDataRequestResponseCommandBase
    {
        public static event Func<bool> DoExecute;

        public override void Execute(object parameter)
        {
            if (DoExecute != null) DoExecute();
        }

        protected override bool EndResponse(XElement xml)
        {
            return true;
        }



    }
}
