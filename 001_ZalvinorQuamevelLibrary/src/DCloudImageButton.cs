using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zalvinor.Quamevel.Library
{
    /// <summary>
    /// 마우스 상태(보통/올림/누름)에 따라 이미지가 바뀌는 이미지 버튼
    /// </summary>
    public class DCloudImageButton : PictureBox, IButtonControl
    {
        private Image normalImage;

        private bool isHover = false;

        /// <summary>
        /// 보통 상태 이미지
        /// </summary>
        public Image NormalImage
        {
            get { return normalImage; }
            set
            {
                normalImage = value;
                // While the pointer is over the button, the hover image stays on screen, and the
                // new normal image appears on the next mouse leave.
                if (isHover == false)
                {
                    Image = value;
                }
            }
        }

        /// <summary>
        /// 마우스를 올렸을 때 이미지
        /// </summary>
        public Image HoverImage { get; set; }

        /// <summary>
        /// 눌렀을 때 이미지
        /// </summary>
        public Image DownImage { get; set; }

        /// <summary>
        /// 클릭 시 폼에 넘길 DialogResult
        /// </summary>
        public DialogResult DialogResult { get; set; }

        public void NotifyDefault(bool value)
        {
        }

        public void PerformClick()
        {
            OnClick(EventArgs.Empty);
        }

        protected override void OnClick(EventArgs e)
        {
            // The DialogResult is handed to the form before Click handlers run, so on a modal form
            // the form closes once the handlers return.
            Form form = FindForm();
            if (form != null && DialogResult != DialogResult.None)
            {
                form.DialogResult = DialogResult;
            }
            base.OnClick(e);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            isHover = true;
            // Without a HoverImage, the normal image is kept.
            Image = HoverImage ?? normalImage;
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            isHover = false;
            Image = normalImage;
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Image = DownImage ?? normalImage;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Goes back to the hover image only if the pointer is still over the button.
            Image = isHover ? (HoverImage ?? normalImage) : normalImage;
            base.OnMouseUp(e);
        }
    }
}
