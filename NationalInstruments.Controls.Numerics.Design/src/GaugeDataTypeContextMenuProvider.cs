/*
 * Maps each element type a Gauge can hold to the closed Gauge type identifier that the DataTypes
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
    /// Supports the swap DataType on the <see cref="Gauge{T}"/> context menu DataTypes command.
    /// </summary>
    internal class GaugeDataTypeContextMenuProvider : MaintainingDataTypeContextMenuProvider
    {
        /// <summary>
        /// Holds ten entries: signed and unsigned integers of 8, 16, 32 and 64 bits, plus float and
        /// double. For example, typeof(int) maps to the GaugeInt32 identifier. Any other type has
        /// no entry here. The map is static, so every provider instance shares one copy built once.
        /// </summary>
        private static readonly Dictionary<Type, TypeIdentifier> _typeToSwapTypes = new Dictionary<Type, TypeIdentifier>
        {
            {typeof(double), TypeConstants.GaugeDouble.TypeId},
            {typeof(float), TypeConstants.GaugeSingle.TypeId},
            {typeof(long), TypeConstants.GaugeInt64.TypeId},
            {typeof(int), TypeConstants.GaugeInt32.TypeId},
            {typeof(short), TypeConstants.GaugeInt16.TypeId},
            {typeof(sbyte), TypeConstants.GaugeInt8.TypeId},
            {typeof(ulong), TypeConstants.GaugeUInt64.TypeId},
            {typeof(uint), TypeConstants.GaugeUInt32.TypeId},
            {typeof(ushort), TypeConstants.GaugeUInt16.TypeId},
            {typeof(byte), TypeConstants.GaugeUInt8.TypeId},
        };

        /// <inheritdoc />
        protected override TypeIdentifier GenericTypeDefinition => TypeConstants.Gauge.TypeId;

        /// <inheritdoc />
        protected override IReadOnlyDictionary<Type, TypeIdentifier> TypeToClosedTypeMap => _typeToSwapTypes;
    }
}
