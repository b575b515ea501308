using System;
using System.Collections.Generic;
using System.Windows.Forms;
using com.zalsalio.kabala;
using com.zalsalio.kabala.commons;
using kabala.sdk.bean;

namespace kabala.sdk.components
{
    /// <summary>
    /// Cloud folder tree for KabalaBrowserDialog: the spaces from SpaceManage.findincludappspaces,
    /// or the one space path given, whose folders are listed from SpaceManage.listdir as they
    /// open; files are listed too when includeFile. singleModel picks one node, else nodes are
    /// ticked.
    /// </summary>
    public class MyTreeControl : UserControl
    {
        private TreeView tree = new TreeView();
        private bool includeFile;
        private bool singleModel;
        private bool hasmeta;

        public MyTreeControl(bool includeFile, bool singleModel, bool hasmeta, String space)
        {
            this.includeFile = includeFile;
            this.singleModel = singleModel;
            this.hasmeta = hasmeta;
            tree.Dock = DockStyle.Fill;
            tree.HideSelection = false;
            tree.CheckBoxes = !singleModel;
            tree.BeforeExpand += tree_BeforeExpand;
            this.Controls.Add(tree);

            if (space == null || space.Length == 0)
            {
                foreach (Space sp in SpaceManage.findincludappspaces())
                {
                    tree.Nodes.Add(folderNode(sp.spaceroot, sp.spacename));
                }
            }
            else
            {
                String name = KabalaBase.parsespacepath(space);
                tree.Nodes.Add(folderNode(space, name == null || name.Length == 0 ? space : name));
            }
        }

        /// <summary>
        /// A folder node with a placeholder child, so that it can be opened before it is listed.
        /// </summary>
        private static TreeNode folderNode(String path, String name)
        {
            TreeNode node = new TreeNode(name);
            node.Tag = path;
            node.Nodes.Add(new TreeNode());
            return node;
        }

        private void tree_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            TreeNode parent = e.Node;
            if (parent.Nodes.Count != 1 || parent.Nodes[0].Tag != null)
            {
                return;
            }
            parent.Nodes.Clear();
            List<Node> nodes = SpaceManage.listdir((String)parent.Tag, hasmeta);
            if (nodes == null)
            {
                return;
            }
            foreach (Node node in nodes)
            {
                if (!node.isfile)
                {
                    parent.Nodes.Add(folderNode(node.path, node.getShowName()));
                }
                else if (includeFile)
                {
                    TreeNode file = new TreeNode(node.getShowName());
                    file.Tag = node.path;
                    parent.Nodes.Add(file);
                }
            }
        }

        /// <summary>
        /// The chosen space path in single mode ("" when nothing is chosen), else the ticked paths
        /// as a JSON array.
        /// </summary>
        public String getDialogResult()
        {
            if (singleModel)
            {
                return tree.SelectedNode == null ? "" : (String)tree.SelectedNode.Tag;
            }
            List<String> paths = new List<String>();
            addChecked(tree.Nodes, paths);
            return KJsonTools.Array2Json(paths.ToArray());
        }

        private static void addChecked(TreeNodeCollection nodes, List<String> paths)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Checked && node.Tag != null)
                {
                    paths.Add((String)node.Tag);
                }
                addChecked(node.Nodes, paths);
            }
        }
    }
}
