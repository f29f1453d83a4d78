// Stand-in for the DevExpress layout control (DevExpress.XtraLayout) that the update program's views (004)
// call, on WinForms: the items keep their designed places, relative to one another; the layout cuts the
// visible items into rows and columns along the gaps between them and shares out the control's size, so
// hidden items (Visibility) give their room to the others. Only the members 004 calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout.Utils;

namespace DevExpress.XtraLayout.Utils
{
    /// <summary>
    /// Only Always and Never exist in this stub; DevExpress also has OnlyInCustomization and
    /// OnlyInRuntime.
    /// </summary>
    public enum LayoutVisibility { Always, Never }
    public enum LayoutType { Horizontal, Vertical }

    public struct Padding
    {
        public Padding(int left, int right, int top, int bottom) { Left = left; Right = right; Top = top; Bottom = bottom; }
        public int Left { get; }
        public int Right { get; }
        public int Top { get; }
        public int Bottom { get; }
    }
}

namespace DevExpress.XtraLayout
{
    public enum SizeConstraintsType { Default, Custom }

    public abstract class BaseLayoutItem : Component, ISupportInitialize
    {
        private LayoutVisibility visibility;

        public LayoutVisibility Visibility { get => visibility; set { visibility = value; Owner?.PerformLayout(); } }
        public string Name { get; set; }
        public Point Location { get; set; }
        public Size Size { get; set; }
        public Utils.Padding Padding { get; set; } = new Utils.Padding(2, 2, 2, 2);
        /// <summary>
        /// TextVisible, TextSize and AppearanceItemCaption are only stored, so this stub draws no
        /// caption text for any item, unlike DevExpress, whose items paint their caption beside the
        /// control.
        /// </summary>
        public bool TextVisible { get; set; } = true;
        public Size TextSize { get; set; }
        public Size MaxSize { get; set; }
        public Size MinSize { get; set; }
        /// <summary>
        /// In this stub MaxSize is read whatever SizeConstraintsType holds, and MinSize is never
        /// read, while DevExpress applies both only when the type is Custom.
        /// </summary>
        public SizeConstraintsType SizeConstraintsType { get; set; }
        public AppearanceObject AppearanceItemCaption { get; } = new AppearanceObject();
        public void BeginInit() { }
        public void EndInit() { }

        internal LayoutControlGroup Parent { get; set; }
        internal LayoutControl RootOwner { get; set; }
        internal LayoutControl Owner => RootOwner ?? Parent?.Owner;
        internal Rectangle Bounds { get; set; }
        internal bool IsVisible => visibility == LayoutVisibility.Always && (Parent == null || Parent.IsVisible);

        /// <summary>Whether the item keeps its designed size along one axis (a set maximum, or a button/label's height).</summary>
        internal virtual bool Fixed(bool vertical) => (vertical ? MaxSize.Height : MaxSize.Width) > 0;

        internal virtual void Arrange(Rectangle r) => Bounds = r;
    }

    public class LayoutControlItem : BaseLayoutItem
    {
        private Control control;
        public Control Control { get => control; set { control = value; Owner?.PerformLayout(); } }
        public ContentAlignment ControlAlignment { get; set; }
        public int TextToControlDistance { get; set; }

        internal override bool Fixed(bool vertical)
            => base.Fixed(vertical) || control is SimpleButton || vertical && (control is LabelControl || control is CheckBox);

        internal override void Arrange(Rectangle r)
        {
            base.Arrange(r);
            if (control == null) return;
            control.Visible = IsVisible;
            if (IsVisible) control.Bounds = Rectangle.FromLTRB(r.Left + Padding.Left, r.Top + Padding.Top, Math.Max(r.Left + Padding.Left, r.Right - Padding.Right), Math.Max(r.Top + Padding.Top, r.Bottom - Padding.Bottom));
        }
    }

    public class EmptySpaceItem : BaseLayoutItem
    {
        public bool AllowHotTrack { get; set; }
    }

    public class OptionsItemText
    {
        public int TextToControlDistance { get; set; }
    }

    public class LayoutControlGroup : BaseLayoutItem
    {
        public LayoutControlGroup() { Items = new DXCollection<BaseLayoutItem>(i => { i.Parent = this; Owner?.PerformLayout(); }); AppearanceGroup.Changed += (s, e) => Owner?.Invalidate(); }

        public AppearanceObject AppearanceGroup { get; } = new AppearanceObject();
        public bool AllowCustomizeChildren { get; set; }
        public Image BackgroundImage { get; set; }
        public ImageLayout BackgroundImageLayout { get; set; }
        public bool BackgroundImageVisible { get; set; }
        public Image ContentImage { get; set; }
        public ContentAlignment ContentImageAlignment { get; set; }
        public LayoutType DefaultLayoutType { get; set; } = LayoutType.Vertical;
        public DefaultBoolean EnableIndentsWithoutBorders { get; set; }
        public bool GroupBordersVisible { get; set; } = true;
        public DXCollection<BaseLayoutItem> Items { get; }
        public OptionsItemText OptionsItemText { get; } = new OptionsItemText();

        internal override bool Fixed(bool vertical) => base.Fixed(vertical) || Items.Any(i => i.IsVisible) && Items.Where(i => i.IsVisible).All(i => i.Fixed(vertical));

        internal override void Arrange(Rectangle r)
        {
            base.Arrange(r);
            int border = GroupBordersVisible ? 2 : 0;
            var inner = Rectangle.FromLTRB(r.Left + Padding.Left + border, r.Top + Padding.Top + border, r.Right - Padding.Right - border, r.Bottom - Padding.Bottom - border);
            foreach (var item in Items.Where(i => !i.IsVisible)) item.Arrange(Rectangle.Empty);
            Split(Items.Where(i => i.IsVisible).ToList(), inner, DefaultLayoutType == LayoutType.Vertical);
        }

        /// <summary>
        /// Cuts the items into bands along the axis where no item crosses a cut (trying the preferred axis
        /// first), gives fixed bands their designed length, shares the rest among the others in proportion
        /// to their designed lengths (or centres fixed bands), and lays out each band the same way.
        /// </summary>
        private static void Split(List<BaseLayoutItem> items, Rectangle r, bool vertical)
        {
            if (items.Count == 0) return;
            if (items.Count == 1) { items[0].Arrange(r); return; }
            foreach (bool v in new[] { vertical, !vertical })
            {
                var bands = new List<List<BaseLayoutItem>>();
                int end = int.MinValue;
                foreach (var item in items.OrderBy(i => v ? i.Location.Y : i.Location.X))
                {
                    int start = v ? item.Location.Y : item.Location.X, length = v ? item.Size.Height : item.Size.Width;
                    if (start >= end) bands.Add(new List<BaseLayoutItem>());
                    bands[bands.Count - 1].Add(item);
                    end = Math.Max(end, start + length);
                }
                if (bands.Count < 2) continue;
                int Design(List<BaseLayoutItem> b) => Math.Max(0, v ? b.Max(i => i.Location.Y + i.Size.Height) - b.Min(i => i.Location.Y) : b.Max(i => i.Location.X + i.Size.Width) - b.Min(i => i.Location.X));
                bool Fix(List<BaseLayoutItem> b) => b.All(i => i.Fixed(v));
                int total = v ? r.Height : r.Width;
                int fixedSum = bands.Where(Fix).Sum(Design), flexSum = bands.Where(b => !Fix(b)).Sum(Design);
                int room = total - fixedSum, pos = (v ? r.Top : r.Left) + (bands.All(Fix) ? Math.Max(0, room / 2) : 0);
                foreach (var band in bands)
                {
                    int length = Fix(band) ? Design(band) : flexSum > 0 ? Math.Max(0, Design(band) * room / flexSum) : 0;
                    Split(band, v ? new Rectangle(r.Left, pos, r.Width, length) : new Rectangle(pos, r.Top, length, r.Height), v);
                    pos += length;
                }
                return;
            }
            foreach (var item in items) item.Arrange(r);
        }

        internal IEnumerable<LayoutControlGroup> Groups() => new[] { this }.Concat(Items.OfType<LayoutControlGroup>().Where(g => g.IsVisible).SelectMany(g => g.Groups()));
    }

    public class OptionsCustomizationForm
    {
        public Rectangle DesignTimeCustomizationFormPositionAndSize { get; set; }
    }

    /// <summary>Places its child controls by the items of its Root group and paints the groups' colours and images.</summary>
    public class LayoutControl : Control, ISupportInitialize, IStyleController
    {
        private LayoutControlGroup root;
        private int initializing;

        public LayoutControl() { SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true); }

        /// <summary>
        /// AllowCustomization and OptionsCustomizationForm are only stored, so no customization
        /// menu or form ever appears in this stub, unlike DevExpress.
        /// </summary>
        public bool AllowCustomization { get; set; }
        public OptionsCustomizationForm OptionsCustomizationForm { get; } = new OptionsCustomizationForm();
        public LayoutControlGroup Root { get => root; set { root = value; if (root != null) root.RootOwner = this; PerformLayout(); } }
        public void BeginInit() => initializing++;
        public void EndInit() { initializing--; PerformLayout(); }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            if (root != null && initializing == 0) root.Arrange(ClientRectangle);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (root == null || !root.IsVisible) return;
            foreach (var g in root.Groups())
            {
                Rectangle r = g.Bounds;
                if (r.Width <= 0 || r.Height <= 0) continue;
                if (g.AppearanceGroup.Options.UseBackColor && !g.AppearanceGroup.BackColor.IsEmpty)
                    using (var b = new SolidBrush(g.AppearanceGroup.BackColor)) e.Graphics.FillRectangle(b, r);
                if (g.BackgroundImageVisible && g.BackgroundImage != null) e.Graphics.DrawImage(g.BackgroundImage, r);
                if (g.ContentImage != null)
                {
                    Size s = g.ContentImage.Size;
                    int x = g.ContentImageAlignment.ToString().EndsWith("Left") ? r.Left : g.ContentImageAlignment.ToString().EndsWith("Right") ? r.Right - s.Width : r.Left + (r.Width - s.Width) / 2;
                    int y = g.ContentImageAlignment.ToString().StartsWith("Top") ? r.Top : g.ContentImageAlignment.ToString().StartsWith("Bottom") ? r.Bottom - s.Height : r.Top + (r.Height - s.Height) / 2;
                    e.Graphics.DrawImage(g.ContentImage, x, y, s.Width, s.Height);
                }
                // Groups get only a plain one-pixel frame here, with no caption header, whereas
                // DevExpress draws the group's caption when its borders are visible.
                if (g.GroupBordersVisible)
                    using (var pen = new Pen(g.AppearanceGroup.BorderColor.IsEmpty ? SystemColors.ControlDark : g.AppearanceGroup.BorderColor))
                        e.Graphics.DrawRectangle(pen, r.Left, r.Top, r.Width - 1, r.Height - 1);
            }
        }
    }
}
