/*
 * Maps each element type a NumericTextBox can hold to the closed type identifier the DataTypes
 * command swaps to. Unlike the gauge-style providers, it derives from
 * ExpandingDataTypeContextMenuProvider. It also adds TimeSpan and PrecisionTimeSpan to the numeric
 * types, and it reports TargetControlSupportsInfinity as true. The base class reads the open
 * definition and this map through the overridden properties.
 */
using System;
using System.Collections.Generic;
using Microsoft.Windows.Design.Metadata;

namespace NationalInstruments.Controls.Design
{
    /// <summary>
    /// Supports the swap DataType on the <see cref="NumericTextBox{T}"/> context menu DataTypes command.
    /// </summary>
    internal class NumericTextBoxDataTypeContextMenuProvider : ExpandingDataTypeContextMenuProvider
    {
        /// <summary>
        /// Holds twelve entries: the ten integer and floating-point types plus TimeSpan and
        /// PrecisionTimeSpan. For example, typeof(TimeSpan) maps to the NumericTextBoxTimeSpan
        /// identifier. The map is static and shared by all instances.
        /// </summary>
        private static readonly Dictionary<Type, TypeIdentifier> _typeToSwapTypes = new Dictionary<Type, TypeIdentifier>
        {
            {typeof(double), TypeConstants.NumericTextBoxDouble.TypeId},
            {typeof(float), TypeConstants.NumericTextBoxSingle.TypeId},
            {typeof(long), TypeConstants.NumericTextBoxInt64.TypeId},
            {typeof(int), TypeConstants.NumericTextBoxInt32.TypeId},
            {typeof(short), TypeConstants.NumericTextBoxInt16.TypeId},
            {typeof(sbyte), TypeConstants.NumericTextBoxInt8.TypeId},
            {typeof(ulong), TypeConstants.NumericTextBoxUInt64.TypeId},
            {typeof(uint), TypeConstants.NumericTextBoxUInt32.TypeId},
            {typeof(ushort), TypeConstants.NumericTextBoxUInt16.TypeId},
            {typeof(byte), TypeConstants.NumericTextBoxUInt8.TypeId},
            {typeof(TimeSpan), TypeConstants.NumericTextBoxTimeSpan.TypeId},
            {typeof(PrecisionTimeSpan), TypeConstants.NumericTextBoxPrecisionTimeSpan.TypeId},
        };

        /// <inheritdoc />
        protected override TypeIdentifier GenericTypeDefinition => TypeConstants.NumericTextBox.TypeId;

        /// <inheritdoc />
        protected override IReadOnlyDictionary<Type, TypeIdentifier> TypeToClosedTypeMap => _typeToSwapTypes;

        /// <inheritdoc />
        public override bool TargetControlSupportsInfinity => true;
    }
}
