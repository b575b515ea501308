using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using kabala.sdk.components;
using Xunit;

namespace kabala.tests
{
    /// <summary>
    /// The SDK's pickers against the stand-in, driven from code as a person would: open
    /// folders, pick nodes, press a button.
    /// </summary>
    public class DialogTests : IDisposable
    {
        private readonly StandIn standIn = new StandIn();

        public DialogTests()
        {
            standIn.Login("admin", "admin123");
        }

        public void Dispose()
        {
            standIn.Dispose();
        }

        /// <summary>
        /// Walks depth-first with each parent before its children, so trees and buttons nested
        /// inside panels are found as well.
        /// </summary>
        private static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control inner in All(child)) yield return inner;
            }
        }

        /// <summary>
        /// Once a shown form of type T has its buttons, drive runs on it (from the UI loop of the
        /// modal dialog that is open).
        /// </summary>
        private static void When<T>(Action<T> drive) where T : Form
        {
            // A WinForms timer raises Tick on the UI thread, so while the modal dialog runs, its
            // message loop delivers the ticks. Early ticks find no ready form and return. The
            // timer stops before drive runs, so drive runs only once.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && All(f).OfType<Button>().Any());
                if (form == null) return;
                timer.Stop();
                drive(form);
            };
            timer.Start();
        }

        private static void Press(Form form, string text)
        {
            // PerformClick raises Click as a real press would. First throws when no button has
            // exactly this text, which fails the test.
            All(form).OfType<Button>().First(b => b.Text == text).PerformClick();
        }

        /// <summary>
        /// Returns the node it expanded, so a call can be chained straight into Child.
        /// </summary>
        private static TreeNode Open(TreeNode node)
        {
            node.Expand();
            return node;
        }

        private static TreeNode Child(TreeNode node, string text)
        {
            // First throws when no child has this text, so a missing node fails the test.
            return node.Nodes.Cast<TreeNode>().First(n => n.Text == text);
        }

        [Fact]
        public void CloudPickerReturnsChosenFolder()
        {
            // The drive records the top-level names and then the children of docs. Under these
            // constructor arguments docs lists only sub, although the next test, with other
            // arguments, also finds readme.txt there.
            List<string> shown = null;
            KabalaBrowserDialog dialog = new KabalaBrowserDialog(false, true);
            When<KabalaBrowserDialog>(form =>
            {
                TreeView tree = All(form).OfType<TreeView>().Single();
                shown = tree.Nodes.Cast<TreeNode>().Select(n => n.Text).ToList();
                TreeNode docs = Open(tree.Nodes[0]);
                shown.AddRange(docs.Nodes.Cast<TreeNode>().Select(n => n.Text));
                tree.SelectedNode = Child(docs, "sub");
                // Pressing this button makes ShowDialog return OK, as the assertion after it
                // checks.
                Press(form, "确定");
            });
            Assert.Equal(DialogResult.OK, dialog.ShowDialog());
            Assert.Equal(new[] { "docs", "photos", "sub" }, shown);
            // The result is "@" followed by the node names joined with "/".
            Assert.Equal("@docs/sub", dialog.SelectPath());
        }

        [Fact]
        public void CloudPickerOfOneSpaceReturnsSeveralAsJson()
        {
            // The third argument limits the tree to the one root "@docs", which is why the tree
            // has a single node.
            KabalaBrowserDialog dialog = new KabalaBrowserDialog(true, false, "@docs");
            When<KabalaBrowserDialog>(form =>
            {
                TreeView tree = All(form).OfType<TreeView>().Single();
                Assert.Single(tree.Nodes);
                TreeNode docs = Open(tree.Nodes[0]);
                // Several picks are made by checking nodes rather than selecting one. They come
                // back as a JSON array, in the order the expected string shows, which is not the
                // order they were checked.
                Child(docs, "readme.txt").Checked = true;
                Child(docs, "sub").Checked = true;
                Press(form, "确定");
            });
            dialog.ShowDialog();
            Assert.Equal("[\"@docs/sub\",\"@docs/readme.txt\"]", dialog.SelectPath());
        }

        [Fact]
        public void CloudPickerCancelReturnsNothing()
        {
            KabalaBrowserDialog dialog = new KabalaBrowserDialog(true, true);
            When<KabalaBrowserDialog>(form =>
            {
                TreeView tree = All(form).OfType<TreeView>().Single();
                // A second top-level node is selected, but Cancel discards it, so the result is an
                // empty string.
                tree.SelectedNode = tree.Nodes[1];
                Press(form, "取消");
            });
            Assert.Equal(DialogResult.Cancel, dialog.ShowDialog());
            Assert.Equal("", dialog.SelectPath());
        }

        [Fact]
        public void TopFormHostsPickerAndClosesWithIt()
        {
            KabalaBrowserDialog dialog = new KabalaBrowserDialog(false, true, "@photos");
            // TopForm becomes the owner of the picker. When the picker closes, the host closes
            // too, so Application.Run returns and the host is disposed.
            TopForm host = new TopForm(dialog);
            When<KabalaBrowserDialog>(form =>
            {
                Assert.Same(host, form.Owner);
                TreeView tree = All(form).OfType<TreeView>().Single();
                tree.SelectedNode = tree.Nodes[0];
                Press(form, "确定");
            });
            Application.Run(host);
            Assert.True(host.IsDisposed);
            Assert.Equal("@photos", dialog.SelectPath());
        }

        [Fact]
        public void LocalPickerReturnsPickedFolder()
        {
            // The folder picker it hosts: the home folder ("Personal" under the desktop) is picked.
            LocalBrowserDialog dialog = new LocalBrowserDialog();
            // The match is on Form because the hosted folder picker is a plain form, not a
            // LocalBrowserDialog.
            When<Form>(form =>
            {
                TreeView tree = All(form).OfType<TreeView>().Single();
                // Under the first root, the child named "Personal" is picked.
                tree.SelectedNode = Child(Open(tree.Nodes[0]), "Personal");
                Press(form, "OK");
            });
            dialog.ShowDialog();
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), dialog.SelectPath());
        }
    }
}
