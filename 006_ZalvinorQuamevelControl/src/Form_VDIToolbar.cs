/*
 * A borderless, always-on-top strip 28 pixels high that turns its clicks into parameterless events
 * for its owner and fades itself out while the pointer is away. Every control on it routes
 * MouseLeave to FadeStart and MouseEnter to FadeStop. Leaving the strip starts one timer whose
 * ticks lower Opacity step by step, and coming back disposes that timer and restores full opacity.
 * The menu items, the three image buttons and a double click on the strip or its title each raise
 * one of the events declared here.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zalvinor.Quamevel.Control
{
    public partial class Form_VDIToolbar : Form
    {
        System.Timers.Timer fadeTimer = null;
        public bool isFadeOut = false;

        /// <summary>
        /// Each event starts with an empty handler, so the click handlers below can invoke it
        /// without a null check even when nothing has subscribed.
        /// </summary>
        public event FormControlDelegate MaximizedEvent = delegate { };
        public event FormControlDelegate MinimizedEvent = delegate { };
        public event FormControlDelegate CloseEvent = delegate { };
        public event FormControlDelegate CurrentMonitorMaximizedEvent = delegate { };
        public event FormControlDelegate AllMonitorMaximizedEvent = delegate { };
        public event FormControlDelegate InfoEvent = delegate { };
        public event FormControlDelegate CtrlAltDelEvent = delegate { };
        public event FormControlDelegate DoubleClickEvent = delegate { };
        
        public delegate void FormControlDelegate();

        public Form_VDIToolbar()
        {
            InitializeComponent();

            Size = new Size(this.Width, 28);
            menuStrip_VDI.Renderer = new ToolStripProfessionalRenderer(new VdiMenuStripColor());


        }

        private void Form_VDIToolbar_MouseLeave(object sender, EventArgs e)
        {
            FadeStart();
        }

        private void Form_VDIToolbar_MouseEnter(object sender, EventArgs e)
        {
            FadeStop();
        }

        /// <summary>
        /// The timer is stopped before dimming so that ticks don't overlap, and FadeOut rearms it.
        /// Any exception ends the fade and restores full opacity through FadeStop.
        /// </summary>
        private void FadeTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (fadeTimer != null)
                {

                    fadeTimer.Stop();
                    FadeOut();

                }
            }
            catch (Exception ex)
            {
                FadeStop();
            }
        }


        private void FadeOut()
        {
            Size = new Size(this.Width, 28);

            // While isFadeOut is true, a tick neither dims nor rearms the timer, so the fade halts
            // at the current opacity. It also halts once Opacity reaches 0. Starting from 1, about
            // ten ticks of 0.1 each, 80 ms apart, make the strip fully transparent.
            if (Opacity > 0 && isFadeOut == false)
            {
                Opacity = Opacity - 0.1;
                if (fadeTimer != null)
                {
                    fadeTimer.Interval = 80;
                    fadeTimer.Start();
                }
            }
            Invalidate();
        }

        public void FadeStart()
        {
            try
            {
                // Only one timer exists at a time, so repeated MouseLeave calls during a fade
                // leave the running timer alone. The first tick comes after 10 ms, and later ones
                // come after the 80 ms that FadeOut sets.
                if (fadeTimer == null)
                {
                    // The ticks run on the toolbar's own thread, as its Size and Opacity must be changed there.
                    fadeTimer = new System.Timers.Timer()
                    {
                        Interval = 10,
                        SynchronizingObject = this
                    };
                    fadeTimer.Elapsed += FadeTimer_Elapsed;
                    fadeTimer.Start();
                }
                Size = new Size(this.Width, 28);
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Moving onto any control lands here. Disposing and nulling the timer ends the fade, so
        /// the next FadeStart builds a fresh timer, and Opacity snaps back to 1.
        /// </summary>
        public void FadeStop()
        {
            try
            {
                if (fadeTimer != null)
                {
                    fadeTimer.Dispose();
                }

                isFadeOut = false;

                fadeTimer = null;
                Opacity = 1;
            }
            catch (Exception ex)
            {

            }
        }
        private void ToolStripMenuItem_CtrlAltDel_Click(object sender, EventArgs e)
        {
            CtrlAltDelEvent();
        }
        private void ToolStripMenuItem_CurrentMonitor_Click(object sender, EventArgs e)
        {
            CurrentMonitorMaximizedEvent();
        }

        private void ToolStripMenuItem_AllMonitor_Click(object sender, EventArgs e)
        {
            AllMonitorMaximizedEvent();
        }
        private void ToolStripMenuItem_Info_Click(object sender, EventArgs e)
        {
            InfoEvent();
        }
        /// <summary>
        /// The designer wires this handler to the close image button, not to a menu item.
        /// </summary>
        private void ToolStripMenuItem_Close_Click(object sender, EventArgs e)
        {
            CloseEvent();
        }

        private void ImageButton_Minimized_Click_1(object sender, EventArgs e)
        {
            MinimizedEvent();
        }

        private void ImageButton_Maximized_Click_1(object sender, EventArgs e)
        {
            MaximizedEvent();
        }

        private void Form_VDIToolbar_MouseDown(object sender, MouseEventArgs e)
        {
            // This fires on the second and later clicks of a rapid series; only the form itself
            // and the title label route MouseDown here.
            if (e.Clicks >= 2)
            {
                DoubleClickEvent();
            }
        }

        /// <summary>
        /// The timer is disposed so that no further fade tick is scheduled after the form closes.
        /// </summary>
        private void Form_VDIToolbar_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (fadeTimer != null)
            {
                fadeTimer.Dispose();
            }

            isFadeOut = false;

            fadeTimer = null;
        }
    }

}
