namespace nature {
    using System.Xml.Serialization;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://webservice.hrm.weaver")]
    public class SubCompanyBean {
        
        private string _canceledField;
        
        private string _codeField;
        
        private string _fullnameField;
        
        private string _shortnameField;
        
        private string _showorderField;
        
        private string _subcompanyidField;
        
        private string _supsubcompanyidField;
        
        private string _websiteField;
        
        private string actionField;
        
        private string lastChangdateField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string _canceled {
            get {
                return this._canceledField;
            }
            set {
                this._canceledField = value;
            }
        }
        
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
        public string _fullname {
            get {
                return this._fullnameField;
            }
            set {
                this._fullnameField = value;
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
        public string _showorder {
            get {
                return this._showorderField;
            }
            set {
                this._showorderField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string _subcompanyid {
            get {
                return this._subcompanyidField;
            }
            set {
                this._subcompanyidField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string _supsubcompanyid {
            get {
                return this._supsubcompanyidField;
            }
            set {
                this._supsubcompanyidField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string _website {
            get {
                return this._websiteField;
            }
            set {
                this._websiteField = value;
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
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string lastChangdate {
            get {
                return this.lastChangdateField;
            }
            set {
                this.lastChangdateField = value;
            }
        }
    }
}
