/*
 * Wraps one workColumn value with value-based equality, so Distinct and hash sets treat items
 * holding equal values as one.
 */
using System.Collections.Generic;

namespace Definition.DataNM
{
    /// <summary>
    /// 出欠表の記録列名（workColumn）を1件保持する。
    /// 値が等しければ同じ項目として扱うので、Distinct で重複する列名がまとまる。
    /// </summary>
    public class WorkColumnItem<T>
    {
        public T workColumn { get; private set; }

        public WorkColumnItem(T workColumn)
        {
            this.workColumn = workColumn;
        }

        public override bool Equals(object obj)
        {
            WorkColumnItem<T> other = obj as WorkColumnItem<T>;
            return other != null && EqualityComparer<T>.Default.Equals(workColumn, other.workColumn);
        }

        public override int GetHashCode()
        {
            // Hashes through the same default comparer that Equals uses, so equal items share a
            // hash; a null value hashes to 0.
            return EqualityComparer<T>.Default.GetHashCode(workColumn);
        }
    }
}
