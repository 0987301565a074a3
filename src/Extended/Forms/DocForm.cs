/*
 * Base Windows Forms classes that hand Revit context objects to derived dialogs through protected
 * fields, each set once in the constructor. DocForm holds a Document, and UIDocDocForm extends it
 * with a UIDocument. UIAppForm and UIDocForm derive straight from Form and hold only a
 * UIApplication or a UIDocument.
 */
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace QuaveVex.Revit.XRAY.Extended.Forms
{
    public class DocForm : Form
    {
        protected Document doc; // active document, for convenience

        public DocForm(Document doc)
            : base()
        {
            this.doc = doc;
        }
    }

    public class UIDocDocForm : DocForm
    {
        protected UIDocument uiDoc; // active UI document, for convenience
        public UIDocDocForm(UIDocument uiDoc, Document doc)
            : base(doc)

        {
            this.uiDoc = uiDoc;
        }

    }

    public class UIAppForm : Form
    {
        protected UIApplication uiApp; // main UI application

        public UIAppForm(UIApplication uiApp)
            : base()

        {
            this.uiApp = uiApp;
        }
    }
    public class UIDocForm : Form
    {
        protected UIDocument uiDoc; // active UI document, for convenience

        public UIDocForm(UIDocument uiDoc)
            : base()

        {
            this.uiDoc = uiDoc;
        }
    }
}
