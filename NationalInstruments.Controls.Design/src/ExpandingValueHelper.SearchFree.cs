/*
 * Converts a value from a source data type to a target data type so that extreme values stay
 * extreme. A source value at negative infinity or at its minimum becomes the target's negative
 * infinity or minimum, and a value at infinity or its maximum becomes the target's infinity or
 * maximum. Every other value goes through ConversionOps.TryConvert. ConvertValueImpl classifies
 * the value with the source descriptor's comparison, infinity, signed and bounded operations, and
 * the two CalculateNew methods then pick the replacement from the target descriptor's operations.
 */
namespace NationalInstruments.Controls.Design
{
    internal class ExpandingValueHelper<TSource, TTarget> : ValueHelper<TSource, TTarget>
    {
        /// <summary>
        /// if it is the smallest value, then convert it to the target's smallest value;
        /// if it is the biggest value, then convert it to the target's biggest value;
        /// otherwise convert normally.
        /// </summary>
        protected override TTarget ConvertValueImpl(TSource oldValue, bool sourceAllowsInfinity, bool targetAllowsInfinity)
        {
            // When the source descriptor has no comparison operation this is null, so every as
            // cast inside the two tests is null too. Both tests then return false and the value
            // falls through to plain conversion.
            var sourceCompare = DescriptorSource as DataInfrastructure.Descriptors.IOpComparison<TSource>;
            bool isExtremeMinimum = IsExtremeMinimum(sourceAllowsInfinity, oldValue, sourceCompare);
            // Skipping the maximum test once a minimum is found keeps the two flags exclusive, so
            // at most one of the branches below returns.
            bool isExtremeMaximum = !isExtremeMinimum && IsExtremeMaximum(sourceAllowsInfinity, oldValue, sourceCompare);

            if (isExtremeMinimum)
            {
                return CalculateNewMinimum(targetAllowsInfinity, oldValue);
            }
            if (isExtremeMaximum)
            {
                return CalculateNewMaximum(targetAllowsInfinity, oldValue);
            }

            TTarget retVal;
            ConversionOps.TryConvert(oldValue, out retVal);
            return retVal;
        }

        private TTarget CalculateNewMinimum(bool targetAllowsInfinity, TSource oldMinimum)
        {
            var infinity = DescriptorTarget as DataInfrastructure.Descriptors.IOpInfinity<TTarget>;
            var negation = DescriptorTarget as DataInfrastructure.Descriptors.IOpSigned<TTarget>;
            var bounds = DescriptorTarget as DataInfrastructure.Descriptors.IOpBounded<TTarget>;

            TTarget newMinimum;
            // Negative infinity is built by negating Infinity, so this needs infinity allowed on
            // the target plus both the infinity and signed operations. Otherwise a bounded target
            // gets MinValue; for example, a source at negative infinity going to a target that
            // does not allow infinity becomes that target's MinValue.
            if (targetAllowsInfinity && infinity != null && negation != null)
            {
                newMinimum = negation.Negate(infinity.Infinity);
            }
            else if (bounds != null)
            {
                newMinimum = bounds.MinValue;
            }
            else
            {
                // With neither infinity nor bounds on the target, the original value is
                // converted as a plain number.
                ConversionOps.TryConvert(oldMinimum, out newMinimum);
            }
            return newMinimum;
        }

        private TTarget CalculateNewMaximum(bool targetAllowsInfinity, TSource oldMaximum)
        {
            var infinity = DescriptorTarget as DataInfrastructure.Descriptors.IOpInfinity<TTarget>;
            var bounds = DescriptorTarget as DataInfrastructure.Descriptors.IOpBounded<TTarget>;
            TTarget newMaximum;
            // Positive infinity needs no negation, so only the infinity operation and the
            // targetAllowsInfinity flag are checked before falling back to MaxValue.
            if (targetAllowsInfinity && infinity != null)
            {
                newMaximum = infinity.Infinity;
            }
            else if (bounds != null)
            {
                newMaximum = bounds.MaxValue;
            }
            else
            {
                ConversionOps.TryConvert(oldMaximum, out newMaximum);
            }
            return newMaximum;
        }

        private static bool IsExtremeMinimum(bool sourceAllowsInfinity, TSource oldMinimum, DataInfrastructure.Descriptors.IOpComparison<TSource> compareOp)
        {
            bool isMinimum = false;
            var inf = compareOp as DataInfrastructure.Descriptors.IOpInfinity<TSource>;
            var sig = compareOp as DataInfrastructure.Descriptors.IOpSigned<TSource>;
            if (inf != null && sig != null)
            {
                isMinimum = compareOp.Compare(oldMinimum, sig.Negate(inf.Infinity)) == 0;
            }

            // MinValue counts as an extreme only when the value is not already negative infinity
            // and the source does not both allow and support infinity. For example, with
            // sourceAllowsInfinity true on a type that has an infinity operation, a value equal to
            // MinValue is treated as an ordinary number and converts normally.
            if (!isMinimum && !(sourceAllowsInfinity && inf != null))
            {
                var bounds = compareOp as DataInfrastructure.Descriptors.IOpBounded<TSource>;
                if (bounds != null)
                {
                    isMinimum = compareOp.Compare(oldMinimum, bounds.MinValue) == 0;
                }
            }
            return isMinimum;
        }

        private static bool IsExtremeMaximum(bool sourceAllowsInfinity, TSource oldMaximum, DataInfrastructure.Descriptors.IOpComparison<TSource> compareOp)
        {
            bool isMaximum = false;
            var inf = compareOp as DataInfrastructure.Descriptors.IOpInfinity<TSource>;
            if (inf != null)
            {
                // Equality with Infinity is checked whatever sourceAllowsInfinity says; only the
                // MaxValue check below depends on that flag, matching the minimum test.
                isMaximum = compareOp.Compare(oldMaximum, inf.Infinity) == 0;
            }
            if (!isMaximum && !(sourceAllowsInfinity && inf != null))
            {
                var bounds = compareOp as DataInfrastructure.Descriptors.IOpBounded<TSource>;
                if (bounds != null)
                {
                    isMaximum = compareOp.Compare(oldMaximum, bounds.MaxValue) == 0;
                }
            }
            return isMaximum;
        }
    }
}
