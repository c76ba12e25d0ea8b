/*
 * Sends a check code to a phone number through a SOAP service proxy. The call passes the
 * configured customer number with a signature, which is the MD5 hash of a JSON object holding the
 * three values.
 */
using Nature.Common.Json;
using Nature.Plugin.NQInfoServiceSendCheckCode;

namespace Nature.Plugin
{
    class ValleVelSMSMessager : ISMSMessager
    {

        public bool SendCheckCode(string phoneNumber, string checkCode)
        {
            string customerNumber = Nature.BLL.ConfigManager.GetConfig("CustomerNumber");
            string url = "http://www.info-service.example/data/NQInfoService.asmx";
            JsonObject content = new JsonObject();
            content.setAttribute("customerNumber", customerNumber);
            content.setAttribute("phoneNumber", phoneNumber);
            content.setAttribute("checkCode", checkCode);
            // The signature covers the serialized JSON text. It therefore depends on the attribute
            // order and on the JsonObject serialization.
            string signature = Nature.Common.Util.GetMD5Hash(content.ToString());
            Nature.Plugin.NQInfoServiceSendCheckCode.NQInfoService s = new Nature.Plugin.NQInfoServiceSendCheckCode.NQInfoService();
            s.Url = url;
            return s.SendCheckCode(customerNumber, phoneNumber, checkCode, signature);
        }
        
    }
}
