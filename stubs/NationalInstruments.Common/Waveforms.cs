// Stand-in for the maker's common library (NationalInstruments.Common): waveform timing, analog and
// digital waveforms holding their samples, timing and channel name.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NationalInstruments.Restricted;

namespace NationalInstruments
{
    public enum WaveformSampleIntervalMode
    {
        None,
        Regular,
        Irregular,
    }

    /// <summary>The state of one digital line in one sample, stored as a byte.</summary>
    public enum DigitalState : byte
    {
        Low = 0,
        High = 1,
        HighImpedance = 2,
        CompareLow = 3,
        CompareHigh = 4,
        CompareHighImpedance = 5,
    }

    /// <summary>Timing of a waveform in PrecisionDateTime/PrecisionTimeSpan.</summary>
    public sealed class PrecisionWaveformTiming
    {
        private readonly PrecisionDateTime[] m_timeStamps;

        private PrecisionWaveformTiming(WaveformSampleIntervalMode mode, bool hasTimeStamp, PrecisionDateTime start,
            PrecisionTimeSpan offset, PrecisionTimeSpan interval, PrecisionDateTime[] timeStamps)
        {
            SampleIntervalMode = mode;
            HasTimeStamp = hasTimeStamp;
            StartTime = start;
            TimeOffset = offset;
            SampleInterval = interval;
            m_timeStamps = timeStamps;
        }

        public static PrecisionWaveformTiming Empty { get; } = new PrecisionWaveformTiming(
            WaveformSampleIntervalMode.None, false, new PrecisionDateTime(), new PrecisionTimeSpan(), new PrecisionTimeSpan(), null);

        public WaveformSampleIntervalMode SampleIntervalMode { get; }
        public bool HasTimeStamp { get; }
        public PrecisionDateTime StartTime { get; }
        public PrecisionTimeSpan TimeOffset { get; }
        public PrecisionTimeSpan SampleInterval { get; }

        public static PrecisionWaveformTiming CreateWithNoInterval(PrecisionDateTime startTime, PrecisionTimeSpan timeOffset)
        {
            return new PrecisionWaveformTiming(WaveformSampleIntervalMode.None, true, startTime, timeOffset, new PrecisionTimeSpan(), null);
        }

        public static PrecisionWaveformTiming CreateWithRegularInterval(PrecisionTimeSpan sampleInterval, PrecisionDateTime startTime, PrecisionTimeSpan timeOffset)
        {
            return new PrecisionWaveformTiming(WaveformSampleIntervalMode.Regular, true, startTime, timeOffset, sampleInterval, null);
        }

        public static PrecisionWaveformTiming CreateWithIrregularInterval(PrecisionDateTime[] timeStamps)
        {
            if (timeStamps == null) throw ExceptionBuilderBase.ArgumentNull("timeStamps");
            PrecisionDateTime start = timeStamps.Length > 0 ? timeStamps[0] : new PrecisionDateTime();
            return new PrecisionWaveformTiming(WaveformSampleIntervalMode.Irregular, true, start, new PrecisionTimeSpan(), new PrecisionTimeSpan(),
                (PrecisionDateTime[])timeStamps.Clone());
        }

        /// <summary>
        /// Time of each sample: the stored stamps when irregular, else StartTime + TimeOffset + index * SampleInterval.
        /// </summary>
        internal void GetTimeStamps(int sampleIndex, int count, PrecisionDateTime[] destination, int destinationIndex)
        {
            if (m_timeStamps != null)
            {
                Array.Copy(m_timeStamps, sampleIndex, destination, destinationIndex, count);
                return;
            }
            PrecisionDateTime first = StartTime + TimeOffset;
            for (int i = 0; i < count; i++)
            {
                destination[destinationIndex + i] = first + PrecisionTimeSpan.FromSeconds(SampleInterval.TotalSeconds * (sampleIndex + i));
            }
        }
    }

    /// <summary>Timing of a waveform in DateTime/TimeSpan, kept as a PrecisionWaveformTiming.</summary>
    public sealed class WaveformTiming
    {
        internal WaveformTiming(PrecisionWaveformTiming precision)
        {
            Precision = precision;
        }

        internal PrecisionWaveformTiming Precision { get; }

        public static WaveformTiming Empty { get; } = new WaveformTiming(PrecisionWaveformTiming.Empty);

        public WaveformSampleIntervalMode SampleIntervalMode { get { return Precision.SampleIntervalMode; } }
        public bool HasTimeStamp { get { return Precision.HasTimeStamp; } }
        public DateTime StartTime { get { return Precision.StartTime.ToDateTime(); } }
        public TimeSpan TimeOffset { get { return new TimeSpan(Precision.TimeOffset.Ticks); } }
        public TimeSpan SampleInterval { get { return new TimeSpan(Precision.SampleInterval.Ticks); } }

        /// <summary>
        /// This is the only factory here. The library's WaveformTiming also has
        /// CreateWithNoInterval and CreateWithRegularInterval.
        /// </summary>
        public static WaveformTiming CreateWithIrregularInterval(DateTime[] timeStamps)
        {
            if (timeStamps == null) throw ExceptionBuilderBase.ArgumentNull("timeStamps");
            return new WaveformTiming(PrecisionWaveformTiming.CreateWithIrregularInterval(
                Array.ConvertAll(timeStamps, stamp => new PrecisionDateTime(stamp))));
        }
    }

    /// <summary>What analog and digital waveforms share: timing and channel name.</summary>
    public abstract class WaveformBase
    {
        private PrecisionWaveformTiming m_timing = PrecisionWaveformTiming.Empty;
        private string m_channelName = string.Empty;

        public string ChannelName
        {
            get { return m_channelName; }
            set { m_channelName = value ?? string.Empty; }
        }

        public bool IsPrecisionTimingInitialized { get; private set; }

        public WaveformTiming Timing
        {
            get { return new WaveformTiming(m_timing); }
            set
            {
                if (value == null) throw ExceptionBuilderBase.ArgumentNull("value");
                m_timing = value.Precision;
                IsPrecisionTimingInitialized = false;
            }
        }

        public PrecisionWaveformTiming PrecisionTiming
        {
            get { return m_timing; }
            set
            {
                if (value == null) throw ExceptionBuilderBase.ArgumentNull("value");
                m_timing = value;
                IsPrecisionTimingInitialized = true;
            }
        }

        public abstract int SampleCount { get; }

        public PrecisionDateTime[] GetPrecisionTimeStamps()
        {
            PrecisionDateTime[] stamps = new PrecisionDateTime[SampleCount];
            GetPrecisionTimeStamps(0, stamps.Length, stamps, 0);
            return stamps;
        }

        public void GetPrecisionTimeStamps(int sampleIndex, int count, PrecisionDateTime[] destination, int destinationIndex)
        {
            m_timing.GetTimeStamps(sampleIndex, count, destination, destinationIndex);
        }

        public DateTime[] GetTimeStamps()
        {
            return Array.ConvertAll(GetPrecisionTimeStamps(), stamp => stamp.ToDateTime());
        }
    }

    /// <summary>Samples of type T with timing; scaled data is the samples as double (no scale is applied).</summary>
    public class AnalogWaveform<T> : WaveformBase
    {
        private T[] m_samples;

        public AnalogWaveform(int sampleCount)
        {
            m_samples = new T[sampleCount];
        }

        public static AnalogWaveform<T> FromArray1D(T[] data)
        {
            if (data == null) throw ExceptionBuilderBase.ArgumentNull("data");
            return new AnalogWaveform<T>(0) { m_samples = (T[])data.Clone() };
        }

        public override int SampleCount
        {
            get { return m_samples.Length; }
        }

        public ReadOnlyCollection<T> Samples
        {
            get { return Array.AsReadOnly(m_samples); }
        }

        public T[] GetRawData()
        {
            return (T[])m_samples.Clone();
        }

        public void GetRawData(int sampleIndex, int count, T[] destination, int destinationIndex)
        {
            Array.Copy(m_samples, sampleIndex, destination, destinationIndex, count);
        }

        public double[] GetScaledData()
        {
            double[] data = new double[m_samples.Length];
            GetScaledData(0, data.Length, data, 0);
            return data;
        }

        /// <summary>
        /// Returns the raw samples as double. The library's AnalogWaveform applies the waveform's
        /// scale here, and this stub has no scale to apply.
        /// </summary>
        public void GetScaledData(int sampleIndex, int count, double[] destination, int destinationIndex)
        {
            for (int i = 0; i < count; i++)
            {
                destination[destinationIndex + i] = System.Convert.ToDouble(m_samples[sampleIndex + i], System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>Lets a reader load a whole sample-by-signal table of states into a digital waveform.</summary>
    public interface IDigitalWaveformService
    {
        void LoadData(DigitalState[,] states);
    }

    /// <summary>A table of digital states, samples by signals, with timing.</summary>
    public class DigitalWaveform : WaveformBase, IServiceProvider, IDigitalWaveformService
    {
        private DigitalState[,] m_states;
        private ReadOnlyCollection<DigitalWaveformSignal> m_signals;

        public DigitalWaveform(int sampleCount, int signalCount)
        {
            ((IDigitalWaveformService)this).LoadData(new DigitalState[sampleCount, signalCount]);
        }

        public override int SampleCount
        {
            get { return m_states.GetLength(0); }
        }

        public ReadOnlyCollection<DigitalWaveformSignal> Signals
        {
            get { return m_signals; }
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return serviceType == typeof(IDigitalWaveformService) ? this : null;
        }

        void IDigitalWaveformService.LoadData(DigitalState[,] states)
        {
            if (states == null) throw ExceptionBuilderBase.ArgumentNull("states");
            m_states = states;
            DigitalWaveformSignal[] signals = new DigitalWaveformSignal[states.GetLength(1)];
            for (int i = 0; i < signals.Length; i++)
            {
                signals[i] = new DigitalWaveformSignal(states, i);
            }
            m_signals = Array.AsReadOnly(signals);
        }
    }

    /// <summary>One line (column) of a digital waveform.</summary>
    public sealed class DigitalWaveformSignal
    {
        private readonly DigitalState[,] m_states;
        private readonly int m_index;
        private string m_name = string.Empty;

        internal DigitalWaveformSignal(DigitalState[,] states, int index)
        {
            m_states = states;
            m_index = index;
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value ?? string.Empty; }
        }

        public ReadOnlyCollection<DigitalState> States
        {
            get
            {
                DigitalState[] column = new DigitalState[m_states.GetLength(0)];
                for (int i = 0; i < column.Length; i++)
                {
                    column[i] = m_states[i, m_index];
                }
                return Array.AsReadOnly(column);
            }
        }
    }
}
