// Stand-in for the maker's shared library SyteVia.Common.Windows.UI.Controls: panels, an image
// button and the advertisement control (the ad service itself is not rebuilt: the control
// only shows the address it is given).
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;

namespace SyteVia.Common.Windows.UI.Controls
{
    public class CustomPanel : Panel
    {
    }

    public class CustomFlowLayoutPanel : FlowLayoutPanel
    {
        private readonly LayoutEngine layoutEngine = new TopDownLayout();

        /// <summary>
        /// Lays the controls out top-down at their own widths: Mono's flow layout shrinks controls
        /// anchored left and right to nothing, and they are not shown again.
        /// </summary>
        public override LayoutEngine LayoutEngine
        {
            get { return layoutEngine; }
        }

        private class TopDownLayout : LayoutEngine
        {
            public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
            {
                var panel = (Control)container;
                int top = panel.Padding.Top;
                foreach (Control control in panel.Controls)
                {
                    control.Location = new Point(panel.Padding.Left + control.Margin.Left, top + control.Margin.Top);
                    top = control.Bottom + control.Margin.Bottom;
                }
                return false;
            }
        }
    }

    /// <summary>A button drawn as an image, with other images on hover and when disabled.</summary>
    public class ImageButton : Control
    {
        private Image image;
        private bool mouseOver;

        public ImageButton()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
        }

        public Image Image
        {
            get { return image; }
            set
            {
                image = value;
                Invalidate();
            }
        }

        public Image MouseOverImage { get; set; }
        public Image DisabledImage { get; set; }

        protected override void OnMouseEnter(EventArgs e)
        {
            mouseOver = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            mouseOver = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Image shown = !Enabled ? DisabledImage ?? Image : mouseOver ? MouseOverImage ?? Image : Image;
            if (shown != null)
                e.Graphics.DrawImage(shown, ClientRectangle);
        }
    }

    /// <summary>Plain stand-in for the advertisement control: it shows the address of the advertisement it is given.</summary>
    public class Advertiser : Label
    {
        private Uri advertisementUri;

        public Advertiser()
        {
            BorderStyle = BorderStyle.FixedSingle;
            TextAlign = ContentAlignment.MiddleCenter;
            UseMnemonic = false;
        }

        public Size AdvertisementSize
        {
            get { return ClientSize; }
        }

        public Uri AdvertisementUri
        {
            get { return advertisementUri; }
            set
            {
                advertisementUri = value;
                Text = value == null ? string.Empty : value.ToString();
            }
        }
    }
}
