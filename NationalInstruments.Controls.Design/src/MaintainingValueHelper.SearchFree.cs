namespace NationalInstruments.Controls.Design
{
    /// <summary>
    /// Converts values directly and keeps their meaning. Infinity is rewritten only when the target
    /// does not allow it.
    /// </summary>
    internal class MaintainingValueHelper<TSource, TTarget> : ValueHelper<TSource, TTarget>
    {
        /// <summary>
        /// convert the value. If the target doesn't support infinity but source does and it is the minimal or maximal value then convert it to the target's min/max value.
        /// </summary>
        protected override TTarget ConvertValueImpl(TSource oldValue, bool sourceAllowsInfinity, bool targetAllowsInfinity)
        {
            TTarget newValue;
            ConversionOps.TryConvert(oldValue, out newValue);
            // When the target allows infinity, the converted value is returned unchanged,
            // including any infinite value.
            if (!targetAllowsInfinity)
            {
                DataInfrastructure.Descriptors.IOpInfinity<TTarget> targetInfinityOp = DescriptorTarget as DataInfrastructure.Descriptors.IOpInfinity<TTarget>;
                DataInfrastructure.Descriptors.IOpComparison<TTarget> targetCompareOp = DescriptorTarget as DataInfrastructure.Descriptors.IOpComparison<TTarget>;
                DataInfrastructure.Descriptors.IOpBounded<TTarget> targetBoundsOp = DescriptorTarget as DataInfrastructure.Descriptors.IOpBounded<TTarget>;
                DataInfrastructure.Descriptors.IOpSigned<TTarget> targetNegationOp = DescriptorTarget as DataInfrastructure.Descriptors.IOpSigned<TTarget>;

                //Prevent ConvertBack from returning an "Infinte" value when the target does not support infinity.
                bool isMaximum = false;
                bool isMinimum = false;
                if (targetInfinityOp != null && targetCompareOp != null)
                {
                    isMaximum = targetCompareOp.Compare(newValue, targetInfinityOp.Infinity) == 0;
                    // Positive infinity is checked first. Negative infinity needs the signed
                    // operation, so on an unsigned target it is never detected.
                    if (!isMaximum && targetNegationOp != null)
                    {
                        isMinimum = targetCompareOp.Compare(newValue, targetNegationOp.Negate(targetInfinityOp.Infinity)) == 0;
                    }
                }

                // An infinite result is replaced with the finite bound only if the target type has
                // bounds; otherwise the infinite value comes back unchanged.
                if (isMaximum && targetBoundsOp != null)
                {
                    newValue = targetBoundsOp.MaxValue;
                }

                if (isMinimum && targetBoundsOp != null)
                {
                    newValue = targetBoundsOp.MinValue;
                }
            }
            return newValue;
        }
    }
}
