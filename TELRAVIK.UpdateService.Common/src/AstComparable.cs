/*
 * Gives subclasses a full set of comparison and equality members built on one abstract
 * CompareToValidInstance, which is only called with a non-null T. Every Equals, CompareTo and
 * operator funnels into CompareTo(T), so a null or non-T argument ranks this instance higher and
 * counts as unequal.
 */
namespace TELRAVIK.UpdateService.Common {

    using System;
    using System.Diagnostics.CodeAnalysis;

    public abstract class AstComparable<T> : IComparable<T>, IEquatable<T>, IComparable {

        /// <summary>
        /// Abstract so each subclass must supply a hash that agrees with its CompareToValidInstance
        /// result.
        /// </summary>
        public abstract override int GetHashCode();

        public int CompareTo(T other) {
            return ((object)other == null) ? 1 : this.CompareToValidInstance(other);
        }

        public bool Equals(T other) {
            return this.CompareTo(other) == 0;
        }

        public int CompareTo(object obj) {
            return (obj is T) ? this.CompareTo((T)obj) : 1;
        }

        public override bool Equals(object obj) {
            return this.CompareTo(obj) == 0;
        }

        public static bool operator ==(AstComparable<T> that, AstComparable<T> other) {
            return Compare(that, other) == 0;
        }

        public static bool operator !=(AstComparable<T> that, AstComparable<T> other) {
            return Compare(that, other) != 0;
        }

        public static bool operator <(AstComparable<T> that, AstComparable<T> other) {
            return Compare(that, other) < 0;
        }

        public static bool operator >(AstComparable<T> that, AstComparable<T> other) {
            return Compare(that, other) > 0;
        }

        /// <summary>
        /// Orders null below any instance: Compare(null, x) is -1, Compare(null, null) is 0, and
        /// Compare(x, null) reaches CompareTo(object) and returns 1.
        /// </summary>
        protected static int Compare(AstComparable<T> that, AstComparable<T> other) {
            if ((object)that == null) {
                if ((object)other != null) {
                    return -1;
                }
                return 0;
            }

            return that.CompareTo((object)other);
        }

        protected AstComparable() { }

        protected abstract int CompareToValidInstance(T other);
    }
}
