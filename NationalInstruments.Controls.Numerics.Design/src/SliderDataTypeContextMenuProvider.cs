/*
 * Maps each element type a Slider can hold to the closed Slider type identifier that the DataTypes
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
    /// Supports the swap DataType on the <see cref="Slider{T}"/> context menu DataTypes command.
    /// </summary>
    internal class SliderDataTypeContextMenuProvider : MaintainingDataTypeContextMenuProvider
    {
        /// <summary>
        /// Holds ten entries: signed and unsigned integers of 8, 16, 32 and 64 bits, plus float and
        /// double. For example, typeof(long) maps to the SliderInt64 identifier. Any other type has
        /// no entry here. The map is static, so every provider instance shares one copy built once.
        /// </summary>
        private static readonly Dictionary<Type, TypeIdentifier> _typeToSwapTypes = new Dictionary<Type, TypeIdentifier>
        {
            {typeof(double), TypeConstants.SliderDouble.TypeId},
            {typeof(float), TypeConstants.SliderSingle.TypeId},
            {typeof(long), TypeConstants.SliderInt64.TypeId},
            {typeof(int), TypeConstants.SliderInt32.TypeId},
            {typeof(short), TypeConstants.SliderInt16.TypeId},
            {typeof(sbyte), TypeConstants.SliderInt8.TypeId},
            {typeof(ulong), TypeConstants.SliderUInt64.TypeId},
            {typeof(uint), TypeConstants.SliderUInt32.TypeId},
            {typeof(ushort), TypeConstants.SliderUInt16.TypeId},
            {typeof(byte), TypeConstants.SliderUInt8.TypeId},
        };

        /// <inheritdoc />
        protected override TypeIdentifier GenericTypeDefinition => TypeConstants.Slider.TypeId;

        /// <inheritdoc />
        protected override IReadOnlyDictionary<Type, TypeIdentifier> TypeToClosedTypeMap => _typeToSwapTypes;
    }
}
