// 其它考试服务器上的 /CommonService/ServerConfigService.asmx 的客户端（Web 引用生成的代理类的写法），
// 只含 DateRecover 回收考试数据时调用的方法；Url 由调用方按服务器配置设定。
namespace WebReference
{
    using System.Web.Services;
    using System.Web.Services.Protocols;

    /// <remarks/>
    [WebServiceBinding(Name = "ServerConfigServiceSoap", Namespace = "http://tempuri.org/")]
    public partial class ServerConfigService : SoapHttpClientProtocol
    {
        /// <remarks/>
        [SoapDocumentMethod("http://tempuri.org/GetTestStudentInfo", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetTestStudentInfo(int arrangeID, int studentUserID)
        {
            // Invoke sends a SOAP request synchronously to Url. It takes the action and namespaces
            // from the SoapDocumentMethod attribute of the method named by its first argument, so
            // that string must equal this method's name and the array must list the arguments in
            // parameter order.
            object[] results = this.Invoke("GetTestStudentInfo", new object[] { arrangeID, studentUserID });
            // Invoke puts the return value first in the result array, followed by any out values;
            // a SOAP fault from the server surfaces as a SoapException instead of a result.
            return ((string)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethod("http://tempuri.org/GetAnswerSheetList", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetAnswerSheetList(int paperID)
        {
            // With the Wrapped parameter style, the argument is sent inside an element named after
            // the operation.
            object[] results = this.Invoke("GetAnswerSheetList", new object[] { paperID });
            return ((string)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethod("http://tempuri.org/GetTestStudentList", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetTestStudentList(int paperID)
        {
            // Element names in the request come from the C# parameter names, so renaming paperID
            // here changes what the server receives.
            object[] results = this.Invoke("GetTestStudentList", new object[] { paperID });
            return ((string)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethod("http://tempuri.org/GetExamlogList", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetExamlogList(int testArrangeID)
        {
            // XML element names are case-sensitive, so testArrangeID must keep the exact spelling
            // the service expects.
            object[] results = this.Invoke("GetExamlogList", new object[] { testArrangeID });
            return ((string)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethod("http://tempuri.org/DelAnswerSheet", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool DelAnswerSheet(int paperID, string studentid)
        {
            // Unlike the Get calls, the result is unboxed as bool, so the response element must
            // carry a boolean.
            object[] results = this.Invoke("DelAnswerSheet", new object[] { paperID, studentid });
            return ((bool)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethod("http://tempuri.org/DelTestStudent", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool DelTestStudent(int testarrangeID, int userID)
        {
            // Each Del call is one remote round trip; deleting many records means one request per
            // record.
            object[] results = this.Invoke("DelTestStudent", new object[] { testarrangeID, userID });
            return ((bool)(results[0]));
        }

        /// <remarks/>
        [SoapDocumentMethod("http://tempuri.org/DelExamlog", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool DelExamlog(int testarrangeID)
        {
            // Every call blocks the calling thread until the reply arrives or the client's
            // Timeout, 100 seconds unless set, elapses.
            object[] results = this.Invoke("DelExamlog", new object[] { testarrangeID });
            return ((bool)(results[0]));
        }
    }
}
