/*
 * Supplies designer default values for the "intervalBase" parameter of a
 * "CreateToIntervalFromBaseMode" factory on two coercion mode types. The constructor hands the
 * base provider one single-parameter helper per type. Each helper is built the same way: its
 * parameter is a double, its default is 0, and it accepts only values for which IsSpecialValue
 * returns false.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using NationalInstruments.Restricted;

namespace NationalInstruments.Controls.Design
{
    [SuppressMessage("NationalInstruments.MeasurementStudio.Libraries", "LRT007:InternalTypesAreInInternalNamespace", Justification = "entire assembly is internal")]
    internal class NumericCoercionModeParameterHelper : ParameterDefaultProvider
    {
        #region Singleton 
        
        /// <summary>
        /// Shared instance, created once when the type is first used; the public constructor still
        /// allows further separate instances.
        /// </summary>
        public static readonly NumericCoercionModeParameterHelper Instance = new NumericCoercionModeParameterHelper();

        #endregion

        public NumericCoercionModeParameterHelper()
            : base(CreateIntervalBaseParameterHelper(typeof(NumericCoercionMode)),
                CreateIntervalBaseParameterHelper(typeof(NumericPointerCoercionMode)))
        {
        }

        /// <summary>
        /// Uses the same method name, parameter name, default and validator for both coercion mode
        /// types, so the two stay in step.
        /// </summary>
        private static ParameterDefaultProvider.ISingleParameterHelper CreateIntervalBaseParameterHelper(Type coercionModeType)
        {
            return ParameterDefaultProvider.CreateSingleParameterHelper<double>(
                coercionModeType,
                "CreateToIntervalFromBaseMode",
                "intervalBase",
                0,
                value => !value.IsSpecialValue());
        }
    }
}
