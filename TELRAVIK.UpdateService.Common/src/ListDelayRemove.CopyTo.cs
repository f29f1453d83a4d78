using System.Collections.Generic;

namespace TELRAVIK.UpdateService.Common
{
    public partial class ListDelayRemove<T>
    {
        /// <summary>
        /// Copies the items that are not scheduled for removal, as the enumerator yields them.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            foreach (T item in (IEnumerable<T>)this)
            {
                array[arrayIndex++] = item;
            }
        }
    }
}
