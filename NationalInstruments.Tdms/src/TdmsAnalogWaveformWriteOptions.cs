using System;

using NationalInstruments.Restricted;
using NationalInstruments.Tdms.Internal;

namespace NationalInstruments.Tdms
{
    /// <summary>
    /// Specifies the options used when writing analog waveform data to TdmsChannel objects.
    /// </summary>
    public sealed class TdmsAnalogWaveformWriteOptions
    {
        /// <summary>
        /// Holds only values that passed the enum and null checks; every constructor and setter
        /// validates before assigning, so no other validation happens at write time.
        /// </summary>
        private TdmsSaveFile saveFile;
        private bool writeScaledData;
        private bool containsTimingProperties;
        private string timingAxisName;
        private TdmsWaveformTimingType waveformTimingType;

        private const TdmsSaveFile SaveFileDefault = TdmsSaveFile.UseGlobalAutoSaveValue;
        private const bool WriteScaledDataDefault = false;
        private const bool ContainsTimingPropertiesDefault = false;
        private const string TimingAxisNameDefault = "";
        private const TdmsWaveformTimingType WaveformTimingTypeDefault = TdmsWaveformTimingType.Absolute;

        /// <summary>
        /// Initializes a new instance of the <see cref="TdmsAnalogWaveformWriteOptions"/> class.
        /// </summary>
        public TdmsAnalogWaveformWriteOptions() : this(SaveFileDefault, WriteScaledDataDefault, ContainsTimingPropertiesDefault, TimingAxisNameDefault, WaveformTimingTypeDefault)
        { }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="TdmsAnalogWaveformWriteOptions"/> class with
        /// the specified file save mode and data writing mode.
        /// </summary>
        /// <param name="saveFile"> Specifies if the changes should be saved to disk.</param>
        /// <param name="writeScaledData"> Specifies if the scaled data or raw data should be written.</param>
        /// <param name="timingAxisName">The timing axis name.</param>
        /// <param name="waveformTimingType">The waveform timing type.</param>
        public TdmsAnalogWaveformWriteOptions(TdmsSaveFile saveFile, bool writeScaledData, string timingAxisName, TdmsWaveformTimingType waveformTimingType) : this(saveFile, writeScaledData, true, timingAxisName, waveformTimingType)
        { }

        /// <summary>
        /// Shared by both public constructors; the default constructor passes false for
        /// containsTimingProperties, the other passes true, and this flag is not settable elsewhere
        /// except through the timing setters.
        /// </summary>
        TdmsAnalogWaveformWriteOptions(TdmsSaveFile saveFile, bool writeScaledData, bool containsTimingProperties, string timingAxisName, TdmsWaveformTimingType waveformTimingType)
        {
            // Enum.IsDefined rejects casted integers outside the declared members, e.g.
            // (TdmsSaveFile)99, before any field is changed.
            if (!Enum.IsDefined(typeof(TdmsSaveFile), saveFile))
            {
                throw ExceptionBuilderBase.InvalidEnumArgument("saveFile", (int)saveFile, typeof(TdmsSaveFile));
            }
            // An empty name is accepted; only null is rejected, so the default "" passes.
            if (timingAxisName == null)
            {
                throw ExceptionBuilderBase.ArgumentNull("timingAxisName");
            }
            if (!Enum.IsDefined(typeof(TdmsWaveformTimingType), waveformTimingType))
            {
                throw ExceptionBuilderBase.InvalidEnumArgument("waveformTimingType", (int)waveformTimingType, typeof(TdmsWaveformTimingType));
            }

            this.saveFile = saveFile;
            this.writeScaledData = writeScaledData;
            this.containsTimingProperties = containsTimingProperties;
            this.timingAxisName = timingAxisName;
            this.waveformTimingType = waveformTimingType;
        }

        /// <summary>
        /// Gets or sets a value that determines whether the change is saved to disk.
        /// </summary>
        /// <value>The value that indicates whether the changes are saved to disk.</value>
        public TdmsSaveFile SaveFile
        {
            get { return saveFile; }
            set
            {
                if (!Enum.IsDefined(typeof(TdmsSaveFile), value))
                {
                    throw ExceptionBuilderBase.InvalidEnumArgument("value", (int)value, typeof(TdmsSaveFile));
                }
                saveFile = value;
            }
        }

        /// <summary>
        /// Gets or sets a value that determines whether the scaled data or raw data should be written.
        /// </summary>
        /// <value>The value that determines whether the scaled data or raw data should be written.</value>
        public bool WriteScaledData
        {
            get { return writeScaledData; }
            set { writeScaledData = value; }
        }

        /// <summary>
        /// Gets or sets the timing axis name property.
        /// </summary>
        /// <value>The timing axis name property.</value>
        public string TimingAxisName
        {
            get { return timingAxisName; }
            set
            {
                if (value == null)
                {
                    throw ExceptionBuilderBase.ArgumentNull("value");
                }
                timingAxisName = value;
                // Setting the name, even to an empty string, marks the options as carrying timing
                // properties, so later reads of ContainsTimingProperties report true from here on.
                containsTimingProperties = true;
            }
        }

        /// <summary>
        /// Gets or sets the waveform timing type property.
        /// </summary>
        /// <value>The waveform timing type property.</value>
        public TdmsWaveformTimingType WaveformTimingType
        {
            get { return waveformTimingType; }
            set 
            {
                if (!Enum.IsDefined(typeof(TdmsWaveformTimingType), value))
                {
                    throw ExceptionBuilderBase.InvalidEnumArgument("value", (int)value, typeof(TdmsWaveformTimingType));
                }
                waveformTimingType = value;
                // As with the axis name, choosing a timing type flips the flag permanently;
                // setting Absolute again still counts as supplying timing properties.
                containsTimingProperties = true;
            }
        }

        /// <summary>
        /// Converted on each read from the current timing type, so it always matches the latest
        /// setter value.
        /// </summary>
        internal string WaveformTimingTypeString
        {
            get { return TdmsDataConverter.TdmsWaveformTimingTypeToString(waveformTimingType); }
        }

        /// <summary>
        /// Exposes whether timing values were supplied explicitly rather than left at their
        /// defaults; the default constructor is the only path that leaves this false.
        /// </summary>
        internal bool ContainsTimingProperties
        {
            get { return containsTimingProperties; }
        }
    }    
}
