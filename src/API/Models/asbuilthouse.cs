/*
 * Classes that XmlSerializer maps to and from the as-built house document in the
 * urn:Pipeline-AsBuiltHouse.xsd namespace. The root as-builthouse element holds house code, name,
 * series and repeated configuration elements, with version and source as attributes. Each product
 * carries description, quantity, unit, phase, a parameter block and a name attribute, and
 * Utils.Adaptors.convertProductTypes fills these product objects from Revit products. Public
 * properties without an attribute become child elements named after the property.
 */
namespace QuaveVex.Revit.XRAY.API.Models
{
    /// <summary>
    /// The root name is set explicitly because its hyphen can't appear in a C# identifier;
    /// AnonymousType marks the type as having no named schema type of its own.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:Pipeline-AsBuiltHouse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute("as-builthouse", Namespace = "urn:Pipeline-AsBuiltHouse.xsd", IsNullable = false)]
    public class asbuilthouse
    {

        private string housecodeField;

        private string housenameField;

        private object seriesField;

        private asbuilthouseConfiguration[] configurationField;

        private string versionField;

        private string sourceField;

        public string housecode
        {
            get
            {
                return this.housecodeField;
            }
            set
            {
                this.housecodeField = value;
            }
        }

        public string housename
        {
            get
            {
                return this.housenameField;
            }
            set
            {
                this.housenameField = value;
            }
        }

        public object series
        {
            get
            {
                return this.seriesField;
            }
            set
            {
                this.seriesField = value;
            }
        }

        /// <summary>
        /// Each array item is written as its own configuration element directly under the root,
        /// with no wrapping container element; a null array writes none.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("configuration")]
        public asbuilthouseConfiguration[] configuration
        {
            get
            {
                return this.configurationField;
            }
            set
            {
                this.configurationField = value;
            }
        }

        /// <summary>
        /// Written as an attribute on the root element rather than as a child element, as is source
        /// below.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string source
        {
            get
            {
                return this.sourceField;
            }
            set
            {
                this.sourceField = value;
            }
        }
    }
}


namespace QuaveVex.Revit.XRAY.API.Models
{
    /// <summary>
    /// Per-product record; convertProductTypes builds one for each non-null Revit product it is
    /// given.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:Pipeline-AsBuiltHouse.xsd")]
    public class asbuilthouseConfigurationProduct
    {

        /// <summary>
        /// Typed as object; convertProductTypes always assigns an empty string, so the element is
        /// written empty.
        /// </summary>
        private object product_codeField;

        private string product_descriptionField;

        /// <summary>
        /// As a decimal value type it is always serialized, as 0 when never set; the adaptor fills
        /// it with Convert.ToDecimal of the product quantity.
        /// </summary>
        private decimal product_qntField;

        private string product_unitField;

        private string phase_codeField;

        /// <summary>
        /// Wraps a single parameter id and value pair, which the adaptor takes from the product's
        /// parameter name and value.
        /// </summary>
        private asbuilthouseConfigurationProductParameters parametersField;

        private string nameField;

        public object product_code
        {
            get
            {
                return this.product_codeField;
            }
            set
            {
                this.product_codeField = value;
            }
        }

        public string product_description
        {
            get
            {
                return this.product_descriptionField;
            }
            set
            {
                this.product_descriptionField = value;
            }
        }

        public decimal product_qnt
        {
            get
            {
                return this.product_qntField;
            }
            set
            {
                this.product_qntField = value;
            }
        }

        public string product_unit
        {
            get
            {
                return this.product_unitField;
            }
            set
            {
                this.product_unitField = value;
            }
        }

        public string phase_code
        {
            get
            {
                return this.phase_codeField;
            }
            set
            {
                this.phase_codeField = value;
            }
        }

        public asbuilthouseConfigurationProductParameters parameters
        {
            get
            {
                return this.parametersField;
            }
            set
            {
                this.parametersField = value;
            }
        }

        /// <summary>
        /// Serialized as an attribute of the product element rather than a child; the adaptor
        /// copies the product's Name here.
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
