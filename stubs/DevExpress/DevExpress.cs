// Stand-in for DevExpress (the UI controls), on plain Windows Forms: the members the measurements
// module and its dialogs call.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public static class XtraMessageBox
    {
        /// <summary>
        /// Shows a plain Windows Forms message box, not the skinned dialog that DevExpress shows.
        /// </summary>
        public static DialogResult Show(string text) { return MessageBox.Show(text); }
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        public void BeginInit() { SuspendLayout(); }
        public void EndInit() { ResumeLayout(); }
    }

    public class SimpleButton : Button { }

    public class RepositoryItemMemoEdit : ISupportInitialize
    {
        readonly MemoEdit m_Owner;
        internal RepositoryItemMemoEdit(MemoEdit owner) { m_Owner = owner; }
        public bool ReadOnly { get { return m_Owner.ReadOnly; } set { m_Owner.ReadOnly = value; } }
        public void BeginInit() { m_Owner.SuspendLayout(); }
        public void EndInit() { m_Owner.ResumeLayout(); }
    }

    /// <summary>A multiline text box.</summary>
    public class MemoEdit : TextBox
    {
        public MemoEdit()
        {
            Multiline = true;
            ScrollBars = ScrollBars.Both;
            Properties = new RepositoryItemMemoEdit(this);
        }
        public RepositoryItemMemoEdit Properties { get; private set; }
    }
}

namespace DevExpress.Utils
{
    public class AppearanceOptions { public bool UseFont { get; set; } }
    public class AppearanceObject
    {
        public Font Font { get; set; }
        public AppearanceOptions Options { get; } = new AppearanceOptions();
    }

    public class ToolTipController : Component
    {
        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }
}

namespace DevExpress.XtraBars
{
    public class BarItem
    {
        public string Name { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class BarItemLink
    {
        public BarItem Item { get; internal set; }
        public bool BeginGroup { get; set; }
    }

    public class PopupMenuBase
    {
        public List<BarItemLink> ItemLinks { get; } = new List<BarItemLink>();
    }

    public class PopupMenu : PopupMenuBase
    {
        /// <summary>
        /// Nothing in this stub raises BeforePopup, unlike DevExpress, which raises it before the
        /// menu opens and lets a handler cancel it.
        /// </summary>
        public event CancelEventHandler BeforePopup;
        /// <summary>
        /// The manager argument is ignored here; in DevExpress this constructor attaches the menu
        /// to that manager.
        /// </summary>
        public PopupMenu(BarManager manager) { }

        public BarItemLink AddItem(BarItem item)
        {
            var link = new BarItemLink { Item = item };
            ItemLinks.Add(link);
            return link;
        }
    }

    public class BarManager
    {
        readonly Dictionary<Control, PopupMenuBase> m_ContextMenus = new Dictionary<Control, PopupMenuBase>();
        public List<BarItem> Items { get; } = new List<BarItem>();

        public PopupMenuBase GetPopupContextMenu(Control ctrl)
        {
            PopupMenuBase menu;
            return m_ContextMenus.TryGetValue(ctrl, out menu) ? menu : null;
        }

        public void SetPopupContextMenu(Control ctrl, PopupMenuBase menu) { m_ContextMenus[ctrl] = menu; }
    }
}

namespace DevExpress.Data.Extensions
{
    public static class DataSourceExtensions
    {
        public static int FindIndex<T>(this IList<T> src, Func<T, bool> predicate)
        {
            for (int i = 0; i < src.Count; i++)
                if (predicate(src[i]))
                    return i;
            return -1;
        }
    }
}
