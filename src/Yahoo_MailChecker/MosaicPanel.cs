/*
 * A panel that covers another control with a snapshot of it and animates over that snapshot.
 * DoStart captures the control into _bmp. DoStep then paints scattered square cells on a clone of
 * that capture, while ShowInfo shows the plain capture with a framed text message. The Paint
 * handler draws bitmap, brightened by a step-dependent amount while the timer runs, and timer_Tick
 * advances step until 30, then stops and sends the panel back. DoStart must run before DoStep,
 * because DoStep reads _bmp.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using Utilities;

using Yahoo_MailChecker.Properties;

namespace Yahoo_MailChecker
{
    public class MosaicPanel : Panel
    {
        private string message = String.Empty;
        /// <summary>
        /// The image Paint draws: either a mosaic clone made by DoStep, or the capture itself after
        /// ShowInfo.
        /// </summary>
        private Bitmap bitmap;
        /// <summary>
        /// The latest capture from DoStart; it is disposed when DoStart runs again.
        /// </summary>
        private Bitmap _bmp;
        /// <summary>
        /// Frame counter for the fade, reset to 0 by ShowInfo and advanced by timer_Tick up to 30.
        /// </summary>
        private int step;
        private IContainer components;
        private Timer timer;

        public MosaicPanel()
        {
            this.InitializeComponent();
            this.DoubleBuffered = true;
        }
        public void DoStart(Control ctrl)
        {
            this._bmp?.Dispose();
            Bitmap dest = this._bmp = new Bitmap(ctrl.Width, ctrl.Height);
            ctrl.DrawToBitmap(dest, new Rectangle(0, 0, dest.Width, dest.Height));
        }
        public void DoStep()
        {
            // After ShowInfo, bitmap is the same object as _bmp, which must stay alive, so only a
            // separate clone is disposed.
            if (this.bitmap != this._bmp) { this.bitmap?.Dispose(); }
            Bitmap bmp = this.bitmap = this._bmp.Clone() as Bitmap;
            Random r = new Random();
            int cell = r.Next(4, 16);
            // Example: a 400x300 capture with cell 10 gives size 30, w 14, h 11, left -10 and top
            // -15. The grid has one extra column and row, and its overhang is split evenly on both
            // sides.
            int size = Math.Min(bmp.Width, bmp.Height) / cell;
            int w = bmp.Width / size + 1;
            int h = bmp.Height / size + 1;
            int left = (bmp.Width - size * w) / 2;
            int top = (bmp.Height - size * h) / 2;

            using (Graphics g = Graphics.FromImage(bmp)) {
                // i walks the cells row by row and jumps ahead by 1 to cell-1, so some cells stay
                // unpainted and the mosaic looks sparse.
                for (int i = 0; i < w * h; ) {
                    int x = i % w;
                    int y = i / w;
                    int px = size * x + left;
                    int py = size * y + top;
                    Rectangle rect = new Rectangle(px, py, size, size);
                    // PreviewMosaic 3 fills with the preview color, 4 with dim gray, and any other
                    // value with a pale random color per cell.
                    using (SolidBrush brush = new SolidBrush(Settings.Default.PreviewMosaic == 3 ? Settings.Default.PreviewColor : Settings.Default.PreviewMosaic == 4 ? Color.DimGray : GetPaleRandomColor(r))) {
                        g.FillRectangle(brush, rect);
                    }
                    i += r.Next(1, cell);
                }
            }

            this.BringToFront();
            this.Invalidate();
        }
        public void ShowInfo(Control ctrl, string key, int val)
        {
            this.DoStart(ctrl);
            // Paint draws the message only when bitmap is the capture itself.
            this.bitmap = this._bmp; //まっさらな背景
            string[] strs = "効果なし,半透明,モザイク(カラフル),モザイク(単色),モザイク(モノトーン)".Split(',');
            // For key "M", val indexes strs; for other keys, val 0 picks the first word and any
            // other value picks the second.
            this.message = String.Format("{0}を設定しました。\n\n\u3000・Ctrl + Alt + {1} \t: {2}",
              key == "M" ? "プレビューフォームを閉じる時の効果" : "マウスクリックでボタンが反応する範囲", key,
              key == "M" ? strs[val].Trim() : val == 0 ? "従来" : "拡張");
            this.step = 0;
            this.timer.Enabled = true;
            this.Invalidate();
            this.BringToFront();
        }
        private void MosaicPanel_Paint(object sender, PaintEventArgs e)
        {
            try {
                if (this.bitmap == null) { return; }
                // val rises 0 to 7 over steps 0-7, holds at 8 for steps 8-21, then falls as
                // 29-step. Example: step 25 gives val 4, tv 0.08 and alpha 127.
                int val = this.step < 8 ? this.step : this.step < 22 ? 8 : 29 - this.step;
                float tv = val / 50.0f;
                int a = val * 255 / 8;
                // The brightened copy exists only for this draw and is disposed just below.
                Image img = !this.timer.Enabled ? this.bitmap : GetBrightImage(this.bitmap, tv);
                e.Graphics.DrawImage(img, 0, 0);
                if (img != this.bitmap) { img.Dispose(); }
                if (!this.timer.Enabled) { return; }
                // A mosaic clone gets only the brightness fade, with no message box.
                if (this.bitmap != this._bmp) { return; } //プレビューウィンドウを閉じる前のメッセージはここまで
                StringFormat sf = new StringFormat() { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center };
                Color c = Settings.Default.PreviewColor;
                HsvColor hsv = HsvColor.FromRgb(c);
                hsv.V = 1.0f; hsv.S = 0.1f;
                // The box fill keeps the preview color's hue at full value and low saturation;
                // pure white becomes WhiteSmoke.
                c = c.Equals(Color.White) ? Color.WhiteSmoke : HsvColor.ToRgb(hsv);
                Rectangle rect = this.GetRectangle(e.Graphics, this.message, 20);
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(a, c))) {
                    e.Graphics.FillRectangle(brush, rect);
                }
                // The frame sits 5px inside the fill, and the text a further 15px in, so together
                // they use the 20px margin passed to GetRectangle.
                rect.Inflate(-5, -5);
                using (Pen pen = new Pen(Color.FromArgb(a, 0, 0, 0))) {
                    e.Graphics.DrawRectangle(pen, rect);
                }
                rect.Inflate(-15, -15);
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(a, 0, 0, 0))) {
                    e.Graphics.DrawString(this.message, this.Font, brush, rect, sf);
                }
            } catch {
            }
        }
        private void timer_Tick(object sender, EventArgs e)
        {
            try {
                // From step 30 the timer is off, so Paint draws the unbrightened bitmap and
                // returns before the message.
                if (++this.step >= 30) {
                    (sender as Timer).Enabled = false;
                    this.SendToBack();
                }
                this.Invalidate();
                Application.DoEvents();
            } catch {
            }
        }
        /// <summary>
        /// Measures the text in the panel font, pads each side by margin and centers the box on the
        /// panel.
        /// </summary>
        private Rectangle GetRectangle(Graphics g, String text, int margin)
        {
            SizeF size = g.MeasureString(text, this.Font);
            int w = (int)Math.Ceiling(size.Width) + margin * 2;
            int h = (int)Math.Ceiling(size.Height) + margin * 2;
            int left = (this.Width - w) / 2;
            int top = (this.Height - h) / 2;
            return new Rectangle(left, top, w, h);
        }
        /// <summary>
        /// Copies RGB unchanged and scales alpha by val; the caller owns the returned bitmap.
        /// </summary>
        public static Image GetTransparentImage(Image img, float val)
        {
            Bitmap bmp = new Bitmap(img.Width, img.Height);
            using (Graphics g = Graphics.FromImage(bmp)) {
                ColorMatrix cm = new ColorMatrix();
                cm.Matrix00 = cm.Matrix11 = cm.Matrix22 = 1.0f;
                cm.Matrix33 = val;
                cm.Matrix44 = 1.0f;
                ImageAttributes ia = new ImageAttributes();
                ia.SetColorMatrix(cm);
                g.DrawImage(img, new Rectangle(0, 0, img.Width, img.Height),
                          0, 0, img.Width, img.Height, GraphicsUnit.Pixel, ia);
            }
            return bmp;
        }
        /// <summary>
        /// Adds val to each RGB channel in 0-1 units. Example: val 0.16 adds about 41 of 255. The
        /// caller must dispose the result.
        /// </summary>
        public static Image GetBrightImage(Image img, float val)
        {
            Bitmap bmp = new Bitmap(img.Width, img.Height);
            using (Graphics g = Graphics.FromImage(bmp)) {
                ColorMatrix cm = new ColorMatrix(new float[][] {
                 new float[] {1, 0, 0, 0, 0},
                 new float[] {0, 1, 0, 0, 0},
                 new float[] {0, 0, 1, 0, 0},
                 new float[] {0, 0, 0, 1, 0},
                 new float[] {val, val, val, 0, 1}
               });
                ImageAttributes ia = new ImageAttributes();
                ia.SetColorMatrix(cm);
                g.DrawImage(img, new Rectangle(0, 0, img.Width, img.Height),
                          0, 0, img.Width, img.Height, GraphicsUnit.Pixel, ia);
            }
            return bmp;
        }
        public static Color GetPaleRandomColor(Random r)
        {
            int min = 200;
            int max = 256;
            // Next's upper bound is exclusive, so each channel falls in 200-255.
            int red = r.Next(min, max);
            int green = r.Next(min, max);
            int blue = r.Next(min, max);
            return Color.FromArgb(red, green, blue);
        }
        protected override void Dispose(bool disposing)
        {
            // components owns the timer, so disposing it also disposes the timer.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // timer
            // 
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // MosaicPanel
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.Size = new System.Drawing.Size(472, 222);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.MosaicPanel_Paint);
            this.ResumeLayout(false);

        }
    }
}
