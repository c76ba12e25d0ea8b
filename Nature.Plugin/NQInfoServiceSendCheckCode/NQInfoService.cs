/*
 * SOAP client proxy for a check-code and relation service, plus completion argument types for
 * asynchronous calls. NQInfoService inherits SoapHttpClientProtocol: each method packs its
 * parameters into an object array, passes it to Invoke under the operation name, and casts element
 * 0 of the reply to its return type. Each completion argument type stores the reply array and
 * reads element 0 through Result only after checking for failure or cancellation.
 */
namespace Nature.Plugin.NQInfoServiceSendCheckCode {
    
    /// <remarks/>
    [System.Web.Services.WebServiceBindingAttribute(Name="NQInfoServiceSoap", Namespace="http://tempuri.org/")]
    public partial class NQInfoService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SendCheckCode", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendCheckCode(string customerNumber, string phoneNumber, string checkCode, string signature) {
            // The array order follows this method's parameter order, which is the order Invoke
            // serialises into the wrapped SendCheckCode request.
            object[] results = this.Invoke("SendCheckCode", new object[] {
                        customerNumber,
                        phoneNumber,
                        checkCode,
                        signature});
            // Element 0 holds the operation's return value; unboxing it to bool throws if the
            // reply carried null.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetRelation", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetRelation(string customerNumber) {
            object[] results = this.Invoke("GetRelation", new object[] {
                        customerNumber});
            // A string cast lets a null reply pass through as null instead of throwing.
            return ((string)(results[0]));
        }
    }
    
    /// <remarks/>
    public partial class HelloWorldCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Reply values captured when the asynchronous call completes; only element 0 is read.
        /// </summary>
        private object[] results;
        
        /// <summary>
        /// Error, cancellation and caller state go to the base class, which Result consults before
        /// touching the array.
        /// </summary>
        internal HelloWorldCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                // Throws if the call ended with an error or was cancelled, so results from a
                // failed call are never read.
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    public partial class SendCheckCodeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendCheckCodeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                // Unboxing to bool throws if element 0 is null, unlike the string-typed Result
                // properties.
                return ((bool)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    public partial class GetRelationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetRelationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    public partial class GetVersionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetVersionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
