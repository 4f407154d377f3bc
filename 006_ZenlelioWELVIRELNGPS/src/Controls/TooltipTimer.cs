/*
 * Shows a WPF ToolTip after a delay and closes it after a fixed duration, driven by two
 * DispatcherTimers. Show first hides any current tooltip, so only one is tracked at a time. The
 * delay timer fires once, opens the tooltip and starts the duration timer, whose tick calls Hide.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Zenlelio.WELVIREL.NGPS.Controls
{
    internal class TooltipTimer
    {
        private readonly DispatcherTimer _ShowDelayTimer = new DispatcherTimer();
        private readonly DispatcherTimer _ShowDurationTimer = new DispatcherTimer();
        private ToolTip _ToolTip;

        public TooltipTimer(TimeSpan showDelay, TimeSpan showDuration)
        {
            _ShowDelayTimer.Interval = showDelay;
            _ShowDelayTimer.Tick += ShowDelayTimerOnTick;

            _ShowDurationTimer.Interval = showDuration;
            _ShowDurationTimer.Tick += ShowDurationTimerOnTick;
        }

        private void ShowDurationTimerOnTick(object sender, EventArgs eventArgs)
        {
            Hide();
        }

        private void ShowDelayTimerOnTick(object sender, EventArgs eventArgs)
        {
            // Stopping here makes the delay one-shot; if Hide already cleared the tooltip, nothing
            // opens.
            _ShowDelayTimer.Stop();
            if (_ToolTip == null)
                return;

            _ToolTip.IsOpen = true;
            _ShowDurationTimer.Start();
        }

        public void Show(ToolTip toolTip)
        {
            Hide();
            _ToolTip = toolTip;
            _ShowDelayTimer.Start();
        }

        public void Hide()
        {
            // Both timers stop, so a pending open or close cannot act on a tooltip that is no
            // longer tracked.
            _ShowDurationTimer.Stop();
            _ShowDelayTimer.Stop();

            if (_ToolTip == null)
                return;

            _ToolTip.IsOpen = false;
            _ToolTip = null;
        }
    }
}
