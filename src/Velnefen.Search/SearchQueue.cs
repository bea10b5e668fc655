#region NameSpaces
using System;
using System.Collections.Generic;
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
            if (this.Contains(item)) return;
            else
            {
            _mutex.WaitOne();
            base.AddRange(item);
            _mutex.ReleaseMutex();
            }
        }
        public void Add(object item)
        {
            if (this.Contains(item)) return;
            else
            {
            _mutex.WaitOne();
            base.Add(item);
            _mutex.ReleaseMutex();
            }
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
