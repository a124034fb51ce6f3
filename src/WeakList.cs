using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// GC does not care if you're keeping something around because of a silly event
/// handler hooked into some static event like
/// <see cref="System.Windows.Forms.Application.Idle">
/// System.Windows.Forms.Application.Idle</see>. This list works around the problem
/// by keeping weak references to the objects that need to be notified of events.
/// <para>The approach is to automatically remove any old listeners that are not
/// alive from time to time.</para>
/// </summary>
/// <typeparam name="T0">Type of element held by weak reference list.</typeparam>
public sealed class WeakList<T0> : IEnumerable<T0> where T0 : class {
   /// <summary>
   /// Set while an enumerator runs. Mutating calls throw meanwhile because the enumeration itself
   /// removes dead entries.
   /// </summary>
   private bool enumerating;

   private readonly List<WeakReference> references = new List<WeakReference>();

   public void Add(T0 item) {
      if (item == null) {
         throw new ArgumentNullException(StringTable.LookupString(2070976001));
      }

      EnsureNotEnumerating();
      // Dead references are pruned when the list is about to grow and on every 32nd add (count 31,
      // 63, ...).
      if (references.Count == references.Capacity || references.Count % 32 == 31) {
         references.RemoveAll(reference => !reference.IsAlive);
      }

      references.Add(new WeakReference(item));
   }

   public void Clear() {
      references.Clear();
      EnsureNotEnumerating();
   }

   /// <summary>Tells if the object is a part of this list. Note that it will return
   /// <c>true</c> only if the object once added has not been already cleared out by
   /// the garbage collector, and so non-<c>null</c>.</summary>
   public bool Contains(T0 item) {
      if (item == null) {
         throw new ArgumentNullException(StringTable.LookupString(2070976052));
      }

      EnsureNotEnumerating();
      // Uses Equals, whereas Remove matches by reference identity.
      foreach (T0 element in this) {
         if (item.Equals(element)) {
            return true;
         }
      }

      return false;
   }

   public bool Remove(T0 item) {
      if (item == null) {
         throw new ArgumentNullException(StringTable.LookupString(2070976063));
      }

      EnsureNotEnumerating();
      for (int i = 0; i < references.Count;) {
         // Dead references met during the scan are dropped in the same pass.
         if (references[i].Target is not T0 world) {
            RemoveAtSwap(i);
            continue;
         }

         if (ReferenceEquals(world, item)) {
            RemoveAtSwap(i);
            return true;
         }

         i++;
      }

      return false;
   }

   /// <summary>
   /// Moves the last element into the hole. Order is not kept, and the caller must re-examine index
   /// i, so the loops don't advance after a removal.
   /// </summary>
   private void RemoveAtSwap(int index) {
      int last = references.Count - 1;
      references[index] = references[last];
      references.RemoveAt(last);
   }

   private void EnsureNotEnumerating() {
      if (enumerating) {
         throw new InvalidOperationException(StringTable.LookupString(2070976034));
      }
   }

   public IEnumerator<T0> GetEnumerator() {
      // Nested or concurrent enumeration of the same list throws.
      if (enumerating) {
         throw new InvalidOperationException(StringTable.LookupString(2070975858));
      }

      enumerating = true;
      try {
         for (int i = 0; i < references.Count;) {
            if (references[i].Target is not T0 world) {
               RemoveAtSwap(i);
            } else {
               yield return world;
               i++;
            }
         }
      } finally {
         // Runs when iteration ends or the enumerator is disposed, as foreach does.
         enumerating = false;
      }
   }

   IEnumerator IEnumerable.GetEnumerator() {
      return GetEnumerator();
   }
}
