/*
 * Sends one prompt to a chat-completions HTTP endpoint and returns the raw response text. Call
 * picks one of three fixed endpoint configurations by key, builds a non-streaming request whose
 * single message carries the prompt, posts it as UTF-8 JSON and reads the reply. Failures are
 * logged and returned as text instead of thrown, so callers get a string on every path and must
 * tell success from error by its content.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Nature.Common.Json;
using Nature.Common;
using Aspose.Cells;
using Aspose.Words;
using Nature.Model;
using Nature.BLL;
using System.Net.Security;
using Nature.DAL.Util;
using Nature.DAL;

namespace Nature.Plugin
{
    public class AIHandler
    {
       public static String Call(string prompt)
        {
           // An empty model key makes the other overload fall back to the "deepseek"
           // configuration.
           return Call(prompt, "");
        }


        public static String Call(string prompt,string model)
        {
            // The three configurations are rebuilt on every call and keyed "deepseek", "qwen" and
            // "doubao"; each holds url, key and model entries that are read back below.
            var modelConfigs = new Dictionary<string, JsonObject>();
            var modelConfig= new JsonObject();

            modelConfig["url"] = "https://dashscope.aliyuncs.com/compatible-mode/v1/chat/completions";
            modelConfig["key"] = "YOUR_DASHSCOPE_API_KEY";
            modelConfig["model"] = "deepseek-v3";

            modelConfigs.Add("deepseek", modelConfig);

            modelConfig = new JsonObject();
            modelConfig["url"] = "https://dashscope.aliyuncs.com/compatible-mode/v1/chat/completions";
            modelConfig["key"] ="YOUR_DASHSCOPE_API_KEY";
            modelConfig["model"] = "qwen-plus";          

            modelConfigs.Add("qwen", modelConfig);


            modelConfig = new JsonObject();
            modelConfig["url"] = "https://ark.cn-beijing.volces.com/api/v3/chat/completions";
            modelConfig["key"] = "YOUR_VOLCENGINE_API_KEY";
            modelConfig["model"] = "doubao-1-5-pro-32k-250115";
            modelConfigs.Add("doubao", modelConfig);



            // An empty, null or unknown key falls back to "deepseek": Call(p, "qwen") uses the
            // "qwen" entry, while Call(p, "gpt") or Call(p, null) uses "deepseek". The lookup is
            // case-sensitive, so "Qwen" also falls back.
            if (!string.IsNullOrEmpty(model) && modelConfigs.ContainsKey(model))
            {
                modelConfig = modelConfigs[model];
            }
            else
            {
                model = "deepseek";
                modelConfig = modelConfigs[model]; 
            }

            String url = modelConfig.getAttribute("url").ToString();  
            String apiKey = modelConfig.getAttribute("key").ToString();
            String modelName = modelConfig.getAttribute("model").ToString();

            // The whole prompt goes in as a system-role message with no user message, and stream
            // false asks for one complete JSON reply rather than chunks.
            var requestBody = new JsonObject();
            
            requestBody.setAttribute("model", modelName);
            JsonArray messages= new JsonArray();
            var systemMessage = new JsonObject();
            systemMessage.setAttribute("role", "system");
            systemMessage.setAttribute("content", prompt);
            messages.Add(systemMessage);

            requestBody.setAttribute("messages", messages);
            requestBody.setAttribute("stream", false);
            string jsonData = requestBody.ToString();

            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Headers.Add("Authorization", "Bearer " + apiKey??"");


                // ServicePointManager settings are process-wide, so these assignments also apply
                // to every later request made in the same AppDomain.
                System.Net.ServicePointManager.SecurityProtocol = (System.Net.SecurityProtocolType)(0xc0 | 0x300 | 0xc00);

                System.Net.ServicePointManager.SecurityProtocol = (System.Net.SecurityProtocolType)(0xc0 | 0x300 | 0xc00);

                // The installed callback accepts a server certificate only when the handshake
                // reports no policy errors.
                System.Net.ServicePointManager.ServerCertificateValidationCallback =
            new RemoteCertificateValidationCallback(ValidateServerCertificate);

                httpWebRequest.ProtocolVersion = HttpVersion.Version10;

                // ContentLength must be the byte count, not the character count, because non-ASCII
                // prompt text takes more than one UTF-8 byte per character.
                byte[] requestData = UTF8Encoding.UTF8.GetBytes(jsonData);
                httpWebRequest.ContentLength = requestData.Length;

                using (Stream requestStream = httpWebRequest.GetRequestStream())
                {
                    requestStream.Write(requestData, 0, requestData.Length);
                }
                // The body is returned unparsed, so callers receive the full completion JSON and
                // must extract the message text themselves.
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                using (Stream responseStream = httpWebResponse.GetResponseStream())
                using (StreamReader responseReader = new StreamReader(responseStream, UTF8Encoding.UTF8))
                {
                    string result = responseReader.ReadToEnd();
                    Console.WriteLine(result);
                   return result;
                }                
            }
            catch (WebException webEx)
            {
                // A WebException without a response, such as on a connection failure, has no body
                // to read; both paths log and return status, message and stack trace.
                if (webEx.Response == null)
                {
                    Logger.Log(Logger.LEVEL.ERROR, "CallDeepSeekAI", webEx.Status + "-" + webEx.Message + webEx.StackTrace);
                    return webEx.Status + webEx.Message + webEx.StackTrace;
                }
                using (var stream = webEx.Response.GetResponseStream())
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    reader.ReadToEnd();
                    Logger.Log(Logger.LEVEL.ERROR, "CallDeepSeekAI", webEx.Status + "-" + webEx.Message+webEx.StackTrace);
                    return webEx.Status + webEx.Message+ webEx.StackTrace;
                }
            }
            catch (Exception ex)
            {
                // Any other failure, such as an invalid url, is logged under the same tag and
                // returned as message plus stack trace.
                Logger.Log(Logger.LEVEL.ERROR, "CallDeepSeekAI", ex.Message+ex.StackTrace);
                return ex.Message+ex.StackTrace;
            }


        }


        private static bool ValidateServerCertificate(
      object sender,
      X509Certificate certificate,
      X509Chain chain,
      SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
