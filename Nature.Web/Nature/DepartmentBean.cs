namespace nature {
    using System.Xml.Serialization;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://webservice.hrm.weaver")]
    public class DepartmentBean {
        
        private string _canceledField;
        
        private string _codeField;
        
        private string _departmentidField;
        
        private string _fullnameField;
        
        private string _shortnameField;
        
        private string _showorderField;
        
        private string _subcompanyidField;
        
        private string _supdepartmentidField;
        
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
        public string _supdepartmentid {
            get {
                return this._supdepartmentidField;
            }
            set {
                this._supdepartmentidField = value;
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
