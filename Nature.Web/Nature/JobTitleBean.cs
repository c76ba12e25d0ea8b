namespace nature {
    using System.Xml.Serialization;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://webservice.hrm.weaver")]
    public class JobTitleBean {
        
        private string _codeField;
        
        private string _departmentidField;
        
        private string _fullnameField;
        
        private string _jobcompetencyField;
        
        private string _jobdocField;
        
        private string _jobresponsibilityField;
        
        private string _jobtitleidField;
        
        private string _jobtitleremarkField;
        
        private string _lastChangdateField;
        
        private string _shortnameField;
        
        private string actionField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string _code {
            get {
                return this._codeField;
            }
            set {
                this._codeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string _departmentid {
            get {
                return this._departmentidField;
            }
            set {
                this._departmentidField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string _fullname {
            get {
                return this._fullnameField;
            }
            set {
                this._fullnameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string _jobcompetency {
            get {
                return this._jobcompetencyField;
            }
            set {
                this._jobcompetencyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string _jobdoc {
            get {
                return this._jobdocField;
            }
            set {
                this._jobdocField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string _jobresponsibility {
            get {
                return this._jobresponsibilityField;
            }
            set {
                this._jobresponsibilityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string _jobtitleid {
            get {
                return this._jobtitleidField;
            }
            set {
                this._jobtitleidField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string _jobtitleremark {
            get {
                return this._jobtitleremarkField;
            }
            set {
                this._jobtitleremarkField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string _lastChangdate {
            get {
                return this._lastChangdateField;
            }
            set {
                this._lastChangdateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string _shortname {
            get {
                return this._shortnameField;
            }
            set {
                this._shortnameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string action {
            get {
                return this.actionField;
            }
            set {
                this.actionField = value;
            }
        }
    }
}
