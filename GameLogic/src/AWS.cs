/*
 * Builds request URLs and the default JSON headers for an HTTP API. CreateUrl appends a path to
 * baseUrl when that field is set, otherwise to a host chosen by the Env value.
 */
using System;
using System.Collections.Generic;

namespace GameLogic
{
    public class AWS
    {
        public static string awsAPIKeyName = "x-api-key";
        /// <summary>
        /// Static fields initialize in textual order, so awsAPIKeyName is set before this entry is
        /// added; later changes to awsAPIKeyName do not rename this key.
        /// </summary>
        public static Dictionary<string, string> defaultHeaders = new Dictionary<string, string>() {
            {
                "Content-Type", "application/json"
            }
            , 
            {
                awsAPIKeyName, "YOUR_API_KEY"
            }
        };

        /// <summary>
        /// The web service on this machine (the stand-in in stubs/WebService); while set, it takes
        /// the place of the environments' hosts below. A start may point it elsewhere.
        /// </summary>
        public static string baseUrl = "http://127.0.0.1:5080";

        public static string CreateUrl(Env env, string path)
        {
            if (baseUrl != null)
                return baseUrl + path;
            // An Env value without a case leaves t null, and null += path yields just path.
            string t = null;
            switch (env)
            {
                case Env.Dev:
                    t = "https://api-dev.example/dev/";
                    break;
                case Env.Beta:
                    t = "https://api-beta.example/beta/";
                    break;
                case Env.QALotcheck1:
                    t = "https://api-lotcheck1.example/lotcheck1/";
                    break;
                case Env.QALotcheck2:
                    t = "https://api-lotcheck2.example/lotcheck2/";
                    break;
                case Env.Prod:
                    t = "https://api-prod.example/prod-1-61/";
                    break;
            }
            t += path;
            return t;
        }
    }
}
