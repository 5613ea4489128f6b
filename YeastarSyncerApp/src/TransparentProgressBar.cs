using System;
using System.Drawing;
using System.Windows.Forms;

namespace YeastarSyncerApp
{
    /// <summary>
    /// Paints the done share of its width in ProgressColor over BackColor, and the percentage in
    /// TextColor. Value runs from 0 to 100; setting it repaints the bar.
    /// </summary>
    public class TransparentProgressBar : UserControl
    {
        private int _value;

        public TransparentProgressBar()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        public Color ProgressColor { get; set; } = Color.Orange;
        public Color TextColor { get; set; } = Color.White;

        public int Value
        {
            get { return _value; }
            set
            {
                _value = Math.Max(0, Math.Min(100, value));
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            using (var brush = new SolidBrush(ProgressColor))
            {
                e.Graphics.FillRectangle(brush, 0, 0, Width * _value / 100, Height);
            }
            TextRenderer.DrawText(e.Graphics, $"{_value} %", Font, ClientRectangle, TextColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
