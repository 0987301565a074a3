/*
 * XmlSerializer types for the configuration part of the as-built house document, all in namespace
 * urn:Pipeline-AsBuiltHouse.xsd. A configuration has a name attribute and two wrapped arrays,
 * products and options. Each option is a code and description pair written as attributes, and a
 * parameters element holds a single parameter with id and value attributes. Every class only holds
 * data: getters return the backing field and setters store the value with no checks, so whatever
 * the caller assigns, including null, is what gets serialized.
 */
namespace QuaveVex.Revit.XRAY.API.Models
{
    /// <summary>
    /// One "configuration" element of the as-built house: its products, then its options.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:Pipeline-AsBuiltHouse.xsd")]
    public class asbuilthouseConfiguration
    {

        private asbuilthouseConfigurationProduct[] productsField;

        private asbuilthouseConfigurationOption[] optionsField;

        private string nameField;

        /// <summary>
        /// XmlArrayItem turns this into a products wrapper element with one product child per
        /// entry; with IsNullable = false, null entries are skipped instead of being written as nil
        /// elements.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("product", IsNullable = false)]
        public asbuilthouseConfigurationProduct[] products
        {
            get
            {
                return this.productsField;
            }
            set
            {
                this.productsField = value;
            }
        }

        /// <summary>
        /// Wrapped the same way as products: an options element with one option child per array
        /// entry, and null entries skipped.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("option", IsNullable = false)]
        public asbuilthouseConfigurationOption[] options
        {
            get
            {
                return this.optionsField;
            }
            set
            {
                this.optionsField = value;
            }
        }

        /// <summary>
        /// Written as an attribute of the configuration element, not as a child element; a null
        /// name leaves the attribute out.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
    }
}


namespace QuaveVex.Revit.XRAY.API.Models
{
    /// <summary>
    /// AnonymousType means the option has no named type of its own in the schema and is reached
    /// only through the options array of a configuration.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:Pipeline-AsBuiltHouse.xsd")]
    public class asbuilthouseConfigurationOption
    {

        private string codeField;

        private string descriptionField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string code
        {
            get
            {
                return this.codeField;
            }
            set
            {
                this.codeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }
    }
}


namespace QuaveVex.Revit.XRAY.API.Models
{
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:Pipeline-AsBuiltHouse.xsd")]
    public class asbuilthouseConfigurationProductParameters
    {

        private asbuilthouseConfigurationProductParametersParameter parameterField;

        /// <summary>
        /// It has neither an array nor an attribute marking, so it is serialized as one parameter
        /// child element, and a parameters element built from this class can never carry more than
        /// one parameter.
        /// </summary>
        public asbuilthouseConfigurationProductParametersParameter parameter
        {
            get
            {
                return this.parameterField;
            }
            set
            {
                this.parameterField = value;
            }
        }
    }
}


namespace QuaveVex.Revit.XRAY.API.Models
{
    /// <summary>
    /// Both id and value are plain strings, so any number must already be converted to text by the
    /// caller before serialization.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:Pipeline-AsBuiltHouse.xsd")]
    public class asbuilthouseConfigurationProductParametersParameter
    {

        private string idField;

        private string valueField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }
}
