/*
 * Maps each element type a Tank can hold to the closed Tank type identifier that the DataTypes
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
    /// Supports the swap DataType on the <see cref="Tank{T}"/> context menu DataTypes command.
    /// </summary>
    internal class TankDataTypeContextMenuProvider : MaintainingDataTypeContextMenuProvider
    {
        /// <summary>
        /// Holds ten entries: signed and unsigned integers of 8, 16, 32 and 64 bits, plus float and
        /// double. For example, typeof(float) maps to the TankSingle identifier. Any other type has
        /// no entry here. The map is static, so every provider instance shares one copy built once.
        /// </summary>
        private static readonly Dictionary<Type, TypeIdentifier> _typeToSwapTypes = new Dictionary<Type, TypeIdentifier>
        {
            {typeof(double), TypeConstants.TankDouble.TypeId},
            {typeof(float), TypeConstants.TankSingle.TypeId},
            {typeof(long), TypeConstants.TankInt64.TypeId},
            {typeof(int), TypeConstants.TankInt32.TypeId},
            {typeof(short), TypeConstants.TankInt16.TypeId},
            {typeof(sbyte), TypeConstants.TankInt8.TypeId},
            {typeof(ulong), TypeConstants.TankUInt64.TypeId},
            {typeof(uint), TypeConstants.TankUInt32.TypeId},
            {typeof(ushort), TypeConstants.TankUInt16.TypeId},
            {typeof(byte), TypeConstants.TankUInt8.TypeId},
        };

        /// <inheritdoc />
        protected override TypeIdentifier GenericTypeDefinition => TypeConstants.Tank.TypeId;

        /// <inheritdoc />
        protected override IReadOnlyDictionary<Type, TypeIdentifier> TypeToClosedTypeMap => _typeToSwapTypes;
    }
}
