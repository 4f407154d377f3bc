/*
 * Event data for one reading: the channel number, the measured value and whether it was triggered,
 * all fixed at construction and read-only afterwards.
 */
using System;

namespace Zenlelio.WELVIREL.NGPS.Data.GaugeSupport {
    public class MeasurementEventArgs : EventArgs {
        #region Constructors
        public MeasurementEventArgs( int channel, double value, bool triggered ) {
            Channel = channel;
            Value = value;
            Triggered = triggered;
        }
        #endregion

        #region Properties
        public int Channel { get;  }
        public double Value { get; }
        public bool Triggered { get; }
        #endregion
    }
}
