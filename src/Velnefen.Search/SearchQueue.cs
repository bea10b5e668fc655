/*
 * Holds a list of objects that avoids duplicate entries. A Mutex serializes the Add, AddRange and
 * Remove defined here. These methods hide List's own methods and do not override them, so calls
 * made through a List<object> reference skip both the mutex and the duplicate checks.
 */
#region NameSpaces
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
#endregion  
namespace Velnefen.Search
{
    class CriticalList : System.Collections.Generic.List<object>
    {
        System.Threading.Mutex _mutex = new Mutex();
        public CriticalList(List<object> list)
            : base(list)
        {

        }
        public CriticalList()
            : base()
        {

        }
        public void AddRange(System.Collections.Generic.IEnumerable<object> item)
        {
            // Checks whether the sequence object itself is already an element, not its items.
            if (this.Contains(item)) return;
            else
            {
            _mutex.WaitOne();
            // Except drops items already in the list and also duplicates within item, so each
            // value is added at most once.
            base.AddRange(item.Except(this).ToList());
            _mutex.ReleaseMutex();
            }
        }
        public void Add(object item)
        {
            _mutex.WaitOne();
            // The membership test runs while holding the mutex, so two concurrent Adds cannot both
            // insert the same item.
            if (!this.Contains(item))
                base.Add(item);
            _mutex.ReleaseMutex();
        }
        public void Remove(object item)
        {
            if (this.Contains(item)==false) return;
            else
            {
            _mutex.WaitOne();
             base.Remove(item);
            _mutex.ReleaseMutex();
            }
        }
    }
}
