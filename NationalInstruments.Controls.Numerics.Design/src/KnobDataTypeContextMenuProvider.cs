/*
 * Maps each element type a Knob can hold to the closed Knob type identifier that the DataTypes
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
    /// Supports the swap DataType on the <see cref="Knob{T}"/> context menu DataTypes command.
    /// </summary>
    internal class KnobDataTypeContextMenuProvider : MaintainingDataTypeContextMenuProvider
    {
        /// <summary>
        /// Holds ten entries: signed and unsigned integers of 8, 16, 32 and 64 bits, plus float and
        /// double. For example, typeof(short) maps to the KnobInt16 identifier. Any other type has
        /// no entry here. The map is static, so every provider instance shares one copy built once.
        /// </summary>
        private static readonly Dictionary<Type, TypeIdentifier> _typeToSwapTypes = new Dictionary<Type, TypeIdentifier>
        {
            {typeof(double), TypeConstants.KnobDouble.TypeId},
            {typeof(float), TypeConstants.KnobSingle.TypeId},
            {typeof(long), TypeConstants.KnobInt64.TypeId},
            {typeof(int), TypeConstants.KnobInt32.TypeId},
            {typeof(short), TypeConstants.KnobInt16.TypeId},
            {typeof(sbyte), TypeConstants.KnobInt8.TypeId},
            {typeof(ulong), TypeConstants.KnobUInt64.TypeId},
            {typeof(uint), TypeConstants.KnobUInt32.TypeId},
            {typeof(ushort), TypeConstants.KnobUInt16.TypeId},
            {typeof(byte), TypeConstants.KnobUInt8.TypeId},
        };

        /// <inheritdoc />
        protected override TypeIdentifier GenericTypeDefinition => TypeConstants.Knob.TypeId;

        /// <inheritdoc />
        protected override IReadOnlyDictionary<Type, TypeIdentifier> TypeToClosedTypeMap => _typeToSwapTypes;
    }
}
