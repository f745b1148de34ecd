/*
 * Orders menu items by comparing their Uid strings with the current culture's string ordering.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Calrerix.Studio
{
  class UidComparer : IComparer<MenuItem>
  {
    public int Compare(MenuItem x, MenuItem y)
    {
      return x.Uid.CompareTo(y.Uid);
    }
  } // UidComparer
}
