/*
 * Shows a borderless splash image sized from the current screen and follows a project's loading
 * progress. ShowLoadingProject hooks the project's loading event and blocks in ShowDialog.
 * project_LoadingEvent moves each update onto the UI thread, sets the progress bar and the
 * animation frame, and closes the form at 100. pb_Paint draws the selected frame stretched over
 * the picture box.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;

namespace Sumo.GUI.Main
{
    internal partial class LoadingForm : Form
    {
        private readonly Screen _currentScreen;

        private BasicProject _lastloadedproject;
        private Image _image;
        private bool _showProgress = true;
        private FrameDimension _frameDimension;
        private int _frameCount;
        private int _activeFrame;
        private string _infoText = "";
        private string _eventText = "";

        public LoadingForm(Screen currentScreen, Image imageOverride = null, bool showProgress = true)
        {
            InitializeComponent();

            if (imageOverride == null)
            {
                imageOverride = ImageCache.LongLogo;
            }

            this.Text = "CALSATIA";
            _image = imageOverride;

            // If the image lists several frame dimensions, the last one in the list sets the
            // dimension, frame count and starting frame. Without progress the animation starts on
            // its final frame.
            if (_image.FrameDimensionsList != null)
            {
                foreach (var id in imageOverride.FrameDimensionsList)
                {
                    _frameDimension = new FrameDimension(id);
                    _frameCount = imageOverride.GetFrameCount(_frameDimension);
                    _activeFrame = showProgress ? 0 : _frameCount - 1;
                }
            }

            _showProgress = showProgress;

            Icon = ImageCache.Icon;
            _currentScreen = currentScreen;

            // Check command line arguments for minimizing loading form
            if (GSE.CommandLineArguments.MainWindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Minimized;
            }
        }

        private void LoadingForm_Load(object sender, EventArgs e)
        {
            // Calculate image ratio
            var progressBarHeight = 0;
            // When the bar is hidden (no progress, or a multi-frame image whose frames show the
            // progress instead), its height is also taken off the form so the picture fills the
            // space.
            if (_showProgress == false || _frameCount > 1)
            {
                progressBarHeight = pb_progress.Height;
            }

            var img = _image;
            // Example: a 1040 px high working area gives 260; with the form at 414, the picture
            // box at 386 and the bar at 28 the height becomes 260 + 414 - 386 - 28 = 260, and an
            // 800x200 image (ratio 1.3) gives a 1040 px wide form.
            float optimalHeight = _currentScreen.WorkingArea.Height * 0.25f;
            float ratio = optimalHeight / img.Height;
            this.Height = (int) optimalHeight + this.Height - pb.Height - progressBarHeight;
            this.Width = (int) ((float) img.Width * ratio) + this.Width - pb.Width;
            pb.BackgroundImageLayout = ImageLayout.Stretch;

            if (_showProgress == false || _frameCount > 1)
            {
                pb_progress.Hide();
            }

            pb_progress.Maximum = 100;
            _infoText = LanguageSupport.Instance().Translate("@TR_LOADING_INFO");

            var screenBounds = _currentScreen.Bounds;
            // Centres on the full screen bounds rather than the working area used for sizing.
            this.Left = screenBounds.Left + (screenBounds.Width - this.Width) / 2;
            this.Top = screenBounds.Top + (screenBounds.Height - this.Height) / 2;

            _eventText = "";

            this.TopMost = false;
        }

        private void LoadingForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing a modal form only hides it, and ends its ShowDialog, which gives the other
            // windows back; a modeless one (the splash of a test run) is hidden here. Either way
            // ShowLoadingProject can show the same instance again.
            if (Modal)
                return;
            this.Hide();
            e.Cancel = true;
        }

        public void ShowLoadingProject(BasicProject project)
        {
            // Detaches from the previously shown project so a reused form no longer reacts to that
            // project's events.
            if (_lastloadedproject != null)
            {
                _lastloadedproject.LoadingEvent.Unregister(project_LoadingEvent);
            }

            _lastloadedproject = project;
            _lastloadedproject.LoadingEvent.RegisterProject(project_LoadingEvent);
            pb_progress.Value = 0;
            _eventText = "";
            // Blocks until project_LoadingEvent closes the form at 100 percent.
            ShowDialog();
        }

        public void project_LoadingEvent(object sender, ProgressEventArgs e)
        {
            // Loading events may arrive on another thread; Invoke reruns this handler on the UI
            // thread and waits for it.
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker) delegate { project_LoadingEvent(sender, e); });
                return;
            }

            var oldEventText = _eventText;
            if (string.IsNullOrEmpty(e.Message) == false)
            {
                _eventText = e.Message;
            }

            // A negative progress keeps the current bar value, so such an event only updates the
            // message.
            int newProgress = (e.Progress >= 0) ? e.Progress : pb_progress.Value;
            pb_progress.Value = newProgress;
            
            if (newProgress == 100)
            {
                // Closing the modal form (which only hides it) returns from ShowDialog in
                // ShowLoadingProject.
                Close();
                return;
            }

            if (_showProgress)
            {
                var oldFrame = _activeFrame;
                // Maps progress to a frame index: with 10 frames, 45 gives frame 4 and 99 gives
                // frame 9. The earlier return at 100 keeps the index below the frame count.
                _activeFrame = newProgress * _frameCount / 100;
                if (oldFrame != _activeFrame || _eventText != oldEventText)
                {
                    pb.Refresh();
                }
            }
            else
            {
                var oldFrame = _activeFrame;
                // Without progress the last frame stays fixed, so a repaint happens only when the
                // message text changes.
                _activeFrame = _frameCount - 1;
                if (oldFrame != _activeFrame || _eventText != oldEventText)
                {
                    pb.Refresh();
                }
            }

        }

        private void pb_Paint(object sender, PaintEventArgs e)
        {
            // SelectActiveFrame is called only for images with more than one frame.
            if (_frameDimension != null && _frameCount > 1)
            {
                _image.SelectActiveFrame(_frameDimension, _activeFrame);
            }

            e.Graphics.DrawImage(_image, 0, 0, pb.Width, pb.Height);

            using (var fontBrush = new SolidBrush(Constants.Loading.TextColor))
            {
            }
        }
    }
}
