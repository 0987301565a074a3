using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace QuaveVex.Revit.XRAY.Helpers
{
    /*
    TreeViewNodesSorter is an IComparer class used by TreeView controls when they are expected to apply sorting on nodes.
    Ascending property can be used to set sorting order to either Ascending or Descending.
    */

    internal class TreeViewNodesSorter : IComparer
    {
        /// <summary>
        /// Defaults to false, so a new sorter sorts descending until Ascending is set.
        /// </summary>
        internal bool Ascending { get; set; }

        /// <summary>
        /// Descending is stored only as the inverse of Ascending, so setting either one changes
        /// both.
        /// </summary>
        internal bool Descending
        {
            get
            {
                return !Ascending;
            }

            set
            {
                Ascending = !value;
            }
        }

        [ComVisible(false)]
        public int Compare(object x, object y)
        {
            TreeNode TreeNodeX = x as TreeNode;
            TreeNode TreeNodeY = y as TreeNode;

            // Culture-sensitive, case-sensitive comparison of node text. The sign is flipped for
            // descending order.
            int result = string.Compare(TreeNodeX.Text, TreeNodeY.Text);

            return Ascending ? result : result * -1;
        }
    }
}
