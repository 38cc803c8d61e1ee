/*
 * Drives a rectangle's horizontal scale as a staged progress bar. The stages are a 2-second
 * ease-out run to 40%, a linear 3-second run to 85%, then a 20-second spline creep to 99%, and a
 * report of 100% snaps the bar full. The three storyboards are built when the control loads, and
 * StartShowProgress resets the bar and starts the first stage. Each stage's Completed handler
 * chains the next stage from the latest reported value. Rising ProgressValue reports can restart
 * the linear stage from a value that is ahead of the animation, and nState tells the handlers,
 * pause and resume which storyboard is current.
 */
using System;
using System.Diagnostics;
using Windows.Foundation;
using Windows.Graphics.Display;
using Windows.Storage.Streams;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Shapes;

namespace MivoLin.UIControl
{
    public sealed partial class UICtrlCustomProgressBar : UserControl
    {
        #region Progress bar animation
        int _ProgressValue;
        bool _IsIndeterminate;

        /// <summary>
        /// The XAML rectangle being scaled; it stays null until Loaded, and most methods return
        /// early while it is null.
        /// </summary>
        Rectangle _Progressbar;
        Storyboard firstPlay;
        Storyboard secondPlay;
        Storyboard lastPlay;
        EasingDoubleKeyFrame secondFrame1;
        EasingDoubleKeyFrame secondFrame2;
        SplineDoubleKeyFrame thirdFrame;
        Size tmpSize;
        /// <summary>
        /// Stage in progress: 0 first storyboard, 1 second, 2 last, 3 finished with the bar held
        /// still.
        /// </summary>
        int nState;
        /// <summary>
        /// Percentage the current run of secondPlay starts from, and that run's length in
        /// milliseconds; together they fix the linear rate toward 85 that bSecondPlaySholdStop and
        /// PlaySecondPlay rely on.
        /// </summary>
        int nSecondBeginValue;
        int nSecondMilSec;
        /// <summary>
        /// While true, value changes are stored but not animated; the resume branch of bPause
        /// re-checks the stored value.
        /// </summary>
        bool m_bPause;

        public UICtrlCustomProgressBar()
        {
            _ProgressValue = 0;
            _IsIndeterminate = false;
            _Progressbar = null;
            firstPlay = null;
            secondPlay = null;
            lastPlay = null;
            secondFrame1 = null;
            secondFrame2 = null;
            thirdFrame = null;
            nState = 0;
            nSecondBeginValue = 0;
            nSecondMilSec = 0;
            m_bPause = false;

            this.InitializeComponent();

            // The rectangle and storyboards only exist after Loaded, so anything requested earlier
            // is deferred to ProgressBar_Loaded.
            this.Loaded += ProgressBar_Loaded;
        }

        /// <summary>
        /// The handler sees the old and new values before the field is written.
        /// </summary>
        public int ProgressValue { get { return this._ProgressValue; } set { OnProgressValueChanged(this._ProgressValue, value); this._ProgressValue = value; } }

        void OnProgressValueChanged(int oldvalue, int newvalue)
        {
            try
            {
                // Before loading, or while not showing, the value is only stored.
                if (this._Progressbar == null || this.IsIndeterminate == false)
                    return;

                // Non-increasing values are ignored, which also makes ClearValue's reset to 0 a
                // no-op here.
                if (oldvalue >= newvalue)
                    return;

                int tmpValue = newvalue;
                // Anything above 99 is treated as complete.
                if (tmpValue > 99)
                    tmpValue = 100;

                CompositeTransform compTransform = (CompositeTransform)this._Progressbar.RenderTransform;
                // Displayed percentage, truncated; for example ScaleX 0.527 gives 52, so a report
                // of 52 is ignored.
                int CurValue = (int)(compTransform.ScaleX * 100);
                if (tmpValue <= CurValue)
                    return;

                if (tmpValue >= 100)
                {
                    compTransform.ScaleX = 1;

                    this.firstPlay.Stop();
                    this.secondPlay.Stop();
                    this.lastPlay.Stop();
                    this.nState = 3;
                }
                else
                {
                    // The last stage and the finished state ignore values below 100, so the creep
                    // toward 99 continues.
                    if (this.nState >= 2)
                        return;

                    //it's the first play
                    if (this.nState == 0)
                        return;

                    // While paused, the value waits for the resume branch of bPause.
                    if (this.m_bPause)
                        return;

                    if (tmpValue < 85)
                    {
                        // Paused so that its current time holds still while bSecondPlaySholdStop
                        // reads it.
                        this.secondPlay.Pause();

                        // The linear stage restarts only when the reported value is ahead of the
                        // animation; otherwise the run is already past it and simply resumes.
                        if (this.bSecondPlaySholdStop(tmpValue))
                        {
                            this.PlaySecondPlay(tmpValue);
                        }
                        else
                            this.secondPlay.Resume();
                        return;

                    }
                    else //so need play last animation.
                    {
                        // From 85 on, the bar jumps to the value and the last creep starts from
                        // there.
                        this.PlayThirdPlay(tmpValue);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Write(e.Message, e.StackTrace);
            }
        }

        public void StartShowProgress()
        {
            try
            {
                // Setting false first makes the later true a real change even if the bar is
                // already showing, so it resets to zero and restarts the first stage.
                this.IsIndeterminate = false;
                this.Visibility = Visibility.Visible;
                this.Opacity = 1;

                this.IsIndeterminate = true;
            }
            catch (Exception e)
            {
                Debug.Write(e.Message, e.StackTrace);
            }
        }
        public bool IsIndeterminate { get { return this._IsIndeterminate; } set { OnIsIndeterminateChanged(this._IsIndeterminate, value); this._IsIndeterminate = value; } }
        void OnIsIndeterminateChanged(bool oldvalue, bool newvalue)
        {
            // Same-value sets do nothing; StartShowProgress relies on this by toggling.
            if (oldvalue == newvalue)
                return;
            // Any pause is dropped when showing starts or stops.
            this.m_bPause = false;
            if (newvalue == false)
            {
                ClearValue();
            }
            else
            {
                // Does nothing until loaded; ProgressBar_Loaded then starts the bar if it is still
                // showing.
                BeginShow();
            }
        }

        void ClearValue()
        {
            try
            {
                if (this._Progressbar == null)
                    return;

                this.firstPlay.Stop();
                this.secondPlay.Stop();
                this.lastPlay.Stop();

                this.nSecondBeginValue = 0;
                this.nSecondMilSec = 0;
                this.nState = 0;

                // Goes through the setter, but its handler returns early because 0 is not an
                // increase; stopping the storyboards is what resets the stages.
                this.ProgressValue = 0;

                CompositeTransform compTransform = (CompositeTransform)this._Progressbar.RenderTransform;

                compTransform.ScaleX = 0.0;
                this.m_bPause = false;
            }
            catch (Exception e)
            {
                Debug.Write(e.Message, e.StackTrace);
            }
        }

        void BeginShow()
        {

            try
            {
                if (this._Progressbar == null)
                    return;

                // Only the first stage is started here; its Completed handler chains the next.
                firstPlay.Begin();
            }
            catch (Exception e)
            {
                Debug.Write(e.Message, e.StackTrace);
            }
        }

        public bool bPause
        {
            get
            {
                return this.m_bPause;
            }
            set
            {
                // Repeated sets are ignored so that a pause or resume is not applied twice.
                if (this.m_bPause == value)
                    return;

                this.m_bPause = value;

                // Before loading only the flag is kept, because the storyboards do not exist yet.
                if (this._Progressbar == null)
                    return;

                //true to pause
                if (this.m_bPause)
                {
                    // Nothing runs in state 3, so only stages 0 to 2 are paused.
                    switch (this.nState)
                    {
                        case (0):
                            this.firstPlay.Pause();
                            break;
                        case (1):
                            this.secondPlay.Pause();
                            break;
                        case (2):
                            this.lastPlay.Pause();
                            break;
                        default:
                            break;
                    }
                }
                //false to resume
                else
                {
                    switch (this.nState)
                    {
                        case (0):
                            this.firstPlay.Resume();
                            break;
                        case (1):
                            // Value changes made during the pause were not animated, so the second
                            // stage is re-evaluated the way OnProgressValueChanged does instead of
                            // simply resuming.
                            if (this.ProgressValue >= 85)
                                this.PlayThirdPlay(this.ProgressValue);
                            else if (this.bSecondPlaySholdStop(this.ProgressValue) == false)
                                this.secondPlay.Resume();
                            else
                                PlaySecondPlay(this.ProgressValue);
                            break;
                        case (2):
                            this.lastPlay.Resume();
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        void ProgressBar_Loaded(object sender, RoutedEventArgs e)
        {
            this.SizeChanged += UICtrlCustomProgressBar_SizeChanged;

            // Progressbar is the element named in the XAML; the casts below require its
            // RenderTransform to be a CompositeTransform.
            this._Progressbar = this.Progressbar;

            this._Progressbar.Width = this.Width;
            // The fill is copied once; UpdateForeground reapplies it after Foreground changes.
            this._Progressbar.Fill = this.Foreground;
            CompositeTransform compTransform = (CompositeTransform)this._Progressbar.RenderTransform;
            compTransform.ScaleX = 0;
            this.nState = 0;

            firstPlay = new Storyboard();
            firstPlay.Completed += firstPlay_Completed;

            // Stage 0: 0 to 0.4 over 2000 ms with ease-out.
            DoubleAnimationUsingKeyFrames firstFrame = Create_OneKeyFrames(0.0, 0.4, this._Progressbar, 2000);
            firstPlay.Children.Add(firstFrame);

            secondPlay = new Storyboard();
            // Stage 1: linear 0.4 to 0.85 over 3000 ms; its keyframes are kept in secondFrame1 and
            // secondFrame2 for retiming.
            DoubleAnimationUsingKeyFrames secondFrame = Create_SecondKeyFrames(0.4, 0.85, this._Progressbar, 3000);
            secondPlay.Children.Add(secondFrame);
            secondPlay.Completed += secondPlay_Completed;

            lastPlay = new Storyboard();
            // Stage 2: 0.85 to 0.99; the last argument is in seconds, so the run lasts 20 s.
            DoubleAnimationUsingKeyFrames lastFrame = Create_LastKeyFrames(0.85, 0.99, this._Progressbar, 20);
            lastPlay.Children.Add(lastFrame);
            lastPlay.Completed += lastPlay_Completed;

            // Picks up a StartShowProgress call made before loading, which BeginShow skipped.
            if (this.IsIndeterminate)
                BeginShow();
        }

        void UICtrlCustomProgressBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // The new size is stored before the comparison so that the next event compares
                // against it.
                Size oldsize = this.tmpSize;
                this.tmpSize = e.NewSize;

                if (this.tmpSize == oldsize || this._Progressbar == null)
                    return;

                this._Progressbar.Width = this.tmpSize.Width;
                this._Progressbar.Height = this.tmpSize.Height;
            }
            catch (Exception ex)
            {

                Debug.Write(ex.Message, ex.StackTrace);
            }
        }

        void secondPlay_Completed(object sender, object e)
        {
            // Set before PlayThirdPlay, which does not update nState itself.
            this.nState = 2;

            if (this.ProgressValue < 85)
            {
                // A value below 85 means the linear run passed it, so the last stage starts at its
                // own start of 0.85.
                this.PlayThirdPlay(85);
            }
            else if (this.ProgressValue < 99)
            {
                this.PlayThirdPlay(this.ProgressValue);
            }
            else
            {
                // A reported value of 99 or more is shown directly (99 gives ScaleX 0.99) and the
                // bar finishes.
                double tmpSValue = this.ProgressValue / 100.0;
                CompositeTransform compTransform = (CompositeTransform)this._Progressbar.RenderTransform;
                compTransform.ScaleX = tmpSValue;

                this.firstPlay.Stop();
                this.secondPlay.Stop();
                this.lastPlay.Stop();
                this.nState = 3;
            }

            // Keeps a paused bar from advancing through the last stage that just started.
            if (this.bPause == true && this.nState == 2)
                this.lastPlay.Pause();
        }

        void lastPlay_Completed(object sender, object e)
        {
            this.nState = 3;

            CompositeTransform compTransform = (CompositeTransform)this._Progressbar.RenderTransform;
            // Pins the bar at the last stage's end value.
            compTransform.ScaleX = 0.99;
        }

        void firstPlay_Completed(object sender, object e)
        {
            try
            {
                this.nState = 1;

                // Baseline for the linear stage: 40 to 85 in 3000 ms, about 67 ms per percentage
                // point.
                this.nSecondMilSec = 3000;
                this.nSecondBeginValue = 40;

                if (ProgressValue < 40)
                {
                    // Values under 40 are behind the first stage's end, so stage 1 starts at its
                    // own start of 40.
                    PlaySecondPlay(40);
                }
                else if (this.ProgressValue < 85)
                {
                    this.PlaySecondPlay(this.ProgressValue);
                }
                else if (this.ProgressValue < 99)
                {
                    this.PlayThirdPlay(this.ProgressValue);
                }
                else
                {
                    double tmpSValue = this.ProgressValue / 100.0;
                    CompositeTransform compTransform = (CompositeTransform)this._Progressbar.RenderTransform;
                    compTransform.ScaleX = tmpSValue;

                    this.firstPlay.Stop();
                    this.secondPlay.Stop();
                    this.lastPlay.Stop();
                    this.nState = 3;
                }

                // The next stage is started even while paused, so it is paused again at once.
                if (this.bPause == true)
                {
                    if (this.nState == 1)
                        this.secondPlay.Pause();
                    else if (this.nState == 2)
                        this.lastPlay.Pause();
                }
            }
            catch (Exception ex)
            {
                Debug.Write(ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns true when the reported value is ahead of how far the linear run has moved, where
        /// points moved = elapsed ms × (85 − start) / duration, rounded up. Example: start 40,
        /// duration 3000 and 1.5 s elapsed give 67500, then (67500 + 2999) / 3000 = 23 points; a
        /// report of 70 is 30 points past 40, so the result is true.
        /// </summary>
        bool bSecondPlaySholdStop(int nCurProValue)
        {
            TimeSpan span = this.secondPlay.GetCurrentTime();

            // Only the Seconds and Milliseconds components of the elapsed time are used.
            int nCanMoveCount = (span.Seconds * 1000 + span.Milliseconds) * (85 - this.nSecondBeginValue);

            // Adding duration − 1 before the integer division rounds up.
            int nCanMoveValue = (nCanMoveCount + (this.nSecondMilSec - 1)) / this.nSecondMilSec;

            if (nCurProValue - this.nSecondBeginValue > nCanMoveValue)
                return true;

            return false;
        }

        /// <summary>
        /// Jumps the bar to nCurProValue percent and restarts the last stage from there toward 0.99
        /// over its fixed 20 s.
        /// </summary>
        void PlayThirdPlay(int nCurProValue)
        {
            double dValue = (double)nCurProValue / 100;
            CompositeTransform compTransform = (CompositeTransform)this._Progressbar.RenderTransform;
            compTransform.ScaleX = dValue;

            this.secondPlay.Stop();
            this.lastPlay.Stop();

            // Moving the first spline keyframe keeps the animation from snapping back to 0.85 when
            // it starts.
            if (this.thirdFrame != null)
                this.thirdFrame.Value = compTransform.ScaleX;

            this.lastPlay.Begin();
        }

        /// <summary>
        /// Restarts the linear stage from nCurProValue at the same rate, with remaining time = (85
        /// − value) × duration / (85 − previous start). Example: start 40, duration 3000 and value
        /// 70 give 15 × 3000 / 45 = 1000 ms. Callers pass values below 85.
        /// </summary>
        void PlaySecondPlay(int nCurProValue)
        {
            this.secondPlay.Stop();

            int nLeftCount = 85 - nCurProValue;
            int nNewMilSec = nLeftCount * this.nSecondMilSec / (85 - this.nSecondBeginValue);

            double dValue = (double)nCurProValue / 100;
            CompositeTransform compTransform = (CompositeTransform)this._Progressbar.RenderTransform;
            compTransform.ScaleX = dValue;

            if (this.secondFrame1 != null)
                this.secondFrame1.Value = dValue;
            if (this.secondFrame2 != null)
                this.secondFrame2.KeyTime = new KeyTime() { TimeSpan = new TimeSpan(0, 0, 0, nNewMilSec / 1000, nNewMilSec % 1000) };

            // These become the baseline for the next bSecondPlaySholdStop and PlaySecondPlay
            // computations.
            this.nSecondMilSec = nNewMilSec;
            this.nSecondBeginValue = nCurProValue;

            this.secondPlay.Begin();
        }

        #endregion

        /// <summary>
        /// Reapplies Foreground because the fill is a copy taken at Loaded.
        /// </summary>
        public void UpdateForeground()
        {
            if (this._Progressbar != null)
                this._Progressbar.Fill = this.Foreground;
        }

        /// <summary>
        /// Builds a two-keyframe ScaleX animation on target, with StartValue at time zero and
        /// EndValue at SpanMillSecond with cubic ease-out. On an exception the error goes to debug
        /// output and the animation is returned anyway.
        /// </summary>
        DoubleAnimationUsingKeyFrames Create_OneKeyFrames(double StartValue, double EndValue, DependencyObject target, int SpanMillSecond)
        {
            DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();

            try
            {
                Storyboard.SetTarget(animation, target);
                Storyboard.SetTargetProperty(animation, "(UIElement.RenderTransform).(CompositeTransform.ScaleX)");

                EasingDoubleKeyFrame firstFrame = new EasingDoubleKeyFrame();
                firstFrame.KeyTime = new KeyTime() { TimeSpan = new TimeSpan(0, 0, 0, 0) };
                firstFrame.Value = StartValue;

                EasingDoubleKeyFrame secondFrame = new EasingDoubleKeyFrame();
                secondFrame.KeyTime = new KeyTime() { TimeSpan = new TimeSpan(0, 0, 0, SpanMillSecond / 1000, SpanMillSecond % 1000) };
                secondFrame.Value = EndValue;
                CubicEase ease2 = new CubicEase();
                ease2.EasingMode = EasingMode.EaseOut;
                secondFrame.EasingFunction = ease2;

                animation.KeyFrames.Add(firstFrame);
                animation.KeyFrames.Add(secondFrame);
            }
            catch (Exception e)
            {
                Debug.Write(e.Message, e.StackTrace);

            }

            return animation;
        }
        /// <summary>
        /// Same shape with no easing function, so the run is linear; both keyframes are stored so
        /// that PlaySecondPlay can change the start value and the end time.
        /// </summary>
        DoubleAnimationUsingKeyFrames Create_SecondKeyFrames(double StartValue, double EndValue, DependencyObject target, int SpanMillSecond)
        {
            DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();

            try
            {
                Storyboard.SetTarget(animation, target);
                Storyboard.SetTargetProperty(animation, "(UIElement.RenderTransform).(CompositeTransform.ScaleX)");


                EasingDoubleKeyFrame firstFrame = new EasingDoubleKeyFrame();
                firstFrame.KeyTime = new KeyTime() { TimeSpan = new TimeSpan(0, 0, 0, 0) };
                firstFrame.Value = StartValue;

                this.secondFrame1 = firstFrame;

                EasingDoubleKeyFrame secondFrame = new EasingDoubleKeyFrame();
                secondFrame.KeyTime = new KeyTime() { TimeSpan = new TimeSpan(0, 0, 0, SpanMillSecond / 1000, SpanMillSecond % 1000) };
                secondFrame.Value = EndValue;
                this.secondFrame2 = secondFrame;

                animation.KeyFrames.Add(firstFrame);
                animation.KeyFrames.Add(secondFrame);
            }
            catch (Exception e)
            {
                Debug.Write(e.Message, e.StackTrace);
            }

            return animation;
        }

        /// <summary>
        /// Uses spline keyframes, and SpanSecond is in whole seconds; the first keyframe is stored
        /// in thirdFrame so that PlayThirdPlay can move the start.
        /// </summary>
        DoubleAnimationUsingKeyFrames Create_LastKeyFrames(double StartValue, double EndValue, DependencyObject target, int SpanSecond)
        {
            DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();

            try
            {
                Storyboard.SetTarget(animation, target);
                Storyboard.SetTargetProperty(animation, "(UIElement.RenderTransform).(CompositeTransform.ScaleX)");


                SplineDoubleKeyFrame firstFrame = new SplineDoubleKeyFrame();
                firstFrame.KeyTime = new KeyTime() { TimeSpan = new TimeSpan(0, 0, 0, 0) };
                firstFrame.Value = StartValue;
                firstFrame.KeySpline = new KeySpline();
                firstFrame.KeySpline.ControlPoint1 = new Point(0.0, 0.2);
                firstFrame.KeySpline.ControlPoint2 = new Point(0.5, 1.0);

                this.thirdFrame = firstFrame;

                SplineDoubleKeyFrame secondFrame = new SplineDoubleKeyFrame();
                secondFrame.KeyTime = new KeyTime() { TimeSpan = new TimeSpan(0, 0, 0, SpanSecond) };
                secondFrame.Value = EndValue;
                secondFrame.KeySpline = new KeySpline();
                secondFrame.KeySpline.ControlPoint1 = new Point(0.0, 0.2);
                secondFrame.KeySpline.ControlPoint2 = new Point(0.5, 1.0);

                animation.KeyFrames.Add(firstFrame);
                animation.KeyFrames.Add(secondFrame);
            }
            catch (Exception e)
            {
                Debug.Write(e.Message, e.StackTrace);
            }

            return animation;
        }
    }
}
