/*
 * Sends plugin requests to the HTTP API at the base address from C.ApiUrl and parses the JSON
 * replies into response objects. Every call builds the same headers: the plugin type header, plus
 * a bearer token only when P holds a non-empty access token. GetResult starts an analysis or
 * verification job, polls its status and then fetches its result, while the other methods make one
 * POST each. Several calls also save the raw reply, or the request with it, to a fixed folder
 * under ProgramData before parsing, so the last exchange of each kind stays on disk.
 */
using MiviVan.ObjectModel;
using MiviVan.State;
using MiviVan.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using log4net;

namespace MiviVan.Processors
{
    public class ApiClient
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(Logger));
        /// <summary>
        /// Copied once per client; C.ApiUrl re-reads its environment variable on each access, so a
        /// later change reaches only newly built clients.
        /// </summary>
        private string _baseurl = C.ApiUrl;

        /// <summary>
        /// With 1000 ms between polls and a 900 s limit, a job gets at most about 900 status
        /// requests before the timeout reply.
        /// </summary>
        private int _retryintervalMs = 1000;
        private int _maxwaittimeSec = 900;

        /// <summary>
        /// Returns early with the start reply when the job is not active right after starting, and
        /// with the last status reply plus an Error text on timeout; both early returns skip the
        /// file write and the id restore below.
        /// </summary>
        internal async Task<JalrelixResponse> GetResult(string xml, bool verify, DateTime datefrom)
        {
            string path = "/plugin/analysing";

            if (verify)
            {
                path = "/private/plugin/verification";
            }
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("X-Plugin-Type", "vsto");
            string accesstoken = P.GetAccessToken();
            if (!string.IsNullOrEmpty(accesstoken))
            {
                headers.Add("Authorization", "Bearer " + accesstoken);
            }

            JalrelixRequest req = new JalrelixRequest(xml, datefrom);
            string serialized = JsonConvert.SerializeObject(req);

            string postPath = path;
            // Verification always uses the private route, but analysis switches to it only for the
            // POST and the result fetch when a token is present; its status polls stay on the
            // public path.
            if (!verify && !string.IsNullOrEmpty(accesstoken))
            {
                postPath = "/private" + postPath;
            }

            string content = await WebHandler.PostText(_baseurl + postPath, serialized, headers, "application/json");
            if (verify)
            {
                // Keeps the request address and raw start reply from a verification run,
                // overwriting the file on each call.
                string body_txt = _baseurl + path + "\r\n" + content;
                File.WriteAllText("C:\\ProgramData\\Jalrelix\\verif01.txt", body_txt);
            }
            JalrelixResponse jalrelixResponse = JsonConvert.DeserializeObject<JalrelixResponse>(content);
            if (!jalrelixResponse.active)
            {
                return jalrelixResponse;
            }

            // One status request runs before the loop, and its id is saved in respid because the
            // result reply may lack one.
            content = await WebHandler.StringFromGet(_baseurl + path + "/" + jalrelixResponse.id, headers);
            jalrelixResponse = JsonConvert.DeserializeObject<JalrelixResponse>(content);
            int respid = jalrelixResponse.id;
            DateTime start = DateTime.Now;

            while (jalrelixResponse.active && !jalrelixResponse.haserror)
            {
                await Task.Delay(_retryintervalMs);
                // Checked after each delay and before the next request, with the time measured
                // from the first status reply.
                if ((DateTime.Now - start).TotalSeconds > _maxwaittimeSec)
                {
                    jalrelixResponse.Error = "Истекло время ожидания API. ";
                    return jalrelixResponse;
                }

                content = await WebHandler.StringFromGet(_baseurl + path + "/" + jalrelixResponse.id, headers);
                jalrelixResponse = JsonConvert.DeserializeObject<JalrelixResponse>(content);
            }
            // A job that ended with haserror skips the result fetch, so the status reply itself is
            // written and returned.
            if (!jalrelixResponse.active && !jalrelixResponse.haserror)
            {
                string resultPath = path;
                if (!verify && !string.IsNullOrEmpty(accesstoken))
                {
                    resultPath = "/private" + resultPath;
                }

                content = await WebHandler.StringFromGet(_baseurl + resultPath + $"/{jalrelixResponse.id}/result", headers);
                jalrelixResponse = JsonConvert.DeserializeObject<JalrelixResponse>(content);

            }

            string docxmlname = "docxml.xml";
            if (verify)
            {
                docxmlname = "verif.xml";
            }
            // Analysis and verification results go to separate files, each replaced on the next
            // run of that mode.
            File.WriteAllText("C:\\ProgramData\\Jalrelix\\" + docxmlname, jalrelixResponse.data.content);

            // A result without an id parses to 0, so a status id of 42 followed by an id-less
            // result still returns 42.
            if (jalrelixResponse.id == 0)
            {
                jalrelixResponse.id = respid;
            }

            return jalrelixResponse;
        }


        /// <summary>
        /// Posts the link version type, as its Description() text, together with the local base in
        /// a hand-built JSON body, then logs the exchange and returns the reply text unparsed.
        /// </summary>
        internal async Task<string> SetLinkVersion(LinkVersionType selectedversion, string localversionurl)
        {
            string url = _baseurl + "/private/plugin/settings/update";
            string modulestr = selectedversion.Description();
            string json = "{    \"linksVersion\": {   \"type\": \"" + modulestr + "\",   \"baseUrl\": \"" + localversionurl + "\"    }  }";
            var headers = new Dictionary<string, string>();
            string accesstoken = P.GetAccessToken();
            if (!string.IsNullOrEmpty(accesstoken))
            {
                headers.Add("Authorization", $"Bearer {accesstoken}");
            }
            headers.Add("X-Plugin-Type", "vsto");
            string result = await WebHandler.PostText(url, json, headers, "application/json");
            _logger.Info(url + " : " + json + " : " + result);
            return result;
        }


        /// <summary>
        /// Because it is async void, callers cannot await it or see its failures, so an exception
        /// from the POST is caught here and only logged.
        /// </summary>
        internal async void SendAnalytic(string eventname)
        {
            string url = _baseurl + "/plugin/events";
            string json = "{  \"type\": \"" + eventname + "\",  \"data\": {}  }";
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("X-Plugin-Type", "vsto");
            string accesstoken = P.GetAccessToken();
            if (!string.IsNullOrEmpty(accesstoken))
            {
                headers.Add("Authorization", $"Bearer {accesstoken}");
            }
            try
            {
                string result = await WebHandler.PostText(url, json, headers, "application/json");
                _logger.Info(url + " : " + json + " : " + result);
            }
            catch (Exception e)
            {
                _logger.Error("SendAnalytic", e);
            }
        }

        internal async Task<DocList> GetDocList(DocBag docBag)
        {
            List<string> uuids = docBag.GetUuids();
            return await GetDocList(uuids);
        }


        /// <summary>
        /// SetColors runs only when parsing yields an object, so a null parse result is returned as
        /// null.
        /// </summary>
        internal async Task<DocList> GetDocList(List<string> uuids)
        {
            string json = JsonConvert.SerializeObject(uuids);
            var headers = new Dictionary<string, string>();
            headers.Add("X-Plugin-Type", "vsto");
            string accesstoken = P.GetAccessToken();
            if (!string.IsNullOrEmpty(accesstoken))
            {
                headers.Add("Authorization", $"Bearer {accesstoken}");
            }
            string content = await WebHandler.PostText(_baseurl + "/plugin/documents", json, headers, "application/json");
            File.WriteAllText("C:\\ProgramData\\Jalrelix\\doclist.json", content);
            DocList docList = JsonConvert.DeserializeObject<DocList>(content);
            docList?.SetColors();
            return docList;
        }


        /// <summary>
        /// Works like GetDocList but on the private links route, with the reply saved to
        /// linkverbag.json and returned without post-processing.
        /// </summary>
        internal async Task<LinkVerBag> GetLinkVerBag(List<string> uuidlinks)
        {
            string json = JsonConvert.SerializeObject(uuidlinks);
            var headers = new Dictionary<string, string>();
            headers.Add("X-Plugin-Type", "vsto");
            string accesstoken = P.GetAccessToken();
            if (!string.IsNullOrEmpty(accesstoken))
            {
                headers.Add("Authorization", $"Bearer {accesstoken}");
            }
            string content = await WebHandler.PostText(_baseurl + "/private/plugin/links", json, headers, "application/json");
            File.WriteAllText("C:\\ProgramData\\Jalrelix\\linkverbag.json", content);
            LinkVerBag linkverbag = JsonConvert.DeserializeObject<LinkVerBag>(content);
            return linkverbag;
        }



        /// <summary>
        /// The verification id goes in the query string; unlike GetDocList, the parsed list gets no
        /// SetColors call.
        /// </summary>
        internal async Task<DocList> GetVerDoc(List<string> numbs, int verid)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("X-Plugin-Type", "vsto");
            string accesstoken = P.GetAccessToken();
            if (!string.IsNullOrEmpty(accesstoken))
            {
                headers.Add("Authorization", $"Bearer {accesstoken}");
            }

            string jsonreq = JsonConvert.SerializeObject(numbs);
            string url = _baseurl + $"/private/plugin/documents?verificationId={verid}";
            string content = await WebHandler.PostText(url, jsonreq, headers, "application/json");
            string logResponse = url + "\r\n" + "\r\nJSON request body:\r\n" + jsonreq + "\r\n" + "\r\nResponse:\r\n" + content; //записываем запрос и ответ, для отчета об ошибках для реестра проверок
            File.WriteAllText("C:\\ProgramData\\Jalrelix\\verificationIds.json", logResponse);
            return JsonConvert.DeserializeObject<DocList>(content);
        }


    }
}
