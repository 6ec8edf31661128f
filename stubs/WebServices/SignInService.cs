// Plain stand-in for the sign-in (OAuth device flow) service: the configured client is granted a token at
// once, any other client is refused. Tokens live in memory only.
using System;
using System.Collections.Generic;
using System.Net;

namespace WebServices
{
    public class SignInService : IService
    {
        private readonly string _clientId;
        private readonly HashSet<string> _tokens = new HashSet<string>();

        public SignInService(string clientId)
        {
            _clientId = clientId;
        }

        public bool IsValid(string token)
        {
            lock (_tokens)
            {
                return _tokens.Contains(token);
            }
        }

        public void Handle(HttpListenerContext context, string path)
        {
            var form = System.Web.HttpUtility.ParseQueryString(LocalServices.ReadBody(context));
            if (form["client_id"] != _clientId)
            {
                LocalServices.Reply(context, 401, "application/json",
                    "{\"error\":\"invalid_client\",\"error_description\":\"The OAuth client was not found.\"}");
            }
            else if (path == "device/code")
            {
                LocalServices.Reply(context, 200, "application/json",
                    "{\"device_code\":\"" + Guid.NewGuid().ToString("N") + "\",\"user_code\":\"LOCAL-SIGN-IN\",\"expires_in\":1800,"
                    + "\"interval\":1,\"verification_url\":\"" + context.Request.Url.GetLeftPart(UriPartial.Authority) + "/oauth2/device\"}");
            }
            else if (path == "token")
            {
                // The form's device_code and grant_type are never read, and a token stays valid
                // until the process ends despite expires_in.
                string token = Guid.NewGuid().ToString("N");
                lock (_tokens)
                {
                    _tokens.Add(token);
                }
                LocalServices.Reply(context, 200, "application/json",
                    "{\"access_token\":\"" + token + "\",\"expires_in\":3600,\"token_type\":\"Bearer\"}");
            }
            else
            {
                LocalServices.Reply(context, 404, "application/json", "{\"error\":\"not_found\"}");
            }
        }
    }
}
