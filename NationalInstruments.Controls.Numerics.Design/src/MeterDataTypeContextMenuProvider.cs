/*
 * Maps each element type a Meter can hold to the closed Meter type identifier that the DataTypes
 * context menu command swaps to. The class only supplies data. Its
 * MaintainingDataTypeContextMenuProvider base gets the open generic definition and this map
 * through the two overridden properties.
 */
using System;
using System.Collections.Generic;
using Microsoft.Windows.Design.Metadata;

namespace NationalInstruments.Controls.Design
{
    /// <summary>
    /// Supports the swap DataType on the <see cref="Meter{T}"/> context menu DataTypes command.
    /// </summary>
    internal class MeterDataTypeContextMenuProvider : MaintainingDataTypeContextMenuProvider
    {
        /// <summary>
        /// Holds ten entries: signed and unsigned integers of 8, 16, 32 and 64 bits, plus float and
        /// double. For example, typeof(byte) maps to the MeterUInt8 identifier. Any other type has
        /// no entry here. The map is static, so every provider instance shares one copy built once.
        /// </summary>
        private static readonly Dictionary<Type, TypeIdentifier> _typeToSwapTypes = new Dictionary<Type, TypeIdentifier>
        {
            {typeof(double), TypeConstants.MeterDouble.TypeId},
            {typeof(float), TypeConstants.MeterSingle.TypeId},
            {typeof(long), TypeConstants.MeterInt64.TypeId},
            {typeof(int), TypeConstants.MeterInt32.TypeId},
            {typeof(short), TypeConstants.MeterInt16.TypeId},
            {typeof(sbyte), TypeConstants.MeterInt8.TypeId},
            {typeof(ulong), TypeConstants.MeterUInt64.TypeId},
            {typeof(uint), TypeConstants.MeterUInt32.TypeId},
            {typeof(ushort), TypeConstants.MeterUInt16.TypeId},
            {typeof(byte), TypeConstants.MeterUInt8.TypeId},
        };

        /// <inheritdoc />
        protected override TypeIdentifier GenericTypeDefinition => TypeConstants.Meter.TypeId;

        /// <inheritdoc />
        protected override IReadOnlyDictionary<Type, TypeIdentifier> TypeToClosedTypeMap => _typeToSwapTypes;
    }
}
