using System.ComponentModel;
using System.Windows.Forms;

namespace Zalvinor.Quamevel.Library
{
    /// <summary>
    /// 배경색 위에 글자를 직접 그리는 Panel (팝업의 확인/취소 버튼으로 사용)
    /// </summary>
    public class DCloudImagePanel : Panel
    {
        /// <summary>
        /// 글자 정렬
        /// </summary>
        public enum CustomAlignment
        {
            MiddleCenter
        }

        private CustomAlignment textAlign = CustomAlignment.MiddleCenter;

        public DCloudImagePanel()
        {
            // ResizeRedraw repaints the whole panel on resize so the centered text moves with it,
            // and double buffering avoids flicker.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        /// <summary>
        /// 표시할 글자
        /// </summary>
        [Browsable(true)]
        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                // Panel does not repaint by itself when Text changes.
                Invalidate();
            }
        }

        /// <summary>
        /// 글자 정렬
        /// </summary>
        public CustomAlignment TextAlign
        {
            get { return textAlign; }
            set
            {
                textAlign = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The flags are fixed to center because MiddleCenter is the only alignment, so
            // TextAlign does not affect the drawing.
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
