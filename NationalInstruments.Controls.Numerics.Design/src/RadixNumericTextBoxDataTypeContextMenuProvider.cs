/*
 * Maps each integer type a RadixNumericTextBox can hold to the closed type identifier the
 * DataTypes command swaps to. It uses the Expanding base class. It lists no floating-point or time
 * types, and it reports TargetControlSupportsInfinity as false.
 */
using System;
using System.Collections.Generic;
using Microsoft.Windows.Design.Metadata;

namespace NationalInstruments.Controls.Design
{
    /// <summary>
    /// Supports the swap DataType on the <see cref="RadixNumericTextBox{T}"/> context menu DataTypes command.
    /// </summary>
    internal class RadixNumericTextBoxDataTypeContextMenuProvider : ExpandingDataTypeContextMenuProvider
    {
        /// <summary>
        /// Holds eight entries: signed and unsigned integers of 8, 16, 32 and 64 bits only. For
        /// example, typeof(uint) maps to the RadixNumericTextBoxUInt32 identifier. Float, double
        /// and time types have no entry. The map is static and shared by all instances.
        /// </summary>
        private static readonly Dictionary<Type, TypeIdentifier> _typeToSwapTypes = new Dictionary<Type, TypeIdentifier>
        {
            {typeof(long), TypeConstants.RadixNumericTextBoxInt64.TypeId},
            {typeof(int), TypeConstants.RadixNumericTextBoxInt32.TypeId},
            {typeof(short), TypeConstants.RadixNumericTextBoxInt16.TypeId},
            {typeof(sbyte), TypeConstants.RadixNumericTextBoxInt8.TypeId},
            {typeof(ulong), TypeConstants.RadixNumericTextBoxUInt64.TypeId},
            {typeof(uint), TypeConstants.RadixNumericTextBoxUInt32.TypeId},
            {typeof(ushort), TypeConstants.RadixNumericTextBoxUInt16.TypeId},
            {typeof(byte), TypeConstants.RadixNumericTextBoxUInt8.TypeId},
        };

        /// <inheritdoc />
        protected override TypeIdentifier GenericTypeDefinition => TypeConstants.RadixNumericTextBox.TypeId;

        /// <inheritdoc />
        protected override IReadOnlyDictionary<Type, TypeIdentifier> TypeToClosedTypeMap => _typeToSwapTypes;

        /// <inheritdoc />
        public override bool TargetControlSupportsInfinity => false;
    }
}
