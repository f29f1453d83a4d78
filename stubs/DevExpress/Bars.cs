// Stand-in for the DevExpress bar manager (DevExpress.XtraBars) that the update program's views (004) call:
// the main-menu bar becomes a WinForms MenuStrip in the top dock control, its sub-items drop-down menus
// and its button and check items menu items that raise ItemClick/CheckedChanged. Only the members 004 calls.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraBars
{
    [Flags]
    public enum BarCanDockStyle { None = 0, Top = 2 }
    public enum BarDockStyle { None, Top }

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item, LinkPersistInfo link) { Item = item; Link = link; }
        public BarItem Item { get; }
        public LinkPersistInfo Link { get; }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class BarShortcut
    {
        public BarShortcut(Keys key) { Key = key; }
        public Keys Key { get; }
    }

    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) : this(item, false) { }
        public LinkPersistInfo(BarItem item, bool beginGroup) { Item = item; BeginGroup = beginGroup; }
        public BarItem Item { get; }
        public bool BeginGroup { get; }
    }

    public abstract class BarItem : Component
    {
        private string caption;
        private bool enabled = true;
        /// <summary>
        /// This is set again by every CreateMenuItem call. An item linked in two places updates
        /// only its last menu item when Caption or Enabled changes, unlike DevExpress, which
        /// updates every link.
        /// </summary>
        internal ToolStripMenuItem MenuItem { get; private set; }

        public string Caption { get => caption; set { caption = value; if (MenuItem != null) MenuItem.Text = value; } }
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Enabled { get => enabled; set { enabled = value; if (MenuItem != null) MenuItem.Enabled = value; } }
        public event ItemClickEventHandler ItemClick;

        internal virtual ToolStripMenuItem CreateMenuItem(LinkPersistInfo link)
        {
            MenuItem = new ToolStripMenuItem(caption) { Enabled = enabled, Name = Name };
            MenuItem.Click += (s, e) => OnClick(link);
            return MenuItem;
        }

        internal virtual void OnClick(LinkPersistInfo link) => ItemClick?.Invoke(this, new ItemClickEventArgs(this, link));
    }

    public class BarButtonItem : BarItem
    {
        public Image Glyph { get; set; }
        public BarShortcut ItemShortcut { get; set; }

        internal override ToolStripMenuItem CreateMenuItem(LinkPersistInfo link)
        {
            var item = base.CreateMenuItem(link);
            item.Image = Glyph;
            if (ItemShortcut != null) item.ShortcutKeys = ItemShortcut.Key;
            return item;
        }
    }

    public class BarCheckItem : BarItem
    {
        private bool isChecked;
        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                if (MenuItem != null) MenuItem.Checked = value;
                CheckedChanged?.Invoke(this, new ItemClickEventArgs(this, null));
            }
        }

        public event ItemClickEventHandler CheckedChanged;

        internal override ToolStripMenuItem CreateMenuItem(LinkPersistInfo link)
        {
            var item = base.CreateMenuItem(link);
            item.Checked = isChecked;
            return item;
        }

        internal override void OnClick(LinkPersistInfo link) { Checked = !Checked; base.OnClick(link); }
    }

    public class BarSubItem : BarItem
    {
        public DXCollection<LinkPersistInfo> LinksPersistInfo { get; } = new DXCollection<LinkPersistInfo>();

        internal override ToolStripMenuItem CreateMenuItem(LinkPersistInfo link)
        {
            var item = base.CreateMenuItem(link);
            foreach (var child in LinksPersistInfo)
            {
                if (child.BeginGroup) item.DropDownItems.Add(new ToolStripSeparator());
                item.DropDownItems.Add(child.Item.CreateMenuItem(child));
            }
            return item;
        }

        internal override void OnClick(LinkPersistInfo link) { }
    }

    public class OptionsBar
    {
        public bool DrawDragBorder { get; set; }
        public bool MultiLine { get; set; }
        public bool UseWholeRow { get; set; }
    }

    /// <summary>
    /// DockCol, DockRow, DockStyle and OptionsBar are kept but ignored by this stub, unlike
    /// DevExpress, which lays out bars by them.
    /// </summary>
    public class Bar : Component
    {
        public string BarName { get; set; }
        public BarCanDockStyle CanDockStyle { get; set; }
        public int DockCol { get; set; }
        public int DockRow { get; set; }
        public BarDockStyle DockStyle { get; set; }
        public DXCollection<LinkPersistInfo> LinksPersistInfo { get; } = new DXCollection<LinkPersistInfo>();
        public OptionsBar OptionsBar { get; } = new OptionsBar();
    }

    public class BarDockControl : Panel { }

    public class PropertiesBar
    {
        public bool AllowLinkLighting { get; set; }
        public Size DefaultGlyphSize { get; set; }
        public Size DefaultLargeGlyphSize { get; set; }
    }

    /// <summary>Shared bar settings; kept, not drawn.</summary>
    public class BarAndDockingController : Component, ISupportInitialize
    {
        public PropertiesBar PropertiesBar { get; } = new PropertiesBar();
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>At EndInit puts the main-menu bar, as a MenuStrip, into the first dock control (docked on top of Form).</summary>
    public class BarManager : Component, ISupportInitialize
    {
        public BarManager() { }
        public BarManager(IContainer container) { container?.Add(this); }

        public bool AllowCustomization { get; set; }
        public bool AllowMoveBarOnToolbar { get; set; }
        public bool AllowQuickCustomization { get; set; }
        public bool AllowShowToolbarsPopup { get; set; }
        public DXCollection<Bar> Bars { get; } = new DXCollection<Bar>();
        public BarAndDockingController Controller { get; set; }
        public DXCollection<BarDockControl> DockControls { get; } = new DXCollection<BarDockControl>();
        public Control Form { get; set; }
        public DXCollection<BarItem> Items { get; } = new DXCollection<BarItem>();
        public Bar MainMenu { get; set; }
        public int MaxItemId { get; set; }
        public bool ShowFullMenus { get; set; }
        public void BeginInit() { }

        public void EndInit()
        {
            // Only the main menu, or else the first bar, is built. Any other bar is never shown,
            // unlike DevExpress.
            var bar = MainMenu ?? Bars.FirstOrDefault();
            var top = DockControls.FirstOrDefault();
            if (bar == null || top == null) return;
            var menu = new MenuStrip { Dock = DockStyle.Fill };
            foreach (var link in bar.LinksPersistInfo)
            {
                if (link.BeginGroup) menu.Items.Add(new ToolStripSeparator());
                menu.Items.Add(link.Item.CreateMenuItem(link));
            }
            top.Controls.Add(menu);
            top.Dock = DockStyle.Top;
            top.Height = menu.PreferredSize.Height;
            foreach (var other in DockControls.Skip(1)) other.Size = Size.Empty;
            if (Form != null && top.Parent == null) Form.Controls.Add(top);
        }
    }
}
