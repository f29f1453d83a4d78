/*
 * Maps the two timestamp types a TimeStampTextBox can hold to their closed type identifiers for
 * the DataTypes command. It uses the Expanding base class and reports
 * TargetControlSupportsInfinity as false.
 */
using System;
using System.Collections.Generic;
using Microsoft.Windows.Design.Metadata;

namespace NationalInstruments.Controls.Design
{
    /// <summary>
    /// Supports the swap DataType on the <see cref="TimeStampTextBox{T}"/> context menu DataTypes command.
    /// </summary>
    internal class TimeStampTextBoxDataTypeContextMenuProvider : ExpandingDataTypeContextMenuProvider
    {
        /// <summary>
        /// Holds only two entries, PrecisionDateTime and DateTime. No numeric type has an entry in
        /// this map.
        /// </summary>
        private static readonly Dictionary<Type, TypeIdentifier> _typeToSwapTypes = new Dictionary<Type, TypeIdentifier>
        {
            {typeof(PrecisionDateTime), TypeConstants.TimeStampTextBoxPrecisionDateTime.TypeId},
            {typeof(DateTime), TypeConstants.TimeStampTextBoxDateTime.TypeId},
        };

        /// <inheritdoc />
        protected override TypeIdentifier GenericTypeDefinition => TypeConstants.TimeStampTextBox.TypeId;

        /// <inheritdoc />
        protected override IReadOnlyDictionary<Type, TypeIdentifier> TypeToClosedTypeMap => _typeToSwapTypes;

        /// <inheritdoc />
        public override bool TargetControlSupportsInfinity => false;
    }
}
