/*
 * Answers whether a TDMS file, group or channel has a named property, checking recorded names
 * before asking the native library. Names added locally and names found natively are both
 * remembered, so later checks skip the native call. An owner without a handle, or of another type,
 * reports false for any name that is not recorded.
 */
namespace NationalInstruments.Tdms.Internal
{
    using System.Collections.Generic;

    /// <summary>
    /// The property names known for a file, group or channel: those added by this object, else
    /// asked of the native object once it has a handle.
    /// </summary>
    internal sealed class ChannelGroupPropertyCache
    {
        private readonly ITdmsContainerObject owner;
        private readonly HashSet<string> names = new HashSet<string>();

        internal ChannelGroupPropertyCache(ITdmsContainerObject owner)
        {
            this.owner = owner;
        }

        internal void Add(string name)
        {
            this.names.Add(name);
        }

        internal bool PropertyExists(string name)
        {
            if (this.names.Contains(name))
            {
                return true;
            }

            bool found = false;
            if (this.owner is TdmsFile file && file.Handle != null)
            {
                found = FileNativeMethods.HasProperty(file.Handle, name);
            }
            else if (this.owner is TdmsChannelGroup group && group.Handle != null)
            {
                found = ChannelOperations.GroupPropertyExists(group.Handle, name);
            }
            else if (this.owner is TdmsChannel channel && channel.Handle != null)
            {
                found = ChannelApi.ChannelPropertyExists(channel.Handle, name);
            }

            // Only hits are recorded. A miss stays unrecorded, so a property added natively
            // afterwards is still found on the next call.
            if (found)
            {
                this.names.Add(name);
            }
            return found;
        }

        /// <summary>
        /// Gives the same answer as PropertyExists, including its recording of hits.
        /// </summary>
        internal bool TryGetProperty(string name)
        {
            return PropertyExists(name);
        }

        /// <summary>
        /// Another name for PropertyExists, with the same result and recording.
        /// </summary>
        internal bool IsPropertyPresent(string name)
        {
            return PropertyExists(name);
        }
    }
}
